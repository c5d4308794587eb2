/*
 * Destroys its game object when the fall animation ends, then runs the optional callback set
 * through setCallback.
 */
using UnityEngine;

public class FallAni : MonoBehaviour {

    private Core.VoidDelegate callback2;

	void OnAniFinished ()
	{
	    NGUITools.Destroy(gameObject);
		if (callback2 != null)
		    callback2();
	}

    public void setCallback(Core.VoidDelegate callback)
    {
        this.callback2 = callback;
    }
}
