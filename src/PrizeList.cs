/*
 * Builds and drives the prize collection screen. For each PRIZE sprite it fills the matching child
 * of the prize scroll view with five coloured display copies, counts and level stars, then scrolls
 * to a newly won or first prize. Row and prize clicks come back through OnItemClicked and
 * OnPrizeClicked into select, which tracks one selected row and colour and toggles highlighting
 * and the sell controls. OnSell trades one owned item for coins and redraws the row. OnClose
 * removes the screen, restores the main game UI, and saves only if something was sold. The scroll
 * view's child order must match the order returned by getSpritesByType, since both are addressed
 * by the same index.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrizeList : MonoBehaviour {
	private const float GRID_Z = -50.0f;
	private const float SCALE = 960.0f;
	
	private Core core;
	private List<Config.SpriteData> prizeDatas;
	public Transform star_effect;
	private bool dataChanged = false;
	public Transform sellpriceaniPrefab;
	
	/// <summary>
	/// -1 means no row, or no colour, is selected.
	/// </summary>
	private int selected = -1;
	private int selected_color = -1;
	
	/// <summary>
	/// Read by prize index in Start, so it needs an entry for every prize row.
	/// </summary>
	private static string[] descriptions = { "Coin regenerates faster.",
											 "Increase Coin regeneration limit.",
											 "Platinum coin appears more often.",
											 "The side walls stay up longer.",
											 "Double Coin time lasts longer.",
											 "More coins fall when Shower Coin collected.",
											 "Shake bar fills up more quickly.",
											 "Combo bar fills up more quickly.",
											 "Rush Coin time lasts longer.",
											 "Special Coins appear more often.",
											 "Special Coins give more coins.",
											 "Special Coins and Prizes give more XP.",
											 "Have a chance to get a new prize after collect Combo Coin."};
	
	// Use this for initialization
	void Start () {
		core = Core.Instance;
		
		string newPrizeName = string.Empty;
		int pos = -1;
		// The new-prize marker is consumed here, so reopening the list does not scroll to it or
		// animate it again.
		if (core.newPrize != string.Empty){
			newPrizeName = core.newPrize;
			core.newPrize = string.Empty;
		}
		
		const string SCROLL_NAME = "prize_scrollview";
		
		//Layers
		int layer2D = LayerMask.NameToLayer("2D");
		
		GameObject scrollView = GameObject.Find(SCROLL_NAME);
		
		int index = 0;
		prizeDatas = core.Config.getSpritesByType(Config.SpriteType.PRIZE);
		// pos ends as the index of the last row matching either the new prize or firstPrize.
		foreach (Config.SpriteData sd in prizeDatas){
			if (sd.name == newPrizeName){
				pos = index;
			}
			Transform item = scrollView.transform.GetChild(index);
			
			if (core.firstPrize == sd.name){
				item.FindChild("guide").gameObject.SetActive(true);
				pos = index;
			}
			
			string[] TABLE_NAME = {"prize1", "prize2", "prize3", "prize4", "prize5"};
			// One display copy per colour index 0 to 4, each placed under the table named prize1
			// to prize5.
			for (int i =0; i<5; i++){
				Transform table = item.FindChild(TABLE_NAME[i]);
				
				GameObject prize = core.createSprite(sd.name, i, true);
				// Display copies are kinematic, gravity-free and off-table, so neither physics nor
				// the MySprite fall check moves or removes them.
				prize.rigidbody.useGravity = false;
				prize.rigidbody.isKinematic = true;
				prize.GetComponent<MySprite>().OnTable = false;
				item.FindChild("intro_label").GetComponent<UILabel>().text = descriptions[index];
				
				prize.transform.parent = table;
				float prefered = 1.0f;
				Vector3 offset = Vector3.zero;
				if (sd.name == "p_helmet"){
					prefered = 0.9f;
					offset.y -= 25.0f;
				}else if (sd.name == "p_pearl"){
					offset.y += 10.0f;
				}else if (sd.name == "p_phone"){
					prefered = 0.9f;
					offset.y += 10.0f;
				}else if (sd.name == "p_crystal"){
					offset.y += 10.0f;
				}else if (sd.name == "p_coffee"){
					offset.y -= 20.0f;
				}else if (sd.name == "p_aladdin"){
					offset.y -= 10.0f;
					offset.x += 10.0f;
				}
				
				prize.layer = layer2D;
				prize.transform.localPosition = new Vector3(0.0f, 0.0f, GRID_Z) + offset;
				// The base scale is 960 / 4 = 240 per axis; with the 0.9 factor it becomes 216.
				prize.transform.localScale = new Vector3(SCALE, SCALE, SCALE)*prefered/4.0f;
				
				// PrizeItem keeps the original colour, rotation and scale, so enablePrize can
				// restore them after highlighting.
				PrizeItem pi = table.GetComponent<PrizeItem>();
				pi.PrizeList = this;
				pi.Index = index;
				pi.Color = i;
				pi.org_color = prize.renderer.material.color;
				pi.original_rotation = prize.transform.localRotation;
				pi.preferred_scale = prize.transform.localScale;
				
				updateNumber(index, i);	
			}
			
			PrizeListItem pli = item.GetComponent<PrizeListItem>();
			pli.PrizeList = this;
			pli.Index = index;
			
			updateLevel(index, sd.name == newPrizeName);
			
			index ++;
		}
		core.firstPrize = string.Empty;
		
		if (core.mainGame != null){
			core.mainGame.closeMainMenu();
			core.mainGame.hideUI();
		}
		
		UIDraggablePanel udp = scrollView.GetComponent<UIDraggablePanel>();
		if (pos != -1){
			// The scroll amount is pos / 10, capped at 1. For example, row 4 gives 0.4 and row 12
			// gives 1.0.
			float value = pos*1.0f / 10;
			if (value > 1.0f){
				value = 1.0f;
			}
			udp.SetDragAmount(0, value, false);
			GetComponent<AudioSource>().Play();
		}
	}
	
	
	private void select(int index, int color){
		// The previous row is cleared before the new one is applied.
		if (selected != -1){
			enable(selected, color, false);
			if (selected_color != -1){
				enablePrize(selected, selected_color, false);
			}
		}
		selected = index;
		if (selected != -1){
			enable(selected, color, true);
			
			// A row click passes colour -1. That leaves no prize highlighted and makes enable look
			// up the count stored under the bare prize name.
			selected_color = color;
			if (selected_color != -1){
				enablePrize(index, color, true);
			}
		}
	}
	
	/// <summary>
	/// Finds the scroll view by name on every call and returns the row at index, or null for -1.
	/// </summary>
	private Transform getItem(int index){
		if (index == -1){
			return null;
		}
		
		const string SCROLL_NAME = "prize_scrollview";
		GameObject scrollView = GameObject.Find(SCROLL_NAME);
		Transform item = scrollView.transform.GetChild(index);
		return item;
	}
	
	private Transform getPrize(int index, int color){
		Transform item = getItem(index);
		
		string[] TABLE_NAME = {"prize1", "prize2", "prize3", "prize4", "prize5"};
		Transform table = item.FindChild(TABLE_NAME[color]);
		
		Transform prize = table.GetChild(0);
		return prize;
	}
	
	private void enablePrize(int index, int color, bool selected){
		Transform item = getItem(index);
		
		string[] TABLE_NAME = {"prize1", "prize2", "prize3", "prize4", "prize5"};
		Transform table = item.FindChild(TABLE_NAME[color]);
		
		Transform prize = table.GetChild(0);
		PrizeItem pi = prize.parent.GetComponent<PrizeItem>();
		// The selected prize is drawn at 1.2 times its stored scale and the other four colours in
		// its row are darkened. Deselecting restores every colour's original tint.
		prize.transform.localScale = selected? pi.preferred_scale*1.2f: pi.preferred_scale;
		pi.Selected  =selected;
		
		
		if (selected){
			for (int i=0; i<5; i++){
				if (i == color){
					continue;
				}

				table = item.FindChild(TABLE_NAME[i]);
				prize = table.GetChild(0);
				
				prize.GetComponent<MeshRenderer>().material.color = table.GetComponent<PrizeItem>().getDarkenColor();
			}
		}
		else{
			for (int i=0; i<5; i++){
				table = item.FindChild(TABLE_NAME[i]);
				prize = table.GetChild(0);
				
				prize.GetComponent<MeshRenderer>().material.color = table.GetComponent<PrizeItem>().org_color;
			}
		}
		
	}
	
	private void enable(int index, int color, bool selected){
		Transform item = getItem(index);
		
		int cnt = core.Profile.getItemCount(prizeDatas[index].name, color);
		// The sell controls appear only for a selected colour with at least one owned; otherwise
		// the description label shows.
		bool visible = cnt > 0 && selected;
		item.FindChild("price_bg").gameObject.SetActive(visible);
		item.FindChild("sell_button").gameObject.SetActive(visible);
		item.FindChild("intro_label").gameObject.SetActive(!visible);
	}
	
	public void OnItemClicked(int index){
		select(index, -1);
	}
	public void OnPrizeClicked(int index, int color){
		select(index, color);
	}
	public void OnSell(){
		if (selected_color == -1){
			return;
		}
		string name = prizeDatas[selected].name;
		// Selling needs a selected colour and a positive count; each sale removes one item and
		// adds 8 coins.
		if (core.Profile.getItemCount(name, selected_color) <= 0){
			return;
		}
		
		core.loseItem(name, selected_color, 1);
		core.addCoins(8);
		// Marks the profile as changed so OnClose saves it.
		dataChanged = true;
		
		Transform item = getItem(selected);
		GameObject ani = NGUITools.AddChild(item.gameObject, sellpriceaniPrefab.gameObject);
		if (ani != null){
			ani.GetComponent<Animation>().Play();
		}
		
		// Count, stars and sell controls are all redrawn so the row matches the new inventory.
		updateNumber(selected, selected_color);
		updateLevel(selected);
		enable(selected, selected_color, true);
	}
	
	private void updateNumber(int index, int color){
		Transform item = getItem(index);
		
		string[] NUMBER_NAME = {"number1", "number2", "number3", "number4", "number5"};
		Transform table = item.FindChild(NUMBER_NAME[color]);
		
		table.GetComponent<UILabel>().text = "" + core.Profile.getItemCount(prizeDatas[index].name, color);
	}
	
	private void updateLevel(int index, bool ani = false){
		int level = core.getBuffLevel(index);
		
		Transform item = getItem(index);
		
		for (int i=0; i<5; i++){
			Transform star = item.FindChild("star"+(1+i));
			// Stars 1 to level are shown. For example, level 3 enables star1 to star3, and with
			// ani the effect plays on star3.
			star.GetComponent<UISprite>().enabled = (i<level);
			
			if (ani && (i + 1) == level){
				GameObject g = NGUITools.AddChild(star.gameObject, star_effect.gameObject);
				g.GetComponent<Animation>().Play();
			}
		}
	}
	
	public void OnClose(){
		NGUITools.Destroy(this.gameObject);
		if (core.mainGame != null){
			core.mainGame.restoreUI();
		}
		if (dataChanged){
			core.saveGame("prizeList");
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Escape)){
			// Escape closes the list only when no dialog is open.
			if (UITool.IsDialogShowing == false){
				OnClose();
			}
		}
	}
}
