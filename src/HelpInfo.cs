/*
 * Clicking the help overlay removes it and unpauses the main game.
 */
using UnityEngine;

public class HelpInfo : MonoBehaviour {

    void OnClick()
    {
        Destroy(gameObject);
        Core.Instance.mainGame.Paused = false;
    }
}
