/*
 * Shows a countdown as hh:mm:ss in this object's UILabel; Update refreshes it while seconds is
 * positive, and on expiry seconds is reset to -1 and the callback from setCallback is invoked.
 */
using UnityEngine;

public class CountTimer : MonoBehaviour {
	
	private long startTime;
	private Core.VoidDelegate callback;
	private float seconds = -1; // 设置所需时长
    private int showing = -1;

    public CountTimer() {}
	
	// Use this for initialization
	private void Start () {
	
	}
	
	// Update is called once per frame
	private void Update () {
        if (seconds > 0) {
		    updateLabel();
        }
	}
	
	public void setTimeSeconds(float seconds) {
        this.seconds = seconds;
		startTime = Core.getTimeSeconds();
		updateLabel();
	}
	
	public void setCallback(Core.VoidDelegate d) {
		callback = d;
    }

	private void updateLabel() {
		long now = Core.getTimeSeconds();
		// Remaining whole seconds since setTimeSeconds, e.g. 3725 is split below into 1 hour, 2
		// minutes and 5 seconds and shown as 01:02:05.
		int time = (int)(seconds - (now - startTime));
        if (time == showing) {
            return;
        }

        // Expiry shows zero and sets seconds to -1, which stops Update and triggers the callback
        // below, so setCallback must have been called by then.
        if (time < 0) {
            time = 0;
            seconds = -1;
        }

        int hours = time / 3600;
        time %= 3600;
        int minutes = time / 60;
        time %= 60;
        int secnds = time;

        string label = (hours < 10? "0": "") + hours
        + (minutes < 10? ":0": ":") + minutes
        + (secnds < 10? ":0": ":") + secnds;
        
		GetComponent<UILabel>().text = label;

        showing = hours * 3600 + minutes * 60 + secnds;
		
		if (seconds < 0) {
			callback();
		}
	}
}
