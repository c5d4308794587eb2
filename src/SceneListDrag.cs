/*
 * Runs the level-select strip: a horizontally dragged panel of stage cards that snaps the card
 * nearest the centre into place and bends the row into an arc, with one dot per stage plus one for
 * the "coming soon" slot. Each frame the layout pass finds the centred card and, when that
 * changes, refreshes the dots, buttons, title and map for it. Start picks the opening stage and
 * applies any unlock waiting in Core. Unlocking charges cash when needed, saves and logs, plays
 * the lock animations, and restores the card's mark two seconds later.
 */
using UnityEngine;
using System.Linq;
using AnimationOrTween;

public class SceneListDrag : MonoBehaviour
{
		public const float ITEM_SIZE = 591f;
		private Transform mTrans;
		private Transform container;
		private Transform[] dots;
		private float movingSpeed;
		private Vector3 lastPosition;
		private int selection = -1;
		private int unlocking = -1;

		private GameObject uiRoot;

		public AudioClip unlock_audio;
		
		/// <summary>
		/// Radius of the arc the cards sit on; RR caches its square for the per-frame height
		/// calculation.
		/// </summary>
		static float R = 1300;
		static float RR = R * R;
		

	

		void Awake ()
		{				
				mTrans = transform;
				container = mTrans.GetChild (0);
				// One extra dot beyond the stage count marks the "coming soon" position, which
				// select uses when the index is -1.
				dots = new Transform[Const.LEVEL_COUNT + 1];
				for (int i = 0; i < dots.Length; i++) {
					dots [i] = mTrans.parent.FindChild ("dot" + i);
				}
				
				lastPosition = mTrans.localPosition;
				// Runs one layout pass right away so cards sit on the arc and a selection exists
				// before the first frame.
				LateUpdate ();
		}

		void Start ()
		{
				for (int i = 0; i < Const.LEVEL_COUNT; i++) {
						updateStage (i, false);
				}

				UIDraggablePanel dp = GetComponent<UIDraggablePanel> ();
				dp.ResetPosition ();
				int stage = 0;
				// A scene message holds the stage index that OnCollection passed out; without one,
				// the loop stops at the highest unlocked stage.
				if (Core.Instance.sceneMessage != string.Empty) {
					stage = int.Parse(Core.Instance.sceneMessage);
				}else{
					for(stage = Const.LEVEL_COUNT-1;stage>=0;stage--){
						if ( Core.Instance.Profile.stages[stage].unlocked){
							break;
						}
					}
				}
				// Panel offsets per stage, 630 units apart, so stage must be 0 to 3; stage 2, for
				// example, moves the panel by -1260.
				float[] ns = {0,-630,-1260,-1890};

				dp.MoveRelative(new Vector3(ns[stage],0,0));
				Core.Instance.showWelcome();
				
				
				// The pending unlock is cleared before it is applied so it runs once.
				if(Core.Instance.newUnlockScene != -1){
					int n = Core.Instance.newUnlockScene;
					Core.Instance.newUnlockScene = -1;
					unlockScene(n,"collection");
				}
		}
		/// <summary>
		/// With ani false, an unlocked stage simply hides its lock; with ani true the lock is left
		/// to the unlock animation.
		/// </summary>
		void updateStage (int index, bool ani = true)
		{
				if (index >= Const.LEVEL_COUNT)
						return;
				Core core = Core.Instance;
				string name = Const.LEVEL_NAMES [index];
				Transform t = container.FindChild (name);
				if (t != null) {
						Profile.StageInfo info = core.Profile.stages [index];
						if (!ani && info.unlocked) {
								if (t.FindChild ("locked") != null) {
										t.FindChild ("locked").gameObject.SetActive (false);
								}
						}

						Transform tt = t.FindChild ("mark");
						tt.GetComponent<UISprite> ().spriteName = info.unlocked ? "stage_play" : "stage_collection";
						Transform ttt = tt.FindChild ("label");
						if (!info.unlocked) {
								// Shows progress toward unlocking, for example "14/20" for stage 2
								// when 14 collection items are held.
								ttt.GetComponent<UILabel> ().text = core.GotCollectionCount + "/" + getUnlockCount (index);
								ttt.gameObject.SetActive (true);
						} else {
								ttt.gameObject.SetActive (false);
						}
				}
		}
		int getUnlockCount (int sceneId)
		{
				// Stage 0 needs 0 items, stage 1 needs 10, stage 2 needs 20.
				return sceneId * 10;
		}

		int getUnlockPrice (int sceneId)
		{
				int unlockCount = getUnlockCount (sceneId);
				int gotCount = Core.Instance.GotCollectionCount;
				if (unlockCount <= gotCount)
						return 0;
				// For example 20 needed and 15 held gives (20 - 15) * 8 + 20 = 60 cash; holding
				// enough makes the unlock free.
				return (unlockCount - gotCount) * 8 + 20;
		}

