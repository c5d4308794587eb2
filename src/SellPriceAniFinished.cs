/*
 * Destroys its game object when the sell price animation sends its finish message.
 */
using UnityEngine;

public class SellPriceAniFinished : MonoBehaviour {

    private void OnSellPriceAniFinished()
    {
        GameObject.Destroy(gameObject);
    }
}
