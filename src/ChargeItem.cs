/*
 * A purchase button for one SKU: a click starts a purchase only once Core reports billing setup
 * both finished and successful, and shows a message box otherwise.
 */
using UnityEngine;

public class ChargeItem : MonoBehaviour {

    public Core.SKUDetail skuDetail;

	private string purchaseNotSupport = "Google wallet is not available now. Please check your google wallet account.";

    private string purchaseNotReady = "Purchasing not ready, please try again later.";

	/// <summary>
	/// The "finished" check comes first, so a setup still in progress reports "not ready" rather
	/// than "not available".
	/// </summary>
	void OnClick()
	{
         if (!Core.Instance.iabSetupFinished)
        {
            // cannot purchase.
            UITool.showMessageBox(purchaseNotReady);
            return;
        }

        if (!Core.Instance.iabSetupSuccessed)
        {
            // cannot purchase.
            UITool.showMessageBox(purchaseNotSupport);
            return;
        }

        // Passes Core's current charge entry along with the SKU, tying the purchase to the screen
        // that opened this store.
        Core.Instance.purchase(skuDetail.sku, Core.Instance.chargeEntery);
	}
}
