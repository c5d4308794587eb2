using UnityEngine;

public class Test : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	void OnGUI ()
	{
		// Fixed-position debug button; clicking it does nothing.
		if (GUI.Button (new Rect (100, 100, 300, 300), "TEST 2!"))
		{
		}
	}
}