		void Update ()
		{
				// Update runs the same snap and arc pass as LateUpdate, then checks for the quit
				// prompt.
				LateUpdate ();
				Core.Instance.confirmQuit ();
		}
		
		void LateUpdate ()
		{
				UIDraggablePanel dp = GetComponent<UIDraggablePanel> ();
				// The panel's x offset; a card's on-screen x is its local x plus this value.
				float deltaX = mTrans.localPosition.x;
				Vector3 lp = mTrans.localPosition - lastPosition;
				// Signed drag speed in units per second, measured from the position saved at the
				// end of the previous pass.
				movingSpeed = lp.x / Time.deltaTime;
				int n = -1;
				float dd = int.MaxValue;
				Transform tt = null;
				// Picks the card closest to the centre; n is whatever Const.GetLevelIndex gives
				// for that card's name.
				for (int i = 0; i < container.childCount; i++) {
						Transform t = container.GetChild (i);
						Vector3 p = t.localPosition;
						float xx = Mathf.Abs (p.x + deltaX);
						if (xx < dd) {
								dd = xx;
								n = Const.GetLevelIndex (t.name);
								tt = t;
						}
				}
				if (n != selection) {
						select (n);
				}
				

				
				
				
				float elasticSpeed = 400;
				// Snaps only while the finger is up and the drag has slowed below 400 units per
				// second, and stops once within 1 unit of centre.
				if (dd > 1 && !dp.Pressed && movingSpeed < elasticSpeed) {
						Vector3 op = tt.localPosition;
						// Speed is at least 400 and grows with the gap, and one step never goes
						// past the centre: a 200-unit gap moves at 600 units per second, so 12
						// units in a 0.02 s frame.
						float ss = Mathf.Max (elasticSpeed, dd * 3);
						float s = Mathf.Min (ss * Time.deltaTime, dd);
						// A card left of centre pushes the panel right, and the reverse.
						if (op.x + deltaX < 0) {
								deltaX += s;
						} else {
								deltaX -= s;
						}

						Vector3 pp = mTrans.localPosition;
						pp.x = deltaX;
						dp.MoveRelative (pp - mTrans.localPosition);
				}

				for (int i = 0; i < container.childCount; i++) {
						Transform t = container.GetChild (i);
						Vector3 p = t.localPosition;
						float xx = Mathf.Abs (p.x + deltaX);
						// Keeps the horizontal distance within R so the square root below stays
						// real.
						while (xx > R) {
								xx -= R;
						}
						// Drops each card by the sag of a circle of radius R: the centred card
						// stays at y 0, and one 630 units off sits about 163 units lower.
						float newY = Mathf.Sqrt (RR - xx * xx);
						p.y = -(R - newY);
						t.localPosition = p;
				}
				lastPosition = mTrans.localPosition;
		}

		void select (int sceneIndex)
		{
				selection = sceneIndex;
				// Index -1 becomes the extra "coming soon" dot.
				int n = sceneIndex == -1 ? Const.LEVEL_COUNT : sceneIndex;
				Transform container = mTrans.GetChild (0);
				Core core = Core.Instance;
				for (int i = 0; i < dots.Length; i++) {
						UISprite spr = dots [i].GetComponent<UISprite> ();
						spr.spriteName = (i == n ? "dot_1" : "dot_2");
						if (i < Const.LEVEL_COUNT) {
								Profile.StageInfo info = core.Profile.stages [i];
								Transform t = container.Find (Const.LEVEL_NAMES [i]);
								if (t) {
										// Only the selected stage's card reacts to clicks, and
										// only when it is unlocked.
										bool button_enabled = info.unlocked && i == sceneIndex;
										t.GetComponent<UIButton> ().enabled = button_enabled;
										t.GetComponent<UIButtonMessage> ().enabled = button_enabled;

								}
						}
				}

				Transform buttonCollection = mTrans.parent.FindChild ("collection_button");
				Transform buttonUnlock = mTrans.parent.FindChild ("unlock_button");
				string sprName;
				string texName;
				if (n < Const.LEVEL_COUNT) {
						
						buttonCollection.gameObject.SetActive (true);
						buttonUnlock.gameObject.SetActive (true);
			
						Profile.StageInfo info = core.Profile.stages [sceneIndex];
						// An unlocked stage shows its collection progress, a locked one shows its
						// unlock price.
						buttonCollection.gameObject.SetActive (info.unlocked);
						buttonUnlock.gameObject.SetActive (!info.unlocked);
						if (info.unlocked) {
								Transform label = buttonCollection.FindChild ("label");
								int cc = core.GetCollectionCountOfScene (sceneIndex);
								// Counts collection items for this stage out of a fixed 10.
								label.GetComponent<UILabel> ().text = cc + " / " + 10;
						} else {
								Transform label = buttonUnlock.FindChild ("label");
								int unlockPrice = getUnlockPrice (sceneIndex);
								label.GetComponent<UILabel> ().text = "" + unlockPrice;
						}
			
						string s = Const.LEVEL_NAMES [sceneIndex];
						sprName = "f_" + s;
						texName = "stage_" + s + "_map";
				} else {
						buttonCollection.gameObject.SetActive (false);
						buttonUnlock.gameObject.SetActive (false);
						sprName = "f_coming_soon";
						texName = "stage_coming_soon_map";
				}

				


				mTrans.parent.Find ("title").GetComponent<UISprite> ().spriteName = sprName;
				mTrans.parent.Find ("map").GetComponent<UISprite> ().spriteName = texName;
		}

