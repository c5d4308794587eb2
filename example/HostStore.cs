// The host's part for the store: the Android side the game runs on, and the "charge" scene.
using UnityEngine;

public static partial class Host
{
	static partial void RegisterStore()
	{
		Android.Reset();
		Engine.RegisterJavaClass(Android.ClassName, typeof(Android));
		Engine.Platform = RuntimePlatform.Android;
		Engine.RegisterScene("charge", BuildCharge);
	}

	static void BuildCharge()
	{
		string root = "Charge UI Root (2D)";
		Make(root + ":ChargeScene\n" + root + "/panel:UIPanel\n" + root + "/panel/charge_scrollview:UIPanel,UIGrid,UIDraggablePanel\n"
			+ root + "/panel/close_button:BoxCollider,UIButtonMessage");
		Message(root + "/panel/close_button", "OnClose", root);
		// Charge items are laid out in 240-wide cells.
		Get<UIGrid>(root + "/panel/charge_scrollview").cellWidth = 240;
		// The hot, deal and extra badges start inactive. extra_num sits under extra, so it is
		// hidden with it.
		Get<ChargeScene>(root).chargeItemPrefab = Prefab(@"
			charge_item:ChargeItem,BoxCollider
			charge_item/price_label:UILabel
			charge_item/charge_icon:UISprite
			charge_item/yield_label:UILabel
			charge_item/image:UISprite
			charge_item/hot!:UISprite
			charge_item/deal!:UISprite
			charge_item/extra!:UISprite
			charge_item/extra/extra_num:UILabel");
	}
}
