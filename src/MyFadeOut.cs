using UnityEngine;

public class MyFadeOut : MonoBehaviour {

	private UIWidget widget;
	private float duration = 0;
	private float starttime;
	
	/// <summary>
	/// Call before the first Update: while duration is still 0, the object is deactivated at once.
	/// </summary>
	public void fadeout(float time){
		duration = time;
		starttime = Time.time;
		widget = GetComponent<UIWidget> ();
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		float difftime = Time.time - starttime;

		// Alpha falls linearly; e.g. time 2 gives alpha 0.5 after 1 s.
		if (difftime < duration)
			widget.alpha = 1 - difftime / duration;
		else
			gameObject.SetActive (false);
	}
}