		public void OnCollection ()
		{
				// The selection goes out as the scene message that Start parses when this scene
				// returns.
				Core.Instance.replaceScene ("collection", "scenelist", "" + selection);
		}
		
		public void OnUnlock ()
		{
				Core core = Core.Instance;
				int price = getUnlockPrice (selection);
				// Too little cash offers a purchase, hiding this UI until the charge scene returns
				// through restoreUI.
				if (price > core.Profile.Cash) {
						string s = "You need " + (price - core.Profile.Cash) + " more Cash, would you like to purchase some?";
						
						UITool.showConfirm(s,delegate(bool result){
							if(result){
								core.chargeEntery = "unlockScene";
								core.pushScene("charge",restoreUI);
								hideUI();
							}
						});
				} else {
						// A free unlock skips the confirmation and is logged with the "collection"
						// entry.
						if(price == 0){
							unlockScene(selection,"collection");
						}else{
						string s = "Are you sure to unlock this map with " + getUnlockPrice (selection) + " Cash?";
						UITool.showConfirm(s,delegate(bool result){
							if(result){
								unlockScene(selection,"cash");
							}
						});
						}
				}
		}

		public void hideUI(){
		
			// Caches the root so restoreUI can show it again; restoreUI relies on hideUI having
			// run first.
			uiRoot = GameObject.Find ("ScenList UI Root (2D)");
			uiRoot.SetActive(false);
		}
		
		public void restoreUI(){
			uiRoot.SetActive(true);
		}

		
		void unlockScene (int index, string entry)
		{
				Core core = Core.Instance;
				int price = getUnlockPrice (index);
				// The price is recomputed here, so a free unlock deducts nothing.
				core.addCash (-price);
				core.Profile.stages [index].unlocked = true;
				core.saveGame ("unlockScene");
				
				core.logCashToServer ("unlock-"+index , price);
				string cash = "0";
				if (price > 0) {
						// Logs the price rounded down to tens, so 68 is sent as "60+".
						cash = (price / 10 * 10) + "+";
				}
				core.flurryLogEvent ("unlock2",
                                                    "entry", entry,
                                                    "level", core.Profile.Level + "",
                                                    "cash", cash, false);

				// Re-selecting refreshes the buttons now that the stage counts as unlocked.
				select (index);
				string s = Const.LEVEL_NAMES [index];
				Transform t = container.FindChild (s);
				t.FindChild ("locked").GetComponent<Animation> ().Play ();
				t.FindChild ("locked").FindChild ("lockrope").GetComponent<Animation> ().Play ();
								
				t.FindChild ("mark").gameObject.SetActive (false);	
				
				GetComponent<AudioSource>().Play();
				// Remembers the stage for updateUnlockedStage, which runs once the 2-second lock
				// animation ends.
				unlocking = index;
				Invoke ("updateUnlockedStage", 2f);
		}
		
		void updateUnlockedStage ()
		{
				string s = Const.LEVEL_NAMES [unlocking];
				Transform t = container.FindChild (s);
				
				t.FindChild ("mark").gameObject.SetActive (true);
				
				// Passing true leaves the lock object to its animation while the mark and label
				// are refreshed.
				updateStage (unlocking, true);
		}

		void LoadLevel (string name)
		{
				Application.LoadLevel (name);
		}
		
		public void OnLevelClickedLasvegas ()
		{
				LoadLevel ("las_vegas");
		}
		
		public void OnLevelClickedChina ()
		{
				LoadLevel ("china");
		}
		
		public void OnLevelClickedEgypt ()
		{
				LoadLevel ("egypt");
		}
		
		public void OnLevelClickedJapan ()
		{
				LoadLevel ("japan");
		}
}
