/*
 * Destroys its object once the animation reports finishing a fourth time.
 */
using UnityEngine;

public class StarEffect : MonoBehaviour {

    private int repeat = 0;

    void OnAniFinished()
    {
        repeat++;
        if (repeat == 4)
            Destroy(gameObject, 0);
    }

}
