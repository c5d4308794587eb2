/*
 * Keeps a stack of modal NGUI dialogs. Each new dialog has every widget depth raised above the one
 * beneath and gets a large trigger collider covering the screen, and closeDialog destroys the
 * topmost. Message, confirm and special-offer dialogs are loaded from Resources, have their labels
 * filled by a depth-first name search, and get click handlers that close the top dialog before
 * running any callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITool {
	
	public const int MIN_DEPTH = 1000000;
	/// <summary>
	/// Offset given to the most recent dialog; the next dialog stacked on it goes 1,000,000 higher.
	/// </summary>
	private static int lastDepth = MIN_DEPTH;

	static List<GameObject> dialogs = new List<GameObject>();
	
	public static bool IsDialogShowing{
		get{return dialogs.Count>0;}
	}
	
	public static GameObject showDialog(string resource)
	{
		Transform t = Resources.Load<Transform>(resource);
		if (t != null) {
			// Returns null when the resource cannot be loaded.
			Transform d = (Transform)Object.Instantiate(t);
			showDialog(d.gameObject);
			return d.gameObject;
		}
		return null;
	}
	
	/// <summary>
	/// Adds the offset to every widget in the hierarchy so the whole dialog draws above what lies
	/// beneath it.
	/// </summary>
	static void addDepth(GameObject o,int depth){
		UIWidget widget = o.GetComponent<UIWidget>();
		if(widget != null){
			widget.depth += depth;
		}
		for(int i = 0 ; i < o.transform.childCount ; i++){
			addDepth(o.transform.GetChild(i).gameObject,depth);
		}
	}
	
	public static void showDialog(GameObject o)
	{
		int depth = MIN_DEPTH;
		if(dialogs.Count>0){
			// The first dialog gets 1,000,000 and a second one stacked on it gets 2,000,000; with
			// an empty stack it goes back to 1,000,000.
			depth = lastDepth + MIN_DEPTH;
		}
		addDepth(o, depth);
		lastDepth = depth ;
		
		BoxCollider collider = o.GetComponent<BoxCollider>();
		if(collider == null){
			collider = o.AddComponent<BoxCollider>();
		}
		// A huge trigger collider on the dialog covers the whole screen.
		collider.size = new Vector3(999999,999999,0);
		collider.isTrigger = true;
		

		dialogs.Add (o);
	}
	
	public static void closeDialog ()
	{
		if(dialogs.Count <= 0){
			Core.logError("not dialog to close!");
			return;
		}
		// Only the most recently shown dialog is closed.
		GameObject o = dialogs [dialogs.Count - 1];
		dialogs.RemoveAt(dialogs.Count - 1);
		NGUITools.Destroy (o);
	}

	public static T searchComponent<T>(GameObject root,string name)where T : Component
	{
		GameObject n = searchChildren(root,name);
		if(n != null){
			return n.GetComponent<T>();
		}
		return null;
	}

	/// <summary>
	/// Depth-first search that returns the first match, checking the root before its children.
	/// </summary>
	public static GameObject searchChildren(GameObject root,string name)
	{
		Transform t = root.transform;
		if(root.name == name)
			return root;
		int cc = t.childCount;
		for(int i = 0 ; i < cc ; i++){
			Transform ct = t.GetChild(i);
			GameObject o = searchChildren(ct.gameObject,name);
			if(o != null){
				return o;
			}
		}
		return null;
	}
	
	public static GameObject showMessageBox(string msg){
		GameObject d = showDialog("UI/Dialog");
		UILabel lb = searchComponent<UILabel>(d,"MSBLabel");
		lb.text = msg;  

		GameObject go = searchChildren(d,"BTN_OK");
		UIEventListener.Get(go).onClick = onClick;
		return d;
	}

	
	private static void onClick(GameObject obj){
		closeDialog();
	}

	public delegate void ConfirmDelegate(bool result);
	public static void showConfirm(string msg , ConfirmDelegate dele){
		GameObject d = showDialog("UI/ConfirmDialog");
		UILabel lb = searchComponent<UILabel>(d,"MSBLabel");
		lb.text = msg;
		
		GameObject go = searchChildren(d,"BTN_YES");
		// The dialog is closed before the callback runs, so a dialog the callback opens is not the
		// one removed.
		UIEventListener.Get(go).onClick = delegate(GameObject obj){
			closeDialog();
			dele(true);
		};
		
		GameObject go1 = searchChildren(d,"BTN_NO");
		UIEventListener.Get(go1).onClick = delegate(GameObject obj){
			closeDialog();
			dele(false);
		};
	}
	
	public static void showSpecialOfferDialog()
	{
		Core.SpecialOffer offer = Core.Instance.activeOffer;
		GameObject d = showDialog("UI/SpecialOfferDialog");
		UILabel lbt = searchComponent<UILabel>(d,"timer_label");
		int remain = Core.Instance.activeOffer.getRemainSeconds();
		lbt.GetComponent<CountTimer>().setTimeSeconds(remain);
		if(!offer.showTimer){
			lbt.GetComponent<UILabel>().enabled = false;
		}
		
		
		GameObject go = searchChildren(d,"bg");
		go.GetComponent<UITexture>().mainTexture = Core.Instance.activeOffer.msg_tex;
		
		
		GameObject go1 = searchChildren(d,"btn_buy");
		go1.GetComponent<UITexture>().mainTexture = Core.Instance.activeOffer.btn_tex;
		UIEventListener.Get(go1).onClick = delegate(GameObject obj){
			try{
				Core.SpecialOffer off = Core.Instance.activeOffer;
				// A store item is bought when an sku is set; otherwise an offer with a url opens
				// it on Android and records the click before the offer is updated.
				if(off.sku.Length != 0){
					Core.Instance.purchase(off.sku,"specialOffer");
				}else if(off.url.Length != 0){
					if(Core.isAndroid()){
						Core.getBridgeClass().CallStatic("openUrl",off.url);		
					}
					Core.Instance.Profile.addItem("click-" + off.id,-1,1);
					Core.Instance.updateSpecialOffer();
				}
			}catch(System.Exception e){
				Core.logError(e.ToString());
			}
			// Every way out of this dialog also unpauses a running game.
			closeDialog();
			if(Core.Instance.mainGame!=null){
				Core.Instance.mainGame.Paused = false;
			}
		};
		
		
		GameObject go11 = searchChildren(d,"blackbg");
		go11.GetComponent<BoxCollider>().enabled = false;
		go11.GetComponent<BoxCollider>().enabled = true;
		UIEventListener.Get(go11).onClick = delegate(GameObject obj){
			closeDialog();
			if(Core.Instance.mainGame!=null){
				Core.Instance.mainGame.Paused = false;
			}
		};
		
		GameObject go2 = searchChildren(d,"btn_close");
		UIEventListener.Get(go2).onClick = delegate(GameObject obj){
			closeDialog();
			if(Core.Instance.mainGame!=null){
				Core.Instance.mainGame.Paused = false;
			}
		};
		
		// The timer's callback fires the same handler as the close button.
		lbt.GetComponent<CountTimer>().setCallback(delegate(){ UIEventListener.Get(go2).onClick(go2); });
	}
}
