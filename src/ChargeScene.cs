/*
 * Builds the store list. For each SKU in Const.SKUS with a detail from Core, it adds a ChargeItem
 * under the charge_scrollview grid and fills its price, icon, yield and badges from that detail.
 * Afterwards it lays out the grid and resets the scroll position. When the store was opened from a
 * coin entry it scrolls to a fixed amount, then resets it a moment later. Escape or OnClose tears
 * down the UI root and pops the scene.
 */
using UnityEngine;

using System.Collections.Generic;

public class ChargeScene : MonoBehaviour 
{
	public Transform chargeItemPrefab;
	
	
	
    #region flurry

    /// <summary>
    /// Sends only on Android. Any exception from building or sending the event is logged rather
    /// than thrown, so Start still runs.
    /// </summary>
    private void logCharge(string state)
    {
        if (Core.isAndroid())
        {
            Core core = Core.Instance;
            try
            {
                Dictionary<string, string> ps = core.createLog();
                ps["entry"] = core.chargeEntery;
                ps["state"] = state;
                core.flurryLogEvent("chargeScene", ps);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }

    #endregion
	void Start () 
	{
	    Core core = Core.Instance;
        this.logCharge("enter");
	    GameObject panelGameObject = GameObject.Find("charge_scrollview");
	    foreach(string sku in Const.SKUS) {
	        Core.SKUDetail skuDetail = core.getSkuDetail(sku);

            // An SKU with no detail gets no item.
            if (skuDetail == null)
            {
                Debug.Log("sku not found: " + sku);
                continue;
            }

		    GameObject chargeItemGo = (GameObject)NGUITools.AddChild(panelGameObject, chargeItemPrefab.gameObject);
            ChargeItem ci = chargeItemGo.GetComponent<ChargeItem>();
            ci.skuDetail = skuDetail;
		    
            GameObject labelGo = chargeItemGo.transform.FindChild("price_label").gameObject;
            labelGo.GetComponent<UILabel>().text = skuDetail.price;
		    
            // A remove-ad item is dropped once the profile's RemoveAdd is non-zero. Otherwise it
            // shows the image in place of the icon and yield.
            if (skuDetail.type == "remove_ad") {
                if (core.Profile.RemoveAdd != 0) {
                    NGUITools.Destroy(chargeItemGo);
                    continue;
                }
                chargeItemGo.transform.FindChild("charge_icon").gameObject.SetActive(false);
		        chargeItemGo.transform.FindChild("yield_label").gameObject.SetActive(false);
            } else {
                string s = string.Empty;
		        if (skuDetail.type == "cash")
			        s = "icon_cash";
                else s = "icon_coin";
                chargeItemGo.transform.FindChild("charge_icon").GetComponent<UISprite>().spriteName = s;
                // The yield shows Coins only for type "coin". Every other type shows Cash, even
                // though those other types get the coin icon.
                chargeItemGo.transform.FindChild("yield_label").GetComponent<UILabel>().text = string.Empty+ ((skuDetail.type == "coin")?skuDetail.Coins : skuDetail.Cash);
			    chargeItemGo.transform.FindChild("image").gameObject.SetActive(false);
            }
		    // Badges apply only to SKUs with exactly five dot-separated parts, read from the last
		    // part. For example, "hd20" shows hot, leaves "d20", shows deal, leaves "20", and the
		    // extra label reads 20.
		    string[] ss = skuDetail.sku.Split('.');
		    if(ss.Length == 5){
		        string tag = ss[ss.Length -1];
		        if(tag.Contains("h")){
		            chargeItemGo.transform.FindChild("hot").gameObject.SetActive(true);
		            // Drops the first character, which strips the "h" only when it leads the tag.
		            tag = tag.Substring("h".Length);
		        }
		        if(tag.Contains("d")) {
		            chargeItemGo.transform.FindChild("deal").gameObject.SetActive(true);
		            tag = tag.Substring("d".Length);
		        }
		        if(tag.Length >0) {
		            // A tag that does not parse throws before the extra badge is activated, so the
		            // badge stays hidden.
		            try{
		                int extraNum = int.Parse(tag);
			            chargeItemGo.transform.FindChild("extra").gameObject.SetActive(true);
			            chargeItemGo.transform.FindChild("extra").FindChild("extra_num").GetComponent<UILabel>().text = string.Empty+extraNum;
		            }catch(System.Exception){}
		        }
		    }





		    chargeItemGo.transform.localPosition = Vector3.zero;

	    }
		// Reposition lays out all items in the grid after they are added, since each item was
		// placed at zero.
		panelGameObject.GetComponent<UIGrid>().Reposition();
		UIDraggablePanel uip = panelGameObject.GetComponent<UIDraggablePanel>();
		uip.ResetPosition();


        if (core.chargeEntery == "addCoin" || core.chargeEntery == "outOfCoin")
        {
             uip.SetDragAmount(Const.CHARGE_SCENE_COIN_DRAG_AMOUNT, 1f, false);
             // Half a second or less later, test2 sets the drag amount back to zero on the x axis.
             Invoke("test2", 0.01f);
        }
	}

    void test2()
    {
        GameObject panelGameObject = GameObject.Find("charge_scrollview");
        UIDraggablePanel uip = panelGameObject.GetComponent<UIDraggablePanel>();
        uip.SetDragAmount(0f, 1f, false);
    }
	
	public void OnClose()
	{
		
	    // Destroys the whole charge UI root found by name, then this component, then returns to
	    // the previous scene.
	    GameObject.Destroy(GameObject.Find("Charge UI Root (2D)"));
	    GameObject.Destroy(this);
        Core.Instance.popScene();
	}
	
	void Update () 
	{
		  // Escape is ignored while a dialog is showing, so it closes only the store.
		  if (Input.GetKeyDown(KeyCode.Escape) && !UITool.IsDialogShowing)
		 {
		 	OnClose();	
		 }
	}
}
