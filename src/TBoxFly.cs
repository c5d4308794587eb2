using UnityEngine;

public class TBoxFly : MonoBehaviour {

	private Vector3 from;
	private Vector3 to;
    private float time = 0;
    private float elpasedTime;
	private Vector3 fromScale;
	private Vector3 toScale;

	/// <summary>
	/// Starts a fly-in lasting time seconds: position moves from-to while scale grows from 0.1 to
	/// 1.
	/// </summary>
	public void MoveTo(Vector3 from, Vector3 to, float time){

		//fly
		transform.localPosition = from;
		
		this.time = time;
		this.from = from;
		this.to = to;
	    elpasedTime = 0;

        //scale
        fromScale = new Vector3(0.1f, 0.1f, 0.1f);
		toScale = new Vector3 (1.0f, 1.0f, 1.0f);

    }

	void Update () {
	    // Until MoveTo is called, time is 0, so Update does nothing.
	    if (elpasedTime >= time)
        {
			return;
        }
		
        elpasedTime += Time.deltaTime;
        // Fraction runs up to 1 (Lerp clamps it), so the last frame reaches the target; e.g.
        // time 0.5, elapsed 0.25 gives 0.5, scale 0.55.
        float fraction = (float)elpasedTime / time;
        transform.localScale = Vector3.Lerp(fromScale, toScale, fraction);
		transform.localPosition = Vector3.Lerp (from, to, fraction);
	}

}
