/*
 * Builds the shop grid from six parallel item tables, shrinking cells and items on narrow screens,
 * and handles purchases. A positive price costs coins and a negative one costs cash, with the
 * amount as its magnitude; every current entry is negative. When the player lacks funds, a
 * confirmation can open the charge scene with the shop hidden until it returns. A successful buy
 * either spawns prizes or coins in the game after closing the shop, or adds keys to the profile,
 * then logs and saves.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopScene : MonoBehaviour 
{
	public Transform itemPrefab;
	
	static string[] itemNames = new string[]{"keybox","prizebox","coinbox","golden_key","silver_key","bronze_key"};
	static string[] itemInfos = new string[]{"1 Golden Key, 2 Silver Keys, and 3 Bronze Keys","3 random Prizes","4 random Special Coins","1 Golden Key","1 Silver Key","1 Bronze Key"};
	/// <summary>
	/// Sign picks the currency and the magnitude is the amount, so -10 means 10 cash.
	/// </summary>
	static int[] prices = new int[]{-10,-12, -4, -6,-2,-1};
	static string[] itemImages = new string[]{"icon_shop_1","icon_shop_2","icon_shop_3","icon_shop_4","icon_shop_5","icon_shop_6"};
	
	// Use this for initialization
	void Start () 
	{
		GameObject go = GameObject.Find("shop_grid");
		float aspect = Screen.width*1.0f/Screen.height;
		float scale = 1;
		Vector3 position = go.transform.localPosition;
		// A 480x800 screen has aspect 0.6, so cells and items scale to 0.8 and the grid moves to x
		// -154; 0.65 gives 0.9.
		if(aspect < 0.61875f){
			scale = 0.8f;
			position.x = -154;
		}else if(aspect < 0.68125f){
			scale = 0.9f;
			position.x = -179;
		}
		go.transform.localPosition = position;
		go.GetComponent<UIGrid>().cellWidth *= scale;
		go.GetComponent<UIGrid>().cellHeight *= scale;

		for(int i = 0 ; i < itemNames.Length ; i++)
		{
			Transform t0 = NGUITools.AddChild(go,itemPrefab.gameObject).transform;
			// Each item object takes its table name, which getIndex later uses to find the item's
			// row.
			t0.gameObject.name = itemNames[i];
			t0.transform.localScale = Vector3.one*scale;
			t0.FindChild("item_image").GetComponent<UISprite>().spriteName = itemImages[i];
			t0.FindChild("pricebg/currency_icon").GetComponent<UISprite>().spriteName = prices[i]>0?"icon_coin":"icon_cash";
			t0.FindChild("pricebg/price_num").GetComponent<UILabel>().text = "" + Mathf.Abs(prices[i]);
			UIEventListener.Get(t0.FindChild("information").gameObject).onClick = 
				delegate(GameObject obj)
			{
				// Clicks come from a child, so the parent's name identifies the item.
				UITool.showMessageBox(itemInfos[getIndex(obj.transform.parent.gameObject.name)]);
			};
			UIEventListener.Get (t0.FindChild ("pricebg").gameObject).onClick = onBuy;
		}

		go.GetComponent<UIGrid>().Reposition();
        go.transform.parent.GetComponent<UIDraggablePanel>().ResetPosition();
	}
	
	int getIndex(string name)
	{
		for(int i =0 ; i < itemNames.Length ; i++){
			if(itemNames[i] == name){
				return i;
			}
		}
		// -1 means the name is not in the table.
		return -1;
	}
	
	private void restoreUI(){
		gameObject.SetActive(true);
	}
	
	private void hideUI(){
		gameObject.SetActive(false);
	}
	
	private void logShop(string name , string state){
		if(!Core.isAndroid()){
			return;
		}
		try {
			Core core = Core.Instance;
			Dictionary<string,string> logs = core.createLog();
			logs["name"] = name;
			logs["state"] = state;
			
			core.flurryLogEvent("shop",logs,false);
		} catch (System.Exception e) {
			Core.logError(e.ToString());
		}	
	}
	
	void onBuy(GameObject obj){
		Core core = Core.Instance;
		Profile profile = core.Profile;
		int index = getIndex(obj.transform.parent.gameObject.name);
		logShop(itemNames[index],"try");
		int price = prices[index];
		// Positive prices are paid in coins, negative ones in cash through addCash with the
		// negative amount.
		if(price > 0){
			if(price > profile.Coins){
				string s = "You need " + (price - profile.Coins) + " more Coins, would you like to purchase some?";
				UITool.showConfirm(s,delegate(bool result){
					if(result){	
						hideUI();
						core.chargeEntery = "shop";
						core.pushScene("charge",restoreUI);
					}
				});
				return;
			}
			core.addCoins(-price);
			core.mainGame.OnCoinChanged();
		}else{
			if(-price > profile.Cash){
				string s = "You need " + (-price - profile.Cash) + " more Cash, would you like to purchase some?";
				UITool.showConfirm(s,delegate(bool result){
					if(result){
						hideUI();
						core.chargeEntery = "shop";
						core.pushScene("charge",restoreUI);
					}
				});
				return;
			}
			core.addCash(price);
			core.mainGame.OnCashChanged();
		}
		
		string cname = itemNames[index];
		if(cname == "prizebox"){
			// Prize and coin boxes close the shop first so the spawned objects appear in the
			// running game.
			OnClose();
			float x = -1.2f;
			float dx = 1.2f;
			// Three prizes are spawned in a row at x -1.2, 0 and 1.2.
			for(int i = 0 ; i < 3 ; i++){
				Config.SpriteData data = core.mainGame.randomPrize();
				core.mainGame.spawnSprite(data.name,new Vector3(x,1.2f,-0.6f),MainGame.randomRotationY(),-1);
				x+= dx;
			}
		}else if(cname == "coinbox"){
			OnClose();
			for(int i = 0 ; i < 4 ; i++){
				// The upper bound is exclusive, so coin3 to coin7 can appear.
				int n = Random.Range(3,8);
				core.mainGame.spawnSprite("coin" + n,-1);
			}
		}else if(cname == "keybox"){
			profile.addItem("golden_key",-1,1);
			profile.addItem("silver_key",-1,2);
			profile.addItem("bronze_key",-1,3);
			UITool.showMessageBox("You got " + itemInfos[index] + ".");
		}else if(cname.EndsWith("_key")){
			profile.addItem(cname,-1,1);
			UITool.showMessageBox("You got " + itemInfos[index] + ".");
		}
		
		logShop(itemNames[index] , "success");
		// Only cash purchases are reported to the server.
		if(price < 0){
			core.logCashToServer(cname,-price);
		}
		core.saveGame("shop");
	}
	
	void OnClose(){
		Destroy(gameObject);
		Core.Instance.popScene();
	}
	
	void Update ()
	{
		// Escape closes the shop only when no dialog sits on top.
		if(Input.GetKeyDown (KeyCode.Escape) && !UITool.IsDialogShowing){
			OnClose();
		}
	}
}
