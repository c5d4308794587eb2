/*
 * Removes its game object through NGUI when an OnClicked message arrives.
 */
using UnityEngine;

public class DestoryOnClick : MonoBehaviour {
	void OnClicked ()
	{
        NGUITools.Destroy (gameObject);
	}
}
