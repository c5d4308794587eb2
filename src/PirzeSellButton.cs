/*
 * Forwards a click to the prize list held by the PrizeListItem on its parent.
 */
using UnityEngine;

public class PirzeSellButton : MonoBehaviour {


    void OnClick()
    {
        PrizeListItem item = transform.parent.GetComponent<PrizeListItem>();
        item.PrizeList.OnSell();
    }
}
