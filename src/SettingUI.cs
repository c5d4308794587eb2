/*
 * Settings screen: each handler flips one flag on the shared profile and calls updateUI, which
 * redraws the three checkboxes as on or off sprites. Closing saves the game before popping the
 * scene, and on Android a feedback e-mail is built with the user ID and system information.
 */
using UnityEngine;

public class SettingUI : MonoBehaviour {

	// Use this for initialization
	void Start () {
	    updateUI();		
	}
	
	// Update is called once per frame
	void Update () {

	}

    void updateUI()
    {
		// GameObject.Find only finds active objects, so these checkboxes must be active whenever
		// this runs.
		GameObject.Find("notification_checkbox").GetComponent<UISprite>().spriteName = (Core.Instance.Profile.enableNotification) ? "setting_on" : "setting_off";
		GameObject.Find("sound_checkbox").GetComponent<UISprite>().spriteName = (Core.Instance.Profile.enableSound) ? "setting_on" : "setting_off";
		GameObject.Find("vibrate_checkbox").GetComponent<UISprite>().spriteName = (Core.Instance.Profile.enableVibration) ? "setting_on" : "setting_off";
    }
    
    void OnFeedback()
    {
        if (Core.isAndroid())
        {
            string recipient = "support@game.example";
            string subject = "Feedback for Coin Rush";
            string chooserTitle = "Send Feedback";
            // Leading blank lines leave room for the user's text above the appended details.
            string content = "\n\n\n\n";
            content += "User ID: " + Core.Instance.Profile.UserId + "\n";
			content += Core.getBridgeClass().CallStatic<string>("getSystemInfos");

            Core.getBridgeClass().CallStatic("sendEMail", recipient, subject, chooserTitle, content);
        }
    }

    void OnNotification()
    {
		Core.Instance.Profile.enableNotification = !Core.Instance.Profile.enableNotification;
		updateUI();
    }
    
    void OnSound()
    {
        Core.Instance.Profile.enableSound = !Core.Instance.Profile.enableSound;
        // Pausing the listener and zeroing its volume together keep audio silent while sound is
        // off.
        AudioListener.pause = !Core.Instance.Profile.enableSound;
        AudioListener.volume = (Core.Instance.Profile.enableSound) ? 1 : 0;
        updateUI();
    }

    void OnVibrate()
    {
		Core.Instance.Profile.enableVibration = !Core.Instance.Profile.enableVibration;
		updateUI();
    }

    void OnClose()
    {
        // Saves before destroying the screen so the toggled flags persist.
        Core.Instance.saveGame("setting");
        Destroy(gameObject);
        Core.Instance.popScene();
    }

    void OnShowHelp()
    {
        OnClose();
        if (Core.Instance.mainGame != null)
            Core.Instance.mainGame.showHelp();
    }
}
