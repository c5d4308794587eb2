// The host's part for the screens over a stage: the treasure box dialog and the main menu (prefabs the
// stage scenes hand to MainGame), and the "prize_list", "setting" and "shop" scenes.
using UnityEngine;

public static partial class Host
{
	/// <summary>
	/// These three are set in RegisterScreens. A stage's builder reads them when it runs, not when
	/// RegisterStages runs, which Register calls before RegisterScreens.
	/// </summary>
	static GameObject treasureBox;
	static Transform mainMenu;
	static RuntimeAnimatorController boxAnimator;

	// The key counts, on the box dialog and on the main menu.
	static string KeyPlate(string root)
	{
		// The key_plate line has no components. The fragment ends with a newline, so it can be
		// appended to a verbatim spec.
		return root + "/key_plate\n" + root + "/key_plate/bronze_label:UILabel\n" + root + "/key_plate/silver_label:UILabel\n" + root + "/key_plate/golden_label:UILabel\n";
	}

	static partial void RegisterScreens()
	{
		boxAnimator = new RuntimeAnimatorController { name = "tbox" };
		// The okay button starts inactive. The result is stored as a GameObject, while mainMenu
		// keeps the Transform.
		treasureBox = Prefab(@"
			OpenTBox:UIPanel
			OpenTBox/tbox_btn_open:BoxCollider
			OpenTBox/tbox_btn_open/key_icon:UISprite
			OpenTBox/tbox_btn_sell:BoxCollider
			OpenTBox/tbox_btn_okay!:BoxCollider
			" + KeyPlate("OpenTBox")).gameObject;
		mainMenu = Prefab(@"
			MainMenu:UIPanel
			MainMenu/resume:BoxCollider
			MainMenu/currency:BoxCollider
			MainMenu/prize:BoxCollider
			MainMenu/collection:BoxCollider
			MainMenu/selectmap:BoxCollider
			MainMenu/setting:BoxCollider
			" + KeyPlate("MainMenu"));
		Engine.RegisterScene("prize_list", BuildPrizeList);
		Engine.RegisterScene("setting", BuildSetting);
		Engine.RegisterScene("shop", BuildShop);
	}

	// One row a prize, in Config's order, one under the other.
	static void BuildPrizeList()
	{
		string root = "Prize UI Root (2D)", view = root + "/prize_scrollview";
		string spec = root + ":PrizeList,AudioSource\n" + root + "/close_button:BoxCollider,UIButtonMessage\n" + view + ":UIPanel,UIDraggablePanel\n";
		// Each prize row has a label, five slots (prize, number and star 1..5), and a price
		// background, sell button and guide that start inactive.
		foreach (Config.SpriteData sd in config.getSpritesByType(Config.SpriteType.PRIZE)) {
			string item = view + "/" + sd.name;
			spec += item + ":PrizeListItem\n" + item + "/intro_label:UILabel\n" + item + "/price_bg!:UISprite\n"
				+ item + "/sell_button!:BoxCollider,PirzeSellButton\n" + item + "/guide!:UISprite\n";
			for (int i = 1; i <= 5; i++)
				spec += item + "/prize" + i + ":PrizeItem,BoxCollider\n" + item + "/number" + i + ":UILabel\n" + item + "/star" + i + ":UISprite\n";
		}
		Make(spec);
		int row = 0;
		// Rows step 200 down in child order. With Config's 13 prizes, they run from y 0 to -2400.
		foreach (Transform item in Get(view).transform)
			item.localPosition = new Vector3(0, -200 * row++, 0);
		Message(root + "/close_button", "OnClose", root);
		// The PrizeList is read before the Prefab calls below. Their Make replaces the map that
		// Get uses.
		PrizeList list = Get<PrizeList>(root);
		// The star effect loops and ends with "OnAniFinished". The sell-price label shows "+8" and
		// ends with "OnSellPriceAniFinished".
		list.star_effect = Prefab("star_effect:UISprite,Animation,StarEffect");
		list.sellpriceaniPrefab = Prefab("sell_price:UILabel,Animation,SellPriceAniFinished");
		list.star_effect.GetComponent<Animation>().loop = true;
		list.star_effect.GetComponent<Animation>().endMessage = "OnAniFinished";
		list.sellpriceaniPrefab.GetComponent<UILabel>().text = "+8";
		list.sellpriceaniPrefab.GetComponent<Animation>().endMessage = "OnSellPriceAniFinished";
	}

	static void BuildSetting()
	{
		string root = "Setting UI Root (2D)";
		string[] buttons = { "notification_checkbox", "sound_checkbox", "vibrate_checkbox", "feedback_button", "help_button", "close_button" };
		// This array runs parallel to buttons: buttons[i] sends messages[i] to the root's
		// SettingUI, so both arrays must keep the same order and length.
		string[] messages = { "OnNotification", "OnSound", "OnVibrate", "OnFeedback", "OnShowHelp", "OnClose" };
		string spec = root + ":SettingUI\n";
		foreach (string b in buttons)
			spec += root + "/" + b + ":UISprite,BoxCollider,UIButtonMessage\n";
		Make(spec);
		for (int i = 0; i < buttons.Length; i++)
			Message(root + "/" + buttons[i], messages[i], root);
	}

	static void BuildShop()
	{
		string root = "Shop UI Root (2D)";
		Make(root + ":ShopScene\n" + root + "/shop_panel:UIPanel,UIDraggablePanel\n" + root + "/shop_panel/shop_grid:UIGrid\n"
			+ root + "/back_button:BoxCollider,UIButtonMessage");
		Message(root + "/back_button", "OnClose", root);
		// The item prefab is made after the button wiring, since its Make clears the paths that
		// Message uses.
		Get<ShopScene>(root).itemPrefab = Prefab(@"
			shop_item:UISprite
			shop_item/item_image:UISprite
			shop_item/pricebg:UISprite,BoxCollider
			shop_item/pricebg/currency_icon:UISprite
			shop_item/pricebg/price_num:UILabel
			shop_item/information:BoxCollider");
	}
}
