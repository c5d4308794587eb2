/*
 * Runs one table scene of a coin-pusher game. On start it finds which level's table is present and
 * either restores the saved sprites or lays out a fresh board. Taps on the table drop coins, and
 * spriteFall handles every sprite leaving the board: a bingo credits coins, exp and combo points,
 * and a loss adds shake points. Timed effects (double coins, extra taps, walls) are measured
 * against myFixedTime, which advances only while the Paused counter is zero, so each Paused = true
 * must be matched by a later Paused = false. Falls also drive counters that spawn prizes,
 * collections and treasure boxes, and boxes open through the chain showBox, openBox, openBox2,
 * openBox3. Leaving the table goes through hideUI/restoreUI, or through saveEffectStates before a
 * scene replace, so board and effect state survive.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class MainGame : MonoBehaviour
{
	private Core core;
	GUIStyle guiStyle;
	public Transform waveTextPrefab;

	private int sceneId;
	public int SceneId { get { return sceneId; } }

	/// <summary>
	/// Time.time of each accepted tap, appended in time order. Update drops the front entry once it
	/// is 4 seconds old, so Count is the number of recent taps that getMaxTaps limits and
	/// updateStars draws.
	/// </summary>
	private List<float> taps = new List<float>();

	/// <summary>
	/// Every board sprite created through spawnSprite. spriteFall and replaceSprite remove entries.
	/// This list is what dumpSprites saves, what checkCounter counts, what shake pushes and what
	/// hideUI hides.
	/// </summary>
	private List<GameObject> sprites = new List<GameObject>();

	/// <summary>
	/// roundId of the most recent round that had a bingo, starting at -1. roundStart compares it
	/// with roundId to decide whether the combo chain broke.
	/// </summary>
	private int lastFallRound = -1;
	/// <summary>
	/// wave_coins sums the coins credited since the current wave began. last_coin_fall_time is the
	/// Time.time of the latest coin-bearing bingo, and Update closes the wave once that time is
	/// older than Const.CONTINOUSE_TIME.
	/// </summary>
	private float last_coin_fall_time;
	private int wave_coins = 0;
	/// <summary>
	/// combo counts bingos in the current chain. comboPoint is the per-bingo amount added to the
	/// profile's combo bar, and it grows with the chain.
	/// </summary>
	int combo = 0;
	float comboPoint = 0f;

	private Plane plane = new Plane(Vector3.up, Vector3.zero);

	/// <summary>
	/// Values passed to the pusher's setPusherZ1: MAX_TAP_ACTIVE_Z while the tap effect runs and
	/// MIN_TAP_ACTIVE_Z once it expires.
	/// </summary>
	const float MAX_TAP_ACTIVE_Z = -0.68f;
	const float MIN_TAP_ACTIVE_Z = -0.5f;

	/// <summary>
	/// maxTapEffect is the MyFixedTime at which the tap effect ends, with 0 meaning none is
	/// running. doubleEffect is the MyFixedTime until which fall rewards are doubled. Because both
	/// are compared with myFixedTime, they do not run down while paused.
	/// </summary>
	float maxTapEffect = 0f;
	float doubleEffect = 0f;
	WallController wallController;

	/// <summary>
	/// Remaining shake seconds, the maximum random tilt in degrees, and the rest rotation captured
	/// in Start that the shake returns to.
	/// </summary>
	private float cameraShakeTime;
	private float cameraShakeDegree;
	private Quaternion cameraRotation;

	/// <summary>
	/// Game clock used by all timed effects. FixedUpdate advances it only while not paused.
	/// </summary>
	private float myFixedTime;
	public float MyFixedTime {
		get { return myFixedTime; }
	}

	public AudioClip PC_in_audio;
	public AudioClip coin_collect_audio;
	public AudioClip sc_collect_audio;
	public AudioClip combo_collect_audio;
	public AudioClip sc_in_audio;
	public AudioClip prize_collect_audio;
	public AudioClip collection_collect_audio;
	public AudioClip coin_out_audio;
	public AudioClip sc_out_audio;
	public AudioClip combo_out_audio;
	public AudioClip prize_out_audio;
	public AudioClip collection_out_audio;
	public Transform particle_explode;
	public Transform particle_spring;
	public Transform particle_collection;
	public AudioClip shake_audio;
	public AudioClip wall_audio;
	public AudioClip combo_in_audio;

	/// <summary>
	/// Nesting counter behind a bool: true adds one and false subtracts one. Two open dialogs give
	/// 2, and closing one leaves the game paused. Ads are hidden whenever the count is above zero
	/// and shown again when it reaches zero or below.
	/// </summary>
	public bool Paused {
		set { 
			paused += value ? 1 : -1; 
			if (paused > 0) { hideAd(); }
			else { showAd(); }
		}
		get { return paused > 0; }
	}
	private int paused = 0;

	private GameObject redLight;

	/// <summary>
	/// Set once the "TapHere" hint object has been destroyed, so it is destroyed at most once.
	/// </summary>
	private bool tapHereRemoved = false;

	private void Awake() {
		// Registers this component on the Core singleton so other code can reach it through
		// core.mainGame.
		core = Core.Instance;
		core.mainGame = this;

		// Bit mask of the "Table" layer, so the tap raycast in Update hits only the table.
		layerTable = 1 << LayerMask.NameToLayer("Table");

		// The scene is identified by which "table_<level name>" object exists. The first match
		// sets sceneId and is kept in table; if none is found, sceneId stays 0.
		for (int i = 0; i < Const.LEVEL_COUNT; i++) {
			string levelName = Const.LEVEL_NAMES[i];
			string tableName = "table_" + levelName;
			table = GameObject.Find(tableName);
			if (table != null) {
				sceneId = i;
				break;
			}
		}

		// RedLight marks the double-coin effect. It starts hidden and is shown only while
		// doubleEffect is in the future.
		redLight = GameObject.Find("RedLight");
		redLight.SetActive(false);

		coin_label = GameObject.Find("coin_label");
		cash_label = GameObject.Find("cash_label");
		shake_panel = GameObject.Find("shake_panel");
		UIEventListener.Get(GameObject.Find("coin_button")).onClick = OnAddCoin;
		UIEventListener.Get(GameObject.Find("cash_button")).onClick = OnAddCash;
		UIEventListener.Get(GameObject.Find("shop_button")).onClick = OnOpenShop;
		UIEventListener.Get(GameObject.Find("menu_button")).onClick = OnOpenMenu;
		UIEventListener.Get(GameObject.Find("combo_button")).onClick = OnComboClicked;
		UIEventListener.Get(GameObject.Find("shake_button")).onClick = OnShakeClicked;

		wallController = new WallController(this);
		// showTapHere is a one-shot flag: the hint stays for this visit and the flag is cleared,
		// so the next entry destroys the hint at once.
		if(core.showTapHere) {
			core.showTapHere = false;
		}else {
			Destroy(GameObject.Find("TapHere"));
			tapHereRemoved = true;
		}
		// Effect times carried over by saveEffectStates are remaining seconds. They are re-based
		// on MyFixedTime (0 here) and then cleared in core, so they are applied only once.
		// Example: 10 seconds left on double coins gives doubleEffect = 10.
		if(core.remainDoubleEffect > 0f) {
			doubleEffect = MyFixedTime + core.remainDoubleEffect;
			redLight.SetActive(true);
			core.remainDoubleEffect = 0f;
		}
		if(core.remainTapEffect > 0f) {
			maxTapEffect = MyFixedTime + core.remainTapEffect;

			// A restored tap effect needs the pusher moved and the stars redrawn, just as
			// processSCSkill does for "coin6".
			table.transform.FindChild("pushplate").GetComponent<Pusher>().setPusherZ1(MAX_TAP_ACTIVE_Z);

			updateStars();
			core.remainTapEffect = 0f;
		}
		if(core.remainWallEffect > 0f) {
			wallController.setRemainTime(core.remainWallEffect);
			core.remainWallEffect = 0f;
		}
	}

	UILabel coin_timer_label;
	GameObject table;
	GameObject coin_label_new;
	GameObject exp_label_new;
	Camera mainCam;
	int layerTable;
	GameObject coin_label;
	GameObject cash_label;


	void Start() {
		// core.enterScene runs before the board is built. isLoading is true only while the saved
		// or fresh board is created, which stops createSprite from converting coins and stops
		// spawnSprite from playing entry sounds.
		core.enterScene(sceneId);
		mainCam = GameObject.Find("Main Camera").GetComponent<Camera>();

		coin_timer_label = GameObject.Find("coin_timer_label").GetComponent<UILabel>();
		coin_label_new = GameObject.Find("coin_label_new");
		coin_label_new.SetActive(false);
        exp_label_new = GameObject.Find("exp_label_new");
        exp_label_new.SetActive(false);

		cameraRotation = transform.rotation;

		shake_effect = GameObject.Find("shake_button").transform.FindChild("shake_effect").gameObject;
		combo_effect = GameObject.Find("combo_button").transform.FindChild("combo_effect").gameObject;

		isLoading = true;

		// A stage whose saved sprite list is null has never been saved, so a fresh layout is
		// placed. Otherwise the saved sprites are restored as they were.
		if (core.Profile.stages[sceneId].sprites == null) {
			newLevel();
		} else {
			loadSprites(core.Profile.stages[sceneId].sprites);
		}

		isLoading = false;

		// The help panel is shown only for a new game, at most once per session through
		// core.helpInfoShowed; showHelp also pauses the game.
		if(core.Profile.isNewGame && !core.helpInfoShowed) {
			showHelp();
			core.helpInfoShowed = true;
		}

		// Redraws the combo bar, shake bar, labels and stars from the profile, since none of these
		// widgets reflect saved values until refreshed.
		updateComboPoint(core.Profile.comboPoint);
		updateShakePoint(core.Profile.shakePoint);

		OnCoinChanged();
		OnCashChanged();
		OnExpChanged();
		OnLevelChanged();
		updateStars();

		showAd();
		specialOfferChanged();
	}

	public Transform helpInfoPrefab;
	public void showHelp() {
		// Adds the help prefab under MainUI and pauses. Whatever closes the help must unpause, or
		// taps and timers stay frozen.
		NGUITools.AddChild(GameObject.Find("MainUI"), helpInfoPrefab.gameObject);
		Paused = true;
	}

	/// <summary>
	/// Ads are shown only on Android and only while the profile's RemoveAdd is 0. hideAd skips the
	/// RemoveAdd check, so hiding is always attempted on Android.
	/// </summary>
	public void showAd() {
		if (Core.isAndroid () && core.Profile.RemoveAdd == 0) {
			Core.getBridgeClass().CallStatic("showAdmob");
		}
	}

	public void hideAd() {
		if (Core.isAndroid()) {
			Core.getBridgeClass().CallStatic("hideAdmob");
		}
	}

	void OnDestroy() {
		hideAd();
	}

	private void FixedUpdate() {
		if (!Paused) {
			// Only the paused state stops the game clock, so double, tap and wall timings resume
			// where they stopped after a dialog closes.
			myFixedTime += Time.deltaTime;

			// tap effect
			if (maxTapEffect != 0f && MyFixedTime > maxTapEffect) {
				maxTapEffect = 0f;

				table.transform.FindChild("pushplate").GetComponent<Pusher>().setPusherZ1(MIN_TAP_ACTIVE_Z);

				updateStars();
			}

			// double
			if (doubleEffect < MyFixedTime) {
				// Checked every unpaused step, so the red light switches off as soon as the clock
				// passes doubleEffect. The light is switched on in the places that set
				// doubleEffect.
				redLight.SetActive(false);
			}
		}

		// The wall controller steps every fixed update, including while paused.
		if(wallController != null) {
			wallController.FixedUpdate();
		}

		// camera shake
		if (cameraShakeTime > 0) {
			cameraShakeTime -= Time.deltaTime;
			if (cameraShakeTime > 0) {
				float rotationLimit = cameraShakeDegree;
				Quaternion randomAngle = Quaternion.Euler(new Vector3(Random.Range(-rotationLimit, rotationLimit), 
				                                                      Random.Range(-rotationLimit, rotationLimit), 0));
				transform.rotation = cameraRotation * randomAngle;
			} else {
				transform.rotation = cameraRotation;
			}
		}
	}

	void Update() {
		float now = Time.time;
		// Taps count only when the game is unpaused, no UITool dialog is open, and the press went
		// down this frame. The ray is limited to 16 units and to the Table layer.
		if (!Paused && !UITool.IsDialogShowing && Input.GetButtonDown("Fire1")) {
			Ray ray = mainCam.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 16f, layerTable)) {
				Vector3 pos = hit.point;
				// Only hits inside x -1.4..1.4 and z -1.6..0.4 are accepted. Depth is then clamped
				// into the drop band -1..-0.2: a hit at z -1.5 drops at -1, and a hit at z 0.3
				// drops at -0.2.
				if (pos.x >= -1.4f && pos.x <= 1.4f && pos.z >= -1.6f && pos.z <= 0.4f) {
					if (pos.z < -1f) {
						pos.z = -1f;
					}
					if (pos.z > -0.2f) {
						pos.z = -0.2f;
					}
					// With no coins left, a confirm dialog offers the charge scene. The table is
					// hidden first, and restoreUI runs when that scene returns.
					if (core.Profile.Coins > 0) {
						tapNewCoin(pos);
					} else {
						UITool.showConfirm("Out of Coins, would you like to purchase some?", delegate(bool result) {
							if (result) {
								hideUI();
								core.chargeEntery = "outOfCoin";
								core.pushScene("charge", restoreUI);
							}
						});
					}
					// The hint disappears on the first accepted tap, whether or not a coin could
					// be dropped.
					if (!tapHereRemoved) {
						Destroy(GameObject.Find("TapHere"));
						tapHereRemoved = true;
					}
				}
			}
		}

		// At most one tap expires per frame, oldest first. Each expiry refills a star.
		if (taps.Count > 0 && now - taps[0] >= 4f) {
			taps.RemoveAt(0);
			updateStars();
		}

		// A wave ends when no coin-bearing bingo has happened for longer than
		// Const.CONTINOUSE_TIME. handleWave receives the wave's total once, and the total is then
		// reset.
		if (wave_coins > 0 && now - last_coin_fall_time > Const.CONTINOUSE_TIME) {
			handleWave(wave_coins);
			wave_coins = 0;
		}

		float next = core.getNextRegenerationTime();
		if (next > 0f) {
			// Whole seconds until the next coin regeneration, rounded up by adding 1 before
			// truncating: 0.3 shows "1" and 4.5 shows "5". When next is 0 or less, the label is
			// blanked.
			coin_timer_label.text = "" + (int)(next + 1f);
		} else {
			coin_timer_label.text = string.Empty;
		}

		Core.Instance.confirmQuit();
	}

    #region shop

    /// <summary>
    /// Shows, hides or pops up the special-offer button from core.activeOffer. With no offer, the
    /// button is hidden. With an offer whose textures are not yet loaded, nothing changes.
    /// </summary>
    public void specialOfferChanged() {
        if(core.activeOffer == null) {
            GameObject gOffer = GameObject.Find("special_offer");
            if(gOffer != null) {
                gOffer.SetActive(false);
            }
            return;
        }

        // The button is looked up as a child of right_panel because it may be inactive, and
        // GameObject.Find returns only active objects.
        GameObject rightPanel = GameObject.Find("right_panel");
        Transform bOffer = rightPanel.transform.FindChild("special_offer");
        if (bOffer ==  null) {
            return;
        }

        Core.SpecialOffer offer = core.activeOffer;

        if(offer.icon_tex == null || offer.msg_tex == null) {
            return;
        }
        // The first time an offer is displayed, the current time in seconds is recorded for it in
        // profile.offerTimes.
        if (!core.Profile.offerTimes.ContainsKey(offer.id)) {
            core.Profile.offerTimes[offer.id] = Core.getTimeSeconds();
        }
        bOffer.GetComponent<UITexture>().mainTexture = offer.icon_tex;
        bOffer.gameObject.SetActive(true);

        Transform timerT =  bOffer.FindChild("timer_label");
        // The countdown shows the offer's remaining seconds and calls core.updateSpecialOffer when
        // it finishes. With showTimer false, the countdown still runs but its label is hidden.
        timerT.GetComponent<CountTimer>().setTimeSeconds(offer.getRemainSeconds());
        timerT.GetComponent<CountTimer>().setCallback(core.updateSpecialOffer);
        if(!offer.showTimer) {
            timerT.GetComponent<UILabel>().enabled = false;
        }

        UIEventListener.Get(bOffer.gameObject).onClick = onSpecialOfferClicked;

        // The automatic popup appears at most once per session (core.specialOfferPopuped) and at
        // most offer.popupTimes times per profile. Those showings are counted under the item key
        // "popup-<id>" in the profile's item store.
        if(!core.specialOfferPopuped) {
            string oid = "popup-" + offer.id;
            if(core.Profile.getItemCount(oid) < offer.popupTimes) {
                core.specialOfferPopuped = true;
         
                Paused = true;
                UITool.showSpecialOfferDialog();
                core.Profile.addItem(oid, -1, 1);
            }
        }
    }

    /// <summary>
    /// A click opens the same dialog as the popup and likewise pauses the game.
    /// </summary>
    void onSpecialOfferClicked(GameObject obj) {
        Paused = true;
        UITool.showSpecialOfferDialog();
    }

    #endregion

    /// <summary>
    /// Fresh board: a row of 4 coins at z -0.6 across 1.6 units, a row of 4 at z -1.6 across 1.9,
    /// then 6 rows of 6 across 2.2 starting at z -2.2114 and stepping -0.4114 (about -2.21, -2.62,
    /// -3.03, -3.45, -3.86, -4.27). That makes 44 coins, plus two special coins and two prizes at
    /// random spots.
    /// </summary>
    void newLevel() {
		float width = 1.6f;
		float z = -0.6f;
		placeCoins(z, -width / 2, width / 2, 4);

		z = -1.6f;
		width = 0.8f + 1.1f;
		placeCoins(z, -width / 2, width / 2, 4);

		width = 2.2f;
		z = -2f;
		float gap = 0.01142856f;
		z -= gap + 0.2f;
		float z_step = -gap - 0.4f;
		for (int i = 0; i < 6; i++) {
			placeCoins(z, -width / 2, width / 2, 6);
			z += z_step;
		}

		// Because isLoading is true here, these specials keep the random rotation that spawnSprite
		// passes, and they enter without the entry sound.
		randomInitialPosition(spawnSprite(randomWaveSC(4).name));
		randomInitialPosition(spawnSprite(randomWaveSC(4).name));
		randomInitialPosition(spawnRandomPrize());
		randomInitialPosition(spawnRandomPrize());
    }

    /// <summary>
    /// Places an object at x in ±0.7 and z in -4.08..-2, with its MeshCollider's bottom resting at
    /// height 0.04 and a random yaw. The object must carry a MeshCollider.
    /// </summary>
    void randomInitialPosition(GameObject obj) {
		float x1 = 0.7f;
		float x = Random.Range(-x1, x1);
		float z1 = -2f;
		float z = Random.Range(z1 - 2.48f + 0.4f, z1);

		Vector3 position = new Vector3(x, 0.04f, z);

		MeshCollider mc = obj.GetComponent<MeshCollider>();

		position.y += mc.bounds.size.y / 2;

		obj.transform.position = position;
		obj.transform.rotation = randomRotationY();
	}

	/// <summary>
	/// The integer overload of Random.Range is used, so the yaw is a whole number of degrees from 0
	/// to 359.
	/// </summary>
	public static Quaternion randomRotationY() {
		return Quaternion.Euler(new Vector3(0, Random.Range(0, 360), 0));
	}

	/// <summary>
	/// Lays n coins of width 0.4 across x1..x2 with equal gaps: gap = (span - 0.4n) / (n + 1), and
	/// the first centre is x1 + gap + 0.2. Example: span 1.6 with n = 4 gives gap 0 and centres
	/// -0.6, -0.2, 0.2, 0.6.
	/// </summary>
	void placeCoins(float z, float x1, float x2, int n) {
		float x_distance = (x2 - x1 - 0.4f * n) / (n + 1);
		float x = x1 + x_distance + 0.4f / 2;
		// When the coins are wider than the span, they are packed edge to edge and centred on x 0.
		// Example: span 2.2 with n = 6 gives gap -0.029, which is reset to 0, so the centres run
		// from -1.0 to 1.0 in steps of 0.4.
		if (x_distance < 0) {
			x_distance = 0;
			x = -(0.4f * n) / 2 + 0.4f / 2;
		}
		float x_step = x_distance + 0.4f;
		for (int i = 0; i < n; i++) {
			spawnSprite("coin1", new Vector3(x, 0.04210526f, z), Quaternion.identity);
			x += x_step;
		}
	}

    /// <summary>
    /// Recreates each saved sprite with its saved name, position, rotation and colour. Each is
    /// marked not new and given its saved on-table flag.
    /// </summary>
    void loadSprites(List<Profile.SpriteInfo> ss) {
		foreach (Profile.SpriteInfo si in ss) {
			GameObject obj = spawnSprite(si.name, si.position, si.rotation, si.colorIndex);
			MySprite ms = obj.GetComponent<MySprite>();
			ms.IsNew = false;
			ms.OnTable = si.isOnTable;
		}
	}

	// save sprite states to profile
	public List<Profile.SpriteInfo> dumpSprites() {
		// Counterpart of loadSprites. It writes the name, position, rotation, colour index and
		// on-table flag of each live sprite. Sprites missing MySprite or SpriteData are logged and
		// left out of the save.
		List<Profile.SpriteInfo> ret = new List<Profile.SpriteInfo>();
		for (int i = 0; i < sprites.Count; i++) {
			GameObject obj = sprites[i];
			Profile.SpriteInfo si = new Profile.SpriteInfo();
			MySprite ms = obj.GetComponent<MySprite>();
			if(ms == null) {
				Core.logError("MySprite is null for: " + obj.name);
				continue;
			}
			if (ms.SpriteData == null) {
				Core.logError("MySprite.SpriteData is null: " + obj.name);
				continue;
			}
			si.name = ms.SpriteData.name;
			si.position = obj.transform.position;
			si.rotation = obj.transform.rotation;
			si.colorIndex = ms.ColorIndex;
			si.isOnTable = ms.isOnTable();
			ret.Add(si);
		}

		return ret;
	}

	/// <summary>
	/// Puts newObj at oldObj's position, then removes oldObj from sprites and destroys it. newObj
	/// starts shrunk and scales back to its own size with a spring particle. The scale factor is
	/// 1.3, or 1.1 for "coin2": a local scale of 1 starts at about 0.77 (or 0.91).
	/// </summary>
	GameObject replaceSprite(GameObject oldObj, GameObject newObj) {
		newObj.transform.position = oldObj.transform.position;
		sprites.Remove(oldObj);
		Destroy(oldObj);
		float scale = 1.3f;
		MySprite ms = newObj.GetComponent<MySprite>();
		if (ms.SpriteData.name == "coin2") {
			scale = 1.1f;
		}
		Vector3 oldScale = newObj.transform.localScale;
		Vector3 newScale = oldScale / scale;
		newObj.transform.localScale = newScale;
		ms.scaleto(oldScale);

		playAudioClip(sc_in_audio);
		ms.startSpringParticle(particle_spring);
		return newObj;
	}


	/// <summary>
	/// True only while Start builds the board. It changes createSprite's coin conversion and
	/// spawnSprite's effects and rotation handling.
	/// </summary>
	bool isLoading = false;

	/// <summary>
	/// Outside loading, each "coin1" request becomes "coin2" with probability
	/// core.getCoin2Probability(). A request with keep_rotation true is passed to core.createSprite
	/// together with the colour index.
	/// </summary>
	GameObject createSprite (string name, int colorIndex = -1, bool keep_rotation = false) {
		if(!isLoading && name == "coin1") {
			// modify the coin's type (may change to a common coin)
			float p2 = core.getCoin2Probability();
			if(Random.value <= p2) {
				name = "coin2";
			}
		}
		return core.createSprite(name, colorIndex, keep_rotation);
	}

	/// <summary>
	/// Drops a sprite from height 1.2 at a random point: x within ±1.2 (the 1.4 table edge minus a
	/// 0.2 coin radius) and z in the same -1..-0.2 band that taps use.
	/// </summary>
	public GameObject spawnSprite(string name, int colorIndex = -1) {
		float xEdge = 1.4f - 0.2f;
		float x = Random.Range(-xEdge, xEdge);
		float z = Random.Range(-1f, -0.2f);
		return spawnSprite(name, new Vector3(x, 1.2f, z), randomRotationY(), colorIndex);
	}

	/// <summary>
	/// Every board sprite is created here. It is linked back to this component, added to sprites,
	/// and hidden at once if the table is currently hidden. Returns null when core cannot create
	/// the sprite.
	/// </summary>
	public GameObject spawnSprite(string name, Vector3 position, Quaternion rotation, int colorIndex = -1) {
		GameObject obj = createSprite(name, colorIndex);
		if (obj == null) {
			return null;
		}
		MySprite ms = obj.GetComponent<MySprite>();

		ms.MainGame = this;

		// Prizes, boxes and collections get entry effects. In play they sound PC_in_audio and keep
		// the rotation createSprite gave them; only during loading is the saved rotation applied.
		// Collections spring, while the others explode.
		if (ms.SpriteData.isType(Config.SpriteType.PRIZE | Config.SpriteType.BOX | Config.SpriteType.COLLECTION)) { // show effect
			if (!isLoading) {
				playAudioClip(PC_in_audio);
			} else {
				obj.transform.rotation = rotation;
			}
			if(ms.SpriteData.isType(Config.SpriteType.COLLECTION)) {
				ms.startSpringParticle(particle_collection);
			}else {
				ms.showParticle(particle_explode, particle_spring, isLoading);
			}
		} else {
			obj.transform.rotation = rotation;
		}
		obj.transform.position = position;

		sprites.Add(obj);

		// A non-null hiddenObjects means hideUI is in effect. New sprites are registered there and
		// deactivated, so restoreUI reveals them along with the rest.
		if(hiddenObjects != null) {
			hiddenObjects.Add(obj);
			obj.SetActive(false);
		}

		return obj;
	}

	/// <summary>
	/// Called once per finished wave. A successful shouldMakeSC roll spawns a special coin, which
	/// then takes the place of a random normal coin on the table. With no such coin, the special
	/// coin stays where it was spawned.
	/// </summary>
	public void handleWave(int waveCoins) {
		showWave(waveCoins);

		if (shouldMakeSC(waveCoins)) {
			Config.SpriteData sc_data = randomWaveSC(waveCoins);
			if (sc_data != null) {
                GameObject obj = spawnSprite(sc_data.name);
				GameObject coinObj = randomNormalCoin();
				if (coinObj) {
					replaceSprite(coinObj, obj);
				}
			}
		}
	}

	GameObject randomNormalCoin() {
		// Picks uniformly among getNormalCoins(); returns null when no normal coin is on the
		// table.
		List<GameObject> ng = getNormalCoins();
		if(ng != null && ng.Count > 0) {
			int r = Random.Range (0, ng.Count);
			return ng[r];
		}
		return null;
	}

	// is NORMAL COIN && isOnTable
	public List<GameObject> getNormalCoins() {
		List<GameObject> ret = new List<GameObject>();
		foreach (GameObject obj in sprites) {
			MySprite ms = obj.GetComponent<MySprite>();
			if (ms && ms.isOnTable() && ms.SpriteData.isType(Config.SpriteType.COIN)) {
				ret.Add(obj);
			}
		}
		return ret;
	}
	
	/// <summary>
	/// The wave size indexes the probability tables and is clamped to the last entry, so with a
	/// 10-entry table any wave of 9 or more uses index 9. The chance is the base value plus the
	/// per-level bonus times buff level 9.
	/// </summary>
	bool shouldMakeSC(int waveCoins) {
		if (waveCoins >= Const.SC_PROBABILITY.Length) {
			waveCoins = Const.SC_PROBABILITY.Length - 1;
		}
		float p = Const.SC_PROBABILITY[waveCoins] + Const.SC_PROBABILITY_BUFF[waveCoins] * core.getBuffLevel(9);
		return Random.value <= p;
	}
	
	Config.SpriteData randomWaveSC(int waveCoins) {
		// core.Config.randomSC returns a scene index (false for wave rolls, true for gift rolls in
		// randomGiftSC). randomSCByIndex turns that index into sprite data.
		int index = core.Config.randomSC(core.Profile.Level, sceneId, false);

		return randomSCByIndex(index);
	}

	public Config.SpriteData randomGiftSC() {
		int index = core.Config.randomSC(core.Profile.Level, sceneId, true);

		return randomSCByIndex(index);
	}

	/// <summary>
	/// Returns the first special coin whose scene equals index. If none matches, it falls back to a
	/// uniformly random special coin.
	/// </summary>
	private Config.SpriteData randomSCByIndex(int index) {
		foreach (Config.SpriteData s in core.Config.SpecialCoins) {
			if (s.scene == index) {
				return s;
			}
		}
		index = Random.Range(0, core.Config.SpecialCoins.Count);
		return core.Config.SpecialCoins[index];
	}

	void showWave(int coins) {
	}

	/// <summary>
	/// Adds exp and redraws the bar, then applies one-time milestones: the first golden box at 200
	/// exp and the first bronze key at 300, each guarded by a profile flag.
	/// </summary>
	void addExp(int n) {
		Profile profile = core.Profile;
        int oldExp = profile.Exp;
		profile.Exp += n;
		OnExpChanged();

		// first special coin
		if(core.Profile.firstTBox && profile.Exp >= 200) {
			core.Profile.firstTBox = false;
			spawnSprite("golden_tb");
		}
		if(core.Profile.firstKey && profile.Exp >= 300) {
			core.Profile.firstKey = false;
			spawnSprite("bronze_key");
		}

		// The rating prompt appears once per session and only when no level-up is pending. It
		// needs exp of at least 270 and a move from below xx70 to xx70 or above, or into a new
		// hundred. Examples: 265→272 asks, 260→310 asks, 290→305 does not.
		if (!checkLevelUp() && !core.askedRating && profile.Exp >= 270 && oldExp % 100 < 70) {
			if(profile.Exp % 100 >= 70 || profile.Exp / 100 > oldExp / 100 ) {
				core.askForRating();
                core.askedRating = true;
			}
		}
    }

    /// <summary>
    /// Returns true while the LevelUpUI dialog exists, which also suppresses the rating prompt.
    /// Otherwise it levels up once when exp reaches the current level's exp threshold and the level
    /// is below max. Further levels are picked up by the delayed recheck in onClickLevelUp.
    /// </summary>
    bool checkLevelUp() {
		if (GameObject.Find("LevelUpUI") != null) {
			// level up is processing
			return true;
		}
		Profile profile = core.Profile;
        Config config = core.Config;
        if (profile.Level < config.getMaxLevel()) {
            if (profile.Exp >= config.getLevel(profile.Level).exp) {
                levelUp();
				return true;
            }
        }
		return false;
    }

    public Transform levelUpPrefab;
    public AudioClip levelUpAudio;
	/// <summary>
	/// Raises the level by exactly one, refreshes offers, logs prize and collection counts, shows
	/// the dialog and pauses. The dialog must be named "LevelUpUI" for checkLevelUp and
	/// onClickLevelUp to find it.
	/// </summary>
	void levelUp() {
		Profile profile = core.Profile;
		profile.Level++;
        OnLevelChanged();

        // update special offer
        core.levelChanged();
        core.updateSpecialOffer();

        Dictionary<string, string> parameters = core.createParameters();
        parameters["prizes"] = "" + core.getPrizeCount();
        parameters["collections"] = "" + core.getCollectionCount();
        core.logToServer("levelup", parameters);

        playAudioClip(levelUpAudio);

		GameObject parUI = GameObject.Find("MainSceneUIParent");
		GameObject ui = NGUITools.AddChild(parUI, levelUpPrefab.gameObject);
		ui.name = "LevelUpUI";
		UILabel uil = GameObject.Find("levelup_num").GetComponent<UILabel>();
		uil.text = "" + profile.Level;
		
		Config.LevelData lvlData = core.Config.getLevel(profile.Level);
		UISprite uls = GameObject.Find("lvlup_prize_icon").GetComponent<UISprite>();
		// A positive bonus shows the icon "icon_coin<bonus>"; zero or a negative bonus shows the
		// coin-limit icon.
		uls.spriteName = lvlData.bonus > 0 ? "icon_coin" + lvlData.bonus : "icon_coin_limit";
		
		GameObject okay = GameObject.Find("levelup_okay");
		UIEventListener.Get(okay).onClick = onClickLevelUp;

		Paused = true;
	}

	/// <summary>
	/// Applies the level reward, saves, closes the dialog and unpauses. A positive bonus fires that
	/// coin's skill (bonus 3 runs "coin3", double coins). A bonus of 0 or less raises coinLimit by
	/// its magnitude, so -5 adds 5.
	/// </summary>
	void onClickLevelUp(GameObject obj) {
		Profile profile = core.Profile;
		Config.LevelData lvlData = core.Config.getLevel(profile.Level);

		if (lvlData.bonus > 0) { // bonus
            processSCSkill("coin" + lvlData.bonus);
		} else {
			profile.coinLimit += -lvlData.bonus;
		}

        saveGame("levelUp");

		// DestroyImmediate removes the dialog at once, so any GameObject.Find("LevelUpUI") made
		// later in this frame no longer sees it.
		DestroyImmediate(GameObject.Find("LevelUpUI"));
		Paused = false;

		// check level up again (bonus may cause StarCoin, and addExp may cause the LEVEL UP again! 
		Invoke("checkLevelUp", 0.1f);
	}

	void addCash(int n) {
        core.Profile.Cash += n;
		OnCashChanged();
	}

	void addCoin(int n) {
		core.addCoins(n);
		OnCoinChanged();
	}

	public void OnCoinChanged() {
		UILabel coinLabel = coin_label.GetComponent<UILabel>();
		coinLabel.text = "" + core.Profile.Coins;
	}

	public void OnCashChanged() {
		UILabel cashLabel = cash_label.GetComponent<UILabel>();
		cashLabel.text = "" + core.Profile.Cash;
	}

	void consumeCoin(int n) {
		core.addCoins(-1);
        OnCoinChanged();
	}	

	/// <summary>
	/// Adds the item to the profile through core. On Android, a collection item also sends an
	/// analytics event with its scene and the count collected there. Any exception from that
	/// logging is caught and logged so it cannot stop the pickup.
	/// </summary>
	void addItem(Config.SpriteData item, int colorIndex = -1, int n = 1) { 
		core.addItem(item, colorIndex, n);
		if(Core.isAndroid()) {
			try {
				if(item.isType(Config.SpriteType.COLLECTION)) {
					Dictionary<string, string> parameters = new Dictionary<string, string>();
					parameters["uid"] = "" + core.Profile.UserId;
					parameters["scene"] = "" + item.scene;
					parameters["count"] = "" + core.GetCollectionCountOfScene(item.scene);
                    core.flurryLogEvent("collection", parameters, false);
				}
			}catch(System.Exception e) {
				Core.logError(e.ToString());
			}
		}
    }

    /// <summary>
    /// Each call starts a new round. If the previous round had no bingo, the chain breaks. Example:
    /// last bingo in round 5, new roundId 7 resets combo and comboPoint, while roundId 6 keeps
    /// them.
    /// </summary>
    public void roundStart() {
        roundId++;
        if (roundId - lastFallRound > 1) { // console break
            combo = 0;
            comboPoint = 0f;
        }
    }

	int roundId = 0;

	/// <summary>
	/// Restarts the "+n" exp label at full opacity and cancels any pending fade. The fade animation
	/// plays one second after the latest call, so rapid gains keep the label up.
	/// </summary>
	void showNewExp(int n) {
		exp_label_new.GetComponent<Animation>().Stop();
		exp_label_new.SetActive(true);
		exp_label_new.GetComponent<UILabel>().alpha = 1f;
		exp_label_new.GetComponent<UILabel>().text = "+" + n;
		CancelInvoke("hideNewExp");
		Invoke("hideNewExp", 1f);
	}

	void hideNewExp() {
		exp_label_new.GetComponent<Animation>().Play();
    }

	public UIFont newCointFont;
	public UIFont newCointFontx2;
	/// <summary>
	/// Same as showNewExp but for coins, with a 2-second hold. While double coins is active, the
	/// doubled font is used.
	/// </summary>
	void showNewCoins(int n) {
		coin_label_new.GetComponent<Animation>().Stop();
		coin_label_new.SetActive(true);
		coin_label_new.GetComponent<UILabel>().alpha = 1f;
		coin_label_new.GetComponent<UILabel>().text = "+" + n;
		coin_label_new.GetComponent<UILabel>().bitmapFont = (MyFixedTime < doubleEffect) ? newCointFontx2 : newCointFont;
		CancelInvoke("hideNewCoins");
		Invoke("hideNewCoins", 2f);
	}
	
	void hideNewCoins() {
		coin_label_new.GetComponent<Animation>().Play();
	}

	/// <summary>
	/// Handles a sprite leaving the board. bingo true means it was won: coins, exp, combo and
	/// skills are applied. Otherwise it was lost and only shake points and a sound follow. In both
	/// cases the sprite leaves sprites and checkCounter runs.
	/// </summary>
	public void spriteFall(GameObject sprite, bool bingo) {
		MySprite ms = sprite.GetComponent<MySprite>();
		sprites.Remove(sprite);
		if (bingo) {
			// Reseeds Unity's Random from the current time XOR a random int before rolling the
			// rewards below.
			Random.seed = (int)Time.time ^ Random.Range(int.MinValue, int.MaxValue);
			int coin = ms.SpriteData.coin;
			Config.SpriteData sd = ms.SpriteData;
			// Coins and special coins other than "coin2" gain buff level 10 in extra coins, and
			// double coins then doubles the total. Example: base 1 with buff 2 gives 3, or 6 while
			// doubling.
			if (sd.isType(Config.SpriteType.COIN | Config.SpriteType.SPECIAL_COIN) && sd.name != "coin2") {
				coin += core.getBuffLevel(10);
			}
			if (MyFixedTime < doubleEffect) {
				coin += coin;
			}
            addCoin(coin);

            int exp = ms.SpriteData.exp;
			if (sd.isType(Config.SpriteType.SC_AND_PRIZE) && sd.name != "coin2") {
				exp += core.getBuffLevel(11);
			}
			addExp(exp);
            combo++;
           
            // Each bingo in a chain adds a growing amount to the combo bar: 5 for the first, then
            // 6, 7 and so on, capped at 25. The bar uses addComboPoint, so buff 7's bonus applies
            // on top.
            if (comboPoint == 0f) {
				comboPoint = 5f;
            }else {
				comboPoint += 1f;
            }
            if (comboPoint > 25f) {
				comboPoint = 25f;
            }
            addComboPoint(comboPoint);

            if (combo > core.Profile.maxCombo) {
                core.Profile.maxCombo = combo;
            }

			// Marks this round as having a bingo, so roundStart keeps the combo going.
			lastFallRound = roundId;

			// Only sprites with a base coin value feed the wave, but they add the buffed and
			// doubled amount. The running wave total is what the "+n" label shows.
			if (ms.SpriteData.coin > 0) {
				wave_coins += coin;
				last_coin_fall_time = Time.time;
				showNewCoins(wave_coins);
			}

			processSpriteSkill(ms);

			if(ms.SpriteData.isType(Config.SpriteType.COMBO)) {
				playAudioClip(combo_collect_audio);
			}else if(ms.SpriteData.isType(Config.SpriteType.PRIZE | Config.SpriteType.BOX)) {
                playAudioClip(prize_collect_audio);
            }else if(ms.SpriteData.isType(Config.SpriteType.COLLECTION)) {
				// silence
			}else if(ms.SpriteData.isType(Config.SpriteType.SPECIAL_COIN)) {
				playAudioClip(sc_collect_audio);
			}else {
				playAudioClip(coin_collect_audio);
			}

			// start fall animation
            if (ms.SpriteData.name.EndsWith("_key")) {
                playFallAni("effect_" + ms.SpriteData.name);
			}else if(ms.SpriteData.isType(Config.SpriteType.PRIZE)) {
				GameObject fallObj = playFallAni("effect_prize");
				FallAni fallAni = fallObj.GetComponent<FallAni>();
				if (fallAni != null && core.getPrizeCount() == 1 && core.firstPrize == string.Empty) {
					core.firstPrize = ms.SpriteData.name;
					fallAni.setCallback(showPrizeGuide);
				}
			}
		} else {
            // Lost sprites add their shake value, scaled by buff 6, and play the matching out
            // sound.
            addShake(ms.SpriteData.shake);

			if(ms.SpriteData.isType(Config.SpriteType.COMBO)) {
				playAudioClip(combo_out_audio);
			}else if(ms.SpriteData.isType(Config.SpriteType.PRIZE | Config.SpriteType.BOX)) {
                playAudioClip(prize_out_audio);
            }else if(ms.SpriteData.isType(Config.SpriteType.COLLECTION)) {
				playAudioClip(collection_out_audio);
			}else if(ms.SpriteData.isType(Config.SpriteType.SPECIAL_COIN)) {
				playAudioClip(sc_out_audio);
			}else {
				playAudioClip(coin_out_audio);
			}
		}

		checkCounter();
	}

	void showPrizeGuide() {
        // Loads the prize list scene additively, so the table scene stays loaded underneath.
        Application.LoadLevelAdditiveAsync("prize_list");
    }

	void GotPrize(string name) {
		// Records which prize was new for the prize list scene, which is loaded additively over
		// the table.
		core.newPrize = name;
		Application.LoadLevelAdditiveAsync("prize_list");
	}

	/// <summary>
	/// Saves the game and the remaining effect times before replacing the scene, since the table
	/// scene is left and Awake restores those times on return.
	/// </summary>
	void GotCollection(string name) {
		core.newCollection = name;
		saveGame("gotCollection");

		saveEffectStates();
		core.replaceScene("collection", Const.LEVEL_NAMES[sceneId], "" + sceneId);
	}

	/// <summary>
	/// Stores seconds left, never negative. Example: doubleEffect 40 at MyFixedTime 30 leaves 10.
	/// Awake reads these values back on the next table visit.
	/// </summary>
	void saveEffectStates() {
		core.remainDoubleEffect = Mathf.Max(0, doubleEffect - MyFixedTime);
		core.remainTapEffect = Mathf.Max(0, maxTapEffect - MyFixedTime);
		core.remainWallEffect = wallController.getRemainTime();
	}


	/// <summary>
	/// Plays through this object's AudioSource as a one-shot, so overlapping sounds do not cut each
	/// other off. The object must have an AudioSource.
	/// </summary>
	void playAudioClip(AudioClip clip) {
		AudioSource audio = GetComponent<AudioSource>();
		
		audio.PlayOneShot(clip);
	}

	/// <summary>
	/// Scratch tally reused by checkCounter: slot 0 for prizes, slot 1 for collections, and box
	/// slots given by each box's scene value. Box scene values must lie in 0..7.
	/// </summary>
	int[] counterTmp = new int[8];

	/// <summary>
	/// Called after every fall. Each counter slot whose on-board tally is below
	/// Const.COUNTER_NUMBERS[i] ticks up in the profile. When it reaches core.getCounterMax(i),
	/// that slot's spawn fires and the counter resets to 0. Slots with enough of their kind on the
	/// board do not advance.
	/// </summary>
	void checkCounter() {
		for (int i = 0; i < counterTmp.Length; i++) {
			counterTmp[i] = 0;
		}
		foreach (GameObject obj in sprites) {
			MySprite ms = obj.GetComponent<MySprite>();
			if (ms.SpriteData.isType(Config.SpriteType.PRIZE)) {
				counterTmp[0]++;
			} else if (ms.SpriteData.isType(Config.SpriteType.COLLECTION)) {
				counterTmp[1]++;
			} else if (ms.SpriteData.isType(Config.SpriteType.BOX)) {
				counterTmp[ms.SpriteData.scene]++;
			}
		}

		for (int i = 0; i < 8; i++) {
			if (counterTmp[i] < Const.COUNTER_NUMBERS[i]) {
				core.Profile.counters[i]++;
				if (core.Profile.counters[i] >= core.getCounterMax(i)) {
					// counter matched!
					processCounter(i);
					core.Profile.counters[i] = 0;
				}
			}
		}
	}

	/// <summary>
	/// Picks a random collection item of the profile's current scene that the profile does not own
	/// yet. Returns null once all of them are owned.
	/// </summary>
	Config.SpriteData randomCollection() {
		List<Config.SpriteData> cols = core.Config.getSpritesByType(Config.SpriteType.COLLECTION);
		List<Config.SpriteData> newCols = new List<Config.SpriteData>();
		int scene = core.Profile.scene;
		foreach (Config.SpriteData sd in cols) {
            if (sd.scene == scene && core.Profile.getItemCount(sd.name) == 0) {
				newCols.Add(sd);
			}
		}

		if (newCols.Count > 0) {
			int r = Random.Range(0, newCols.Count);
			return newCols[r];
		}

		return null;
	}

	/// <summary>
	/// Slot 0 drops a random prize, and slot 1 drops an unowned collection near the centre if one
	/// remains. Any other slot looks up the box whose scene equals the slot: keys drop at a random
	/// spot, boxes near the centre, and the spawn is logged.
	/// </summary>
	void processCounter(int index) {
		if (index == 0) { // prize
			spawnRandomPrize();
		} else if (index == 1) { // collection
			Config.SpriteData data = randomCollection();
			if (data != null) {
				spawnNearCenter(data.name, Quaternion.identity);
			}
		} else { // tbox
			Config.SpriteData data = getBoxById(index);
            if (data.name.EndsWith("_key")) {
                spawnSprite(data.name);
            }else {
                spawnNearCenter(data.name, Quaternion.identity);
            }
			logTBox(data.name, "spawn");
		}
	}

	/// <summary>
	/// Drops from height 1.2 at z -0.6 with x in ±0.6, a narrower area than the general random
	/// spawn.
	/// </summary>
	GameObject spawnNearCenter(string name, Quaternion rotation) {

		float x = Random.Range(-0.6f, 0.6f);
		float z = -(0.6f);
		return spawnSprite(name, new Vector3(x, 1.2f, z), rotation);
	}

	/// <summary>
	/// Android-only analytics event for treasure-box steps ("spawn", "bingo", "open", "success"),
	/// tagged with user id and level. Exceptions are caught and logged.
	/// </summary>
	void logTBox(string name, string state) {
		if(Core.isAndroid()) {
			try {
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters["name"] = name;
				parameters["state"] = state;
				parameters["uid"] = core.Profile.UserId + "";
				parameters["level"] = core.Profile.Level + "";
                core.flurryLogEvent("tbox", parameters, false);
			}catch(System.Exception e) {
				Core.logError(e.ToString());
			}
		}
    }

	/// <summary>
	/// Returns the first box whose scene equals index, or null if none matches.
	/// </summary>
	Config.SpriteData getBoxById(int index) {
		List<Config.SpriteData> boxes = core.Config.getSpritesByType(Config.SpriteType.BOX);
		foreach (Config.SpriteData box in boxes) {
			if (box.scene == index) {
				return box;
			}
		}
		return null;
	}

	public Config.SpriteData randomPrize() {
		List<Config.SpriteData> sds = core.Config.getSpritesByType(Config.SpriteType.PRIZE);
		int index = Random.Range(0, sds.Count);
		return sds[index];
	}

	public GameObject spawnRandomPrize() {
		return spawnSprite(randomPrize().name);
	}

	/// <summary>
	/// Shower drop pattern: two rows of four, scaled by 4 in shower. That gives x -0.6, -0.2, 0.2,
	/// 0.6 at z -0.48 for the first row and z -1.08 for the second.
	/// </summary>
	float [] showerZ = {
	-0.12f, -0.12f, -0.12f, -0.12f,
	-0.12f - 0.15f,
	-0.12f - 0.15f,
	-0.12f - 0.15f,
	-0.12f - 0.15f
};

	float[] showerX = {
	-0.15f, -0.05f, +0.05f, +0.15f,
	-0.15f, -0.05f, +0.05f, +0.15f
};
	/// <summary>
	/// Drops n coins from height 1.2. The index wraps every 8, so with n = 10 the ninth and tenth
	/// coins reuse the first two spots.
	/// </summary>
	void shower(int n) {
		for (int i = 0; i < n; i++) {
			Vector3 position = new Vector3();
			position.x = showerX[(i % 8)] * 4f;
			position.y = 1.2f;
			position.z = showerZ[(i % 8)] * 4f;
			spawnSprite("coin1", position, Quaternion.identity, -1);
		}
	}

    /// <summary>
    /// Runs the effect tied to a sprite name; names not listed do nothing. Called for every bingo
    /// and for level-up coin bonuses.
    /// </summary>
    private void processSCSkill(string name) {
        switch (name) {
            case "coin3": // double coin
                // Double coins lasts 16 seconds plus 2 per level of buff 4 (level 3 gives 22).
                // Timing starts fresh from now rather than adding to any time left.
                doubleEffect = MyFixedTime + 16f + core.getBuffLevel(4) * 2f;
                redLight.SetActive(true);
                break;
            case "coin4": // shower
			// The shower drops 8 coins plus one per level of buff 5.
			int n = 8 + core.getBuffLevel(5);
                shower(n);
                break;
            case "coin5": // unbreakable wall
				showWalls();
                break;
            case "coin6": // pilot the tapping
				// The tap effect lasts 24 seconds plus 4 per level of buff 8. It moves the pusher
				// to MAX_TAP_ACTIVE_Z and raises the tap limit to 6, so the stars are redrawn.
				maxTapEffect = MyFixedTime + 24f + core.getBuffLevel(8) * 4;

				table.transform.FindChild("pushplate").GetComponent<Pusher>().setPusherZ1(MAX_TAP_ACTIVE_Z);

				updateStars();
                break;
            case "coin7": // spawn gift
			// Drops four special coins, each chosen by randomGiftSC.
			for(int sctimes = 4, j = 0; j < sctimes; j++) {
					Config.SpriteData gift = randomGiftSC();
				spawnSprite(gift.name);
			}
                break;
            case "combo1":
                
                break;
        }
    }

    /// <summary>
    /// Applies a won sprite's name skill, then its type rules. Combo sprites may drop a prize.
    /// Prizes go to inventory, and the prize list opens when that raised the buff level of the
    /// prize's scene. Collections go to inventory and switch to the collection scene. Keys go to
    /// inventory, and boxes open the box dialog.
    /// </summary>
    private void processSpriteSkill(MySprite spr) {
        Config.SpriteData sd = spr.SpriteData;
        processSCSkill(sd.name);
        if (sd.isType(Config.SpriteType.COMBO)) {
			// Chance is 0.1 per level of buff 12, so level 3 gives a 30% prize drop.
			double comboLuck = core.getBuffLevel(12) * 0.1;
            if(UnityEngine.Random.value < comboLuck) {
                spawnRandomPrize();
            }
        } else if (sd.isType(Config.SpriteType.PRIZE)) {
			int maxPrize = core.getBuffLevel(sd.scene);
			addItem(sd, spr.ColorIndex);
			int newMaxPrize = core.getBuffLevel(sd.scene);
			if (maxPrize < newMaxPrize) {
				GotPrize(sd.name);
			}
        } else if (sd.isType(Config.SpriteType.COLLECTION)) {
            addItem(sd);
            GotCollection(sd.name);
        } else if (sd.isType(Config.SpriteType.BOX)) {
            if (sd.name.EndsWith("_key")) {
                addItem(sd);
            }else {			
                showBox(sd);
            }
        }
    }
        // box & key

    public GameObject treasureBoxPrefab;

    /// <summary>
    /// Opens the box dialog for one box and pauses. If an "OpenTBox" dialog is already up, the box
    /// is queued in nextBoxes instead, and showMoreBoxes opens it after the current dialog closes.
    /// </summary>
    private void showBox(Config.SpriteData box) {
        logTBox(box.name, "bingo");

        GameObject parUI = GameObject.Find("MainSceneUIParent");
		if(parUI.transform.FindChild("OpenTBox") != null) {
			nextBoxes.Add(box);
			return;
		}

        currentBox = box;


        GameObject ui = NGUITools.AddChild(parUI, treasureBoxPrefab.gameObject);
        ui.name = "OpenTBox";

        // The matching key name swaps "_tb" for "_key", so "golden_tb" needs a "golden_key".
        string keyName = box.name.Replace("_tb", "_key");
        GameObject.Find("tbox_btn_open").transform.FindChild("key_icon").GetComponent<UISprite>().spriteName = "icon_" + keyName;

        UIEventListener.Get(GameObject.Find("tbox_btn_open")).onClick = onTboxOpenClicked;
        UIEventListener.Get(GameObject.Find("tbox_btn_sell")).onClick = onTboxSellClicked;

		GameObject panel = GameObject.Find("tbox_panel");

		// The box shown in the dialog is a display copy made with createSprite, not spawnSprite.
		// It is therefore not in sprites, not saved, and not counted. It is kinematic so physics
		// does not move it, and is scaled to 0.25 inside tbox_panel.
		GameObject obj = createSprite(box.name, -1, true);
		obj.GetComponent<Rigidbody>().isKinematic = true;
		obj.transform.parent = panel.transform;
        float scale = 0.25f;
        obj.transform.localScale = new Vector3(scale, scale, scale);
        obj.transform.localPosition = new Vector3(0, 0, 0);
        obj.transform.Rotate(Vector3.left, 15);

		// The display copy and its children are moved to the TBOX layer.
		setLayerRecursively(obj.transform, LayerMask.NameToLayer("TBOX"));

        currentBoxObject = obj;
        initKeyPlate();
		Paused = true;
	}

	void setLayerRecursively(Transform t, int layer) {
		t.gameObject.layer = layer;
		for(int i = 0; i < t.childCount; i++) {
			setLayerRecursively(t.GetChild(i), layer);
        }
	}

	/// <summary>
	/// Closes the box dialog and clears the display objects without opening the box, then unpauses.
	/// After 0.1 seconds the next queued box, if any, is shown.
	/// </summary>
	void onTboxSellClicked(GameObject obj) {
		Destroy(GameObject.Find("OpenTBox"));
		GameObject panel = GameObject.Find("tbox_panel");
		for(int i = 0; i < panel.transform.childCount; i++) {
			Destroy(panel.transform.GetChild(i).gameObject);
		}
		Paused = false;

		Invoke("showMoreBoxes", 0.1f);
	}

    /// <summary>
    /// Fills the bronze, silver and golden key counts on the key plate. Does nothing when no key
    /// plate is present, since this is called both from the box dialog and from the main menu.
    /// </summary>
    private void initKeyPlate() {
        GameObject keyPlate = GameObject.Find("key_plate");
        if (keyPlate == null) {
            return;
        }
        Profile profile = core.Profile;
        keyPlate.transform.FindChild("bronze_label").GetComponent<UILabel>().text = "X " + profile.getItemCount("bronze_key");
        keyPlate.transform.FindChild("silver_label").GetComponent<UILabel>().text = "X " + profile.getItemCount("silver_key");
        keyPlate.transform.FindChild("golden_label").GetComponent<UILabel>().text = "X " + profile.getItemCount("golden_key");
    }

	/// <summary>
	/// Cash price of a missing key: golden 6, silver 2, any other 1.
	/// </summary>
	int getKeyPrice(string name) {
		if (name == "golden_key") {
			return 6;
		}
		if (name == "silver_key") {
			return 2;
		}
		return 1;
	}

    /// <summary>
    /// With a key in the inventory, one is removed and the box opens. Without one, the player is
    /// offered a purchase for cash. If cash is short, they are offered the charge scene, and the
    /// box opens on return only when cash then covers the price.
    /// </summary>
    void onTboxOpenClicked(GameObject obj) {
        logTBox(currentBox.name, "open");
        string keyName = currentBox.name.Replace("_tb", "_key");
        Profile profile = core.Profile;
        int n = profile.getItemCount(keyName);
		if (n <= 0) {
			int price = getKeyPrice(keyName);
			if(core.Profile.Cash >= price) {
				string title = "You don't have a key, use " + price + " Cash to buy one and open the Treasure Box now?";
				// The 3D box is hidden while the confirm dialog is up and shown again when the
				// player answers.
				currentBoxObject.SetActive(false);
				UITool.showConfirm(title, delegate(bool result) {
					currentBoxObject.SetActive(true);
					if(result) {
						addCash(-price);
						openBox();
						logBoxToServer(true, price);
					}else {
						logBoxToServer(false, 0);
					}
				});
			}else {
				string title = "You don't have a key and have not enough Cash to buy one. would you like to purchase some Cash?";
				currentBoxObject.SetActive(false);
				UITool.showConfirm(title, delegate(bool result) {
					currentBoxObject.SetActive(true);
					if(result) {
						hideUI();
						core.chargeEntery = "openBox";
						// Runs when the charge scene returns. Cash is re-checked because the
						// player may have left without buying.
						core.pushScene("charge", delegate() {
							restoreUI();
							if(core.Profile.Cash >= price) {
								addCash(-price);
								core.logCashToServer("tbox-"+currentBox.name, price);
								openBox();
								logBoxToServer(true, price);
							}
						});
					}else {
						logBoxToServer(false, 0);
					}
				});
			}
			return;
		}

		// log to server
		logBoxToServer(true , 0);
        profile.removeItem(keyName, -1, 1);
        openBox();

    }

	/// <summary>
	/// Sends a "tbox" event to the server with whether the box was opened and how much cash was
	/// spent.
	/// </summary>
	void logBoxToServer(bool open, int cash) {
		Dictionary<string, string> prices = core.createParameters();
		prices["open"] = "" + open;
		prices["use_cash"] = "" + cash;
		core.logToServer("tbox", prices);
	}

    /// <summary>
    /// Hides the open and sell buttons, plays the box animation from its "closed" state with sound
    /// and particles, then reveals the rewards in openBox2 after 1.2 seconds.
    /// </summary>
    void openBox() {
        GameObject.Find("tbox_btn_open").SetActive(false);
        GameObject.Find("tbox_btn_sell").SetActive(false);

		Animator ca = currentBoxObject.GetComponent<Animator>();
		if(ca == null) {
			ca = currentBoxObject.AddComponent<Animator>();
		}
		ca.runtimeAnimatorController = boxAniController;
		ca.Play("closed");

        playAudioClip(openBoxAudio);

		GameObject panel = GameObject.Find("tbox_panel");
		panel.transform.parent.transform.FindChild("tbox_particle").gameObject.SetActive(true);

		Invoke("openBox2", 1.2f);
	}
	public RuntimeAnimatorController boxAniController;
	Config.SpriteData currentBox;
	GameObject currentBoxObject;
	public AudioClip openBoxAudio;
	public Transform tboxFlyPrefab;
	/// <summary>
	/// Rewards granted in openBox2 and held for the okay click in openBox3. Exp is applied only
	/// then; coins are added right away and held here only for the "+n" label.
	/// </summary>
	int tbox_add_exp;
	int tbox_add_coins;
	

	/// <summary>
	/// Rolls the box's rewards by the box name's prefix, adds prizes and coins to the profile, and
	/// lays out display copies that fly up from the box. openBox3 then shows the okay button 1.2
	/// seconds later.
	/// </summary>
	void openBox2() {
		Config.SpriteData sd = currentBox;

		GameObject panel = GameObject.Find("tbox_panel");
		
		List<Transform> addedTransform = new List<Transform>();

		int collections = 0;
		int prizes = 0;
		int coinMin, coinMax;
		int coinAdd;
		int expMin, expMax;

		// Golden: 2 prizes, 60–100 exp, 30–50 coins. Silver: 1 prize, 30–50 exp, 15–25 coins. Any
		// other box: a 30% chance of 1 prize, 15–25 exp, 8–12 coins.
		if (sd.name.StartsWith("golden")) {
			prizes = 2;
			expMin = 60;
			expMax = 100;
			coinMin = 30;
			coinMax = 50;
		} else if (sd.name.StartsWith("silver")) {
			prizes = 1;
			expMin = 30;
			expMax = 50;
			coinMin = 15;
			coinMax = 25;
		} else {
			if (Random.value <= 0.3f) {
				prizes = 1;
			}
			expMin = 15;
			expMax = 25;
			coinMin = 8;
			coinMax = 12;
		}

		string log = string.Empty;

		collections = 0;
		for (int i = 0; i < collections; i++) {
			Config.SpriteData dcol = randomCollection();
			if (dcol != null) {
				addItem(dcol);
				log += dcol.name + ", ";
			}
		}

		// Each prize is added to inventory at once. Its display copy is created outside loading
		// and is kinematic so it stays where the fly animation puts it.
		for (int i = 0; i < prizes; i++) {
			Config.SpriteData c = randomPrize();
			GameObject cObj = createSprite(c.name);
			MySprite ms = cObj.GetComponent<MySprite>();
			
			addItem(ms.SpriteData, ms.ColorIndex);
			log += c.name + ", ";
			
			
			cObj.GetComponent<Rigidbody>().isKinematic = true;
			addedTransform.Add(cObj.transform);
		}

		// create and add coins
		coinAdd = UnityEngine.Random.Range(coinMin, coinMax + 1);
		addCoin(coinAdd);
        log += coinAdd + " coins, ";

		if(coinAdd > 0) {
			GameObject coinObj = createSprite("coin1", -1);
			coinObj.GetComponent<Rigidbody>().isKinematic = true;
            coinObj.transform.Rotate(Vector3.left, 90);
            coinObj.transform.Rotate(Vector3.up, 180);
			addedTransform.Add(coinObj.transform);
		}
		
		// Exp is only stored here; it is added in openBox3 after the game unpauses, so a resulting
		// level-up dialog is not stacked under the box dialog.
		int exp = UnityEngine.Random.Range(expMin, expMax + 1);
		tbox_add_exp = exp;
		tbox_add_coins = coinAdd;
        log += coinAdd + " exp ";
        // A "coin13" prefab is shown as the exp icon whenever exp is above 0.
        if (exp > 0) { // this is the star coin
			Transform t = core.getPrefabByName("coin13");

			Transform obj = (Transform)Transform.Instantiate(t);

			obj.GetComponent<Rigidbody>().isKinematic = true;
            obj.transform.Rotate(Vector3.left, 90);
            obj.transform.Rotate(Vector3.up, 180);
			addedTransform.Add(obj);
        }

		// rotate and play open ani
		float x1 = Core.chooseByScreenRation(-0.25f, -0.19f, -0.15f);
		float x2 = -x1;
		float coinSize = Core.chooseByScreenRation(0.65f, 0.6f, 0.55f);
		float xGap = (x2 - x1) / addedTransform.Count;
		float startX = x1 + xGap / 2;

		for(int i = 0; i < addedTransform.Count; i++) {
			Transform objT = addedTransform[i];

			Transform ctPartent = (Transform)Transform.Instantiate(tboxFlyPrefab);

			ctPartent.parent = panel.transform;
			ctPartent.localPosition = Vector3.zero;
			objT.parent = ctPartent;
			objT.gameObject.layer = LayerMask.NameToLayer("TBOX");
			objT.transform.localScale = Vector3.one * coinSize;
			objT.transform.localPosition = Vector3.zero;
			float scale = 0.125f;
			objT.transform.localScale = new Vector3(scale, scale, scale);

			// Each item flies over 1 second from just below the panel centre to its slot at height
			// 0.11 - 0.3·|x|, forming an arc: 0.091 at x ±0.0625 and 0.054 at x ±0.1875.
			ctPartent.gameObject.AddComponent<TBoxFly>().MoveTo(new Vector3(0, -0.018f, 0), new Vector3(startX, 0.085f + (0.025f - 3 * Mathf.Abs(startX * 0.1f)), 0), 1f);
			startX += xGap;
		}

		Invoke("openBox3", 1.2f);
	}

	/// <summary>
	/// Reveals the okay button. Its click closes the dialog, clears display objects and particles,
	/// unpauses, applies the stored exp (which may trigger a level-up), shows the gains, logs
	/// success and moves on to the next queued box.
	/// </summary>
	void openBox3() {
		GameObject ui = GameObject.Find("OpenTBox");
		Transform okay = ui.transform.FindChild("tbox_btn_okay");
		okay.gameObject.SetActive(true);
		UIEventListener.Get(okay.gameObject).onClick = delegate(GameObject o) {
			Destroy(ui);
			GameObject panel = GameObject.Find("tbox_panel");
			for(int i = 0; i < panel.transform.childCount; i++) {
				Destroy(panel.transform.GetChild(i).gameObject);
			}
			
			GameObject.Find("tbox_particle").SetActive(false);
			Paused = false;
			
			addExp(tbox_add_exp);
			showNewExp(tbox_add_exp);
			showNewCoins(tbox_add_coins);

			tbox_add_exp = 0;
			tbox_add_coins = 0;
			
			logTBox(currentBox.name, "success");
			Invoke("showMoreBoxes", 0.1f);
		};
	}

	/// <summary>
	/// Boxes won while a box dialog was open, opened first-in first-out by showMoreBoxes.
	/// </summary>
	List<Config.SpriteData> nextBoxes = new List<Config.SpriteData>();

	void showMoreBoxes() {
		if(nextBoxes.Count > 0) {
			Config.SpriteData nextBox = nextBoxes[0];
			nextBoxes.RemoveAt(0);
			showBox(nextBox);
		}
	}
	#region wall

	/// <summary>
	/// Walls last 20 seconds plus 2 per level of buff 3. The sound plays only when the walls are
	/// not already up, and the controller is given the new duration either way.
	/// </summary>
	void showWalls() {
		float wallTime = 20 + core.getBuffLevel(3) * 2;
		if(!wallController.isShown) {
			playAudioClip(wall_audio);
		}
		wallController.show(wallTime);
	}
	#endregion

    /// <summary>
    /// Four taps per 4-second window normally, six while the tap effect runs.
    /// </summary>
    public int getMaxTaps() {
		int maxTaps = 4;
        if (MyFixedTime < maxTapEffect) { 
            maxTaps += 2;
        }
        return maxTaps;
    }

	/// <summary>
	/// Ignores the tap when the window is full: with 4 taps in the last 4 seconds, a fifth is
	/// dropped until the oldest expires. Otherwise it records the tap, redraws the stars, drops a
	/// coin from height 1.2 and charges one coin.
	/// </summary>
	public void tapNewCoin(Vector3 pos) {
        if (taps.Count >= getMaxTaps()) {
			return;
		}
		taps.Add(Time.time);
		updateStars();

        pos.y = 1.2f;
        // Half of the dropped coins fall flat with no rotation. The other half are flipped 180°
        // about z with a random yaw.
        GameObject newCoin = spawnSprite("coin1", pos, (Random.Range(0, 100) % 2) == 0 ? Quaternion.identity : Quaternion.Euler(new Vector3(0, Random.Range(0, 360), 180)));

        consumeCoin(1);
    }

	int playingShake = 0;

    /// <summary>
    /// Pushes every board sprite by a velocity based on its position, scaled by
    /// Const.SHAKE_STRNGTH[level - 1], so level starts at 1. Level 3 and above also vibrates when
    /// vibration is enabled.
    /// </summary>
    public void shake(int level, float ypower = 0) {
		if(level >= 3 && core.Profile.enableVibration) {
			Handheld.Vibrate();
		}
		playAudioClip(shake_audio);
        shakeCamera(level);
        foreach (GameObject obj in sprites) {
            Vector3 velocity = obj.rigidbody.velocity;
            float strngth = Const.SHAKE_STRNGTH[level - 1];
            Vector3 r = obj.transform.position;
            r.x *= 0.4f;
            r.x += Random.Range(-0.4f, 0.4f);
			// For each sprite, the push vector is built from its position. x becomes 0.4·x ± 0.4
			// random, z becomes -0.6 + 0.1·z, and y gains -0.2 times that new z plus 0.8·ypower.
			// Example: a sprite at (1, 0.05, -2) gives z -0.8 and y 0.21 before ypower.
			r.z = -0.6f + r.z * 0.1f;
			r.y += -r.z * 0.2f + ypower * 0.8f;
            velocity += r * strngth;
            obj.rigidbody.velocity = velocity;
        }
    }

	/// <summary>
	/// Starts a 0.25-second camera shake whose tilt grows with level: 0.8° at level 1 and 1.4° at
	/// level 3.
	/// </summary>
	public void shakeCamera(int level) {
        cameraShakeTime = 0.25f;
        cameraShakeDegree = level * 0.3f + 0.5f;
    }

	/// <summary>
	/// Lays out one star per available tap, using at most as many stars as star_bg has children.
	/// Remaining taps show "game_star1" and used taps "game_star2". The row is centred, and unused
	/// children are hidden.
	/// </summary>
	void updateStars() {
		GameObject starBg = GameObject.Find("star_bg");
		int starCount = starBg.transform.childCount;

		int maxTaps = Mathf.Min(starCount, getMaxTaps());
		int leftTaps = maxTaps - taps.Count;
		string textureName = string.Empty;

		UIWidget widget = starBg.transform.GetChild(0).gameObject.GetComponent<UIWidget>();
		Vector2 starSize = widget.localSize;
		float starGap = 10f;
		// Width is stars plus 10-unit gaps. Example: 6 stars of width 40 need 290. Above 500, the
		// gaps shrink to fit 500; if even zero gaps overflow, the gaps are 0 and the row stays
		// wider than 500.
		float totalWidth = maxTaps * starSize.x + starGap * (maxTaps - 1);
		if (totalWidth > 500f) {
			totalWidth = 500f;
			starGap = (totalWidth - maxTaps * starSize.x) / (maxTaps - 1);
			if (starGap < 0) { // too many stars, the design is bad. make it work anyhow
				starGap = 0;
				totalWidth = maxTaps * starSize.x;
			}
		}

		// Starting at -width/2 plus half a star centres the row on 0.
		float x = -totalWidth / 2 + starSize.x / 2;

		for (int i = 0; i < maxTaps; i++) {
			if (i < leftTaps) {
				textureName = "game_star1";
			} else {
				textureName = "game_star2";
			}

			Transform star = starBg.transform.GetChild(i);
			UISprite sprite = star.gameObject.GetComponent<UISprite>();
			star.gameObject.SetActive(true);
			sprite.spriteName = textureName;
			
			Vector3 position = star.localPosition;
			position.x = x;
			star.localPosition = position;

			x += starGap + starSize.x;
		}

		for(int i = maxTaps; i < starCount; i++) {
			starBg.transform.GetChild(i).gameObject.SetActive(false);
		}
		
	}

	void OnGUI() {
		// Draws an immediate-mode overlay only while core.xxxEnabled is set. It shows the
		// regeneration limit, the counters (each marked "!" when at its maximum), exp and combo
		// values, and buttons that change exp, counters, coins, cash, shake and combo points, or
		// spawn items, shake, raise walls, save, reset or quit.
		if(!core.xxxEnabled) {
			return;
		}
		Profile p = core.Profile;

		GUI.Label(new Rect (100, 0, 100, 20), "MAX: " + core.getCoinRegerationLimit());

		string cs = string.Empty;
		for (int i = 0; i < 8; i++) {
			cs += p.counters[i] + "";
			if (p.counters[i] >= core.getCounterMax(i)) {
				cs += "!";
			}
			cs += ", ";
		}
		GUI.skin.label.fontSize = 18;
		GUI.Label(new Rect(200, 0, 600, 30), cs);
		
		if(GUI.Button(new Rect(200, 30, 200, 30), "COUNTER +100")) {
			for (int i = 0; i < 8; i++) {
				p.counters[i] += 100;
			}
		}

		GUI.Label(new Rect (100, 30, 100, 20), "Exp: " + p.Exp);
		GUI.Label(new Rect (0, 60, 200, 20), "ComboPoint: " + p.comboPoint);

		GUI.Label(new Rect (0, 80, 200, 20), "Combo: " + combo);
		if (GUI.Button(new Rect(0, 100, 200, 20), "Combo")) {
			fireCombo();
		}
		
		int btop = Screen.height - 120;
		if (GUI.Button(new Rect(0, btop, 80, 40), "XP +50")) {
			addExp(50);
		}

		int bleft = 0;
		int bheight = 40;
		if (GUI.Button(new Rect(bleft, btop + 40, 80, bheight), "XP -50")) {
			addExp(-50);
			// addExp never lowers the level, so after removing exp the level is recalculated from
			// the exp total.
			core.Profile.Level = core.Config.calcLevel(core.Profile.Exp);
		}

		bleft = 120;
		if (GUI.Button(new Rect(bleft, btop + 40, 120, bheight), "BOX")) {
			spawnSprite("golden_tb");
		}

		btop = Screen.height - 120;
		bleft = 80;
		if (GUI.Button(new Rect(bleft, btop, 80, 40), "XP +500")) {
			addExp(500);
		}
		
		if (GUI.Button(new Rect(bleft, btop + 40, 80, bheight), "XP -500")) {
			addExp(-500);
			core.Profile.Level = core.Config.calcLevel(core.Profile.Exp);
		}
		
		bleft = 120;
		if (GUI.Button(new Rect(bleft, btop, 80, 40), "KEY")) {
			spawnSprite("golden_key");
		}

		if(GUI.Button(new Rect(0, btop - 80, 80, bheight), "Remove Add")) {
			hideAd();
		}
		
		if (GUI.Button(new Rect(0, btop - 40, 80, bheight), "Prize")) {
			spawnRandomPrize();
		}

		if (GUI.Button(new Rect(80, btop - 40, 80, bheight), "Collection")) {
			spawnSprite(randomCollection().name);
		}
		btop = Screen.height - 40;
		bheight = 40;
		if (GUI.Button(new Rect(0, btop, 100, bheight), "TEST")) {
			Config.SpriteData gift = randomWaveSC(4);
			spawnSprite(gift.name);

			string sku = "com.bratator.coinrush.coin50";
			core.purchase(sku, "test");

			string msg = "{\"message\":\"Error refreshing inventory (querying prices of items). (response: 6:Error)\",\"response\":6,\"__class__\":\"IabResult\"}";
			JSONClass ticket = JSON.Parse(msg).AsObject;
			if (core.isJsonType(ticket, "IabResult")) {
				Core.logDebug("OKKKKKKKKKKKKKK");
			}

		}
		if (GUI.Button(new Rect(100, btop, 100, bheight), "Save")) {
			saveGame("manual");
		}
		if (GUI.Button(new Rect(200, btop, 100, bheight), "Reset Game")) {
			core.resetGame();
		}

		btop = Screen.height - 160;
		bleft = Screen.width - 100;
		if (GUI.Button(new Rect(bleft, btop, 100, bheight), "Shake +10(" + p.shakePoint + ")")) {
			updateShakePoint(core.Profile.shakePoint + 10f);
			updateComboPoint(core.Profile.comboPoint + 100);
		}
		btop = Screen.height - 120;
		bheight = 40;
		bleft = Screen.width - 150;
		int bAdd = 50;
		if (GUI.Button(new Rect(bleft, btop, bAdd, bheight), "Shake 1")) {
			shake(1);
		}
		bleft = Screen.width - 100;
		if (GUI.Button(new Rect(bleft, btop, bAdd, bheight), "Shake 2")) {
			shake(2);
		}
		bleft = Screen.width - 50;
		if (GUI.Button(new Rect(bleft, btop, bAdd, bheight), "Shake 3")) {
			shake(3);
		}

		bleft = Screen.width - 200;
		if (GUI.Button(new Rect(bleft, btop + 40, 100, bheight), "WALL")) {
			showWalls();
		}

		bleft = Screen.width - 100;
		if (GUI.Button(new Rect(bleft, btop + 40, bAdd, bheight), "+50")) {
			addCoin(50);
			addCash(50);
		}
		bleft = Screen.width - 50;
		if (GUI.Button(new Rect(bleft, btop + 40, bAdd, bheight), "-50")) {
			addCoin(-50);
			addCash(-50);
		}

		bleft = Screen.width - 100;
		if (GUI.Button(new Rect(bleft, btop + 80, 100, bheight), "Exit")) {
			Application.Quit();
		}
	}

	public Transform fallAniPrefab;
	/// <summary>
	/// Adds the fall animation under MainUI and names it "FallAni"; hideUI finds leftover
	/// animations by that name and removes them. The sprite is sized pixel-perfect before the
	/// animation plays.
	/// </summary>
	GameObject playFallAni(string spriteName) {
		GameObject parObject = GameObject.Find("MainUI");

		GameObject obj =
			NGUITools.AddChild(parObject, fallAniPrefab.gameObject) as GameObject;
		obj.name = "FallAni";
		UISprite uis = obj.GetComponent<UISprite>();
		uis.spriteName = spriteName;
		uis.MakePixelPerfect();
		uis.Update();

		obj.GetComponent<Animation>().Play();
		return obj;
	}

	void saveGame(string from) {
		core.saveGame (from);
	}

	GameObject shake_effect;

	#region shake

    GameObject shake_panel;

	/// <summary>
	/// Shake points are scaled by 1 + 0.05 per level of buff 6: 2 points at level 4 add 2.4.
	/// </summary>
	void addShake(int n) {
		float bonus = 1f + core.getBuffLevel(6) * 0.05f;
		updateShakePoint(core.Profile.shakePoint + n * bonus);
	}

	/// <summary>
	/// Caps shake points at the last Const.SHAKE_LEVELS entry and draws the bar as a fraction of
	/// that cap. The button effect changes only when core's shake level differs from the one
	/// playing.
	/// </summary>
	void updateShakePoint(float n) {
        int maxShake = Const.SHAKE_LEVELS[Const.SHAKE_LEVELS.Length - 1];
		n = Mathf.Min (n, maxShake);

        core.Profile.shakePoint = n;
        updateProgressBar(shake_panel, n / Const.SHAKE_LEVELS[Const.SHAKE_LEVELS.Length - 1]);

		int lvl = core.getShakeLevel ();
		if (lvl != playingShake) {
			// change to new effect
			playShakeEffect(lvl);
		}
	}

	/// <summary>
	/// A level above 0 plays the animation "shake&lt;lvl&gt;_anniu_texiao"; level 0 stops and hides
	/// the effect. Tracks the level in playingShake.
	/// </summary>
	void playShakeEffect(int lvl) {
		if (lvl > 0) {
			shake_effect.SetActive (true);
			shake_effect.GetComponent<Animation> ().Play("shake" + lvl + "_anniu_texiao");
		} else {
			shake_effect.GetComponent<Animation> ().Stop ();
			shake_effect.SetActive (false);
		}
		playingShake = lvl;
	}

    /// <summary>
    /// Shows a bar as a fraction of the panel's size by resizing its clip range, with fractions
    /// above 1 capped. Vertical bars grow from the bottom and horizontal bars from the left. The
    /// size never drops below 0.1.
    /// </summary>
    void updateProgressBar(GameObject clipPanel, float percent, bool vertical = true) {
        if (percent > 1f) {
            percent = 1f;
        }
        UIPanel pan = clipPanel.GetComponent<UIPanel>();
        UIWidget widget = clipPanel.GetComponent<UIWidget>();
        
        Vector4 clipRange = pan.clipRange;
        if (vertical) {
            float totalWidth = widget.localSize.y;
            float w = totalWidth * percent;
            w = Mathf.Max (0.1f, w);
            clipRange.w = w;
            // Example: height 200 at 25% gives w 50 and centre -75, so the clip covers -100..-50,
            // the bottom quarter.
            clipRange.y = w / 2 - totalWidth / 2;
        }else {
            float totalWidth = widget.localSize.x;
            float w = totalWidth * percent;
            w = Mathf.Max (0.1f, w);
            clipRange.z = w;
            clipRange.x = w / 2 - totalWidth / 2;
        }
        pan.clipRange = clipRange;
    }
    #endregion

	/// <summary>
	/// Shows progress within the current level, using the previous level's exp threshold as the
	/// start (0 at level 1). Example: thresholds of 300 for level 2 and 600 for level 3, with 450
	/// exp at level 3, give (450-300)/300 = 0.5.
	/// </summary>
	void OnExpChanged() {
        Profile profile = core.Profile;
        int e = 0; // exp of last level
        if(profile.Level > 1) {
			e = core.Config.getLevel(profile.Level - 1).exp;
        }
		int r = core.Config.getLevel(profile.Level).exp - e;
		float v = (profile.Exp - e) * 1.0f / r;
		if(v > 1f) v = 1f;
        updateProgressBar(GameObject.Find("exp_panel"), v, false);
	}

	void OnLevelChanged() {
        GameObject lvlUI = GameObject.Find("level_label");
        lvlUI.GetComponent<UILabel>().text = "" + core.Profile.Level;
        OnExpChanged();
    }

	GameObject combo_effect;

    /// <summary>
    /// Every press is appended to the key history. When the shake level is above 0, a shake of that
    /// level runs and that level's cost, Const.SHAKE_LEVELS[lvl - 1], is subtracted from the
    /// points.
    /// </summary>
    public void OnShakeClicked(GameObject obj) {
		addXXX ('s');
		if (core.getShakeLevel() > 0) {
			shake (core.getShakeLevel());
			int lvl = core.getShakeLevel();
			float newShake = core.Profile.shakePoint - Const.SHAKE_LEVELS[lvl - 1];
			updateShakePoint(newShake);
		}
    }

	string xxxKey = string.Empty;
	/// <summary>
	/// Keeps the last 100 'c'/'s' button presses. Whenever the history ends with the fixed
	/// sequence, core.xxxEnabled flips, which switches the OnGUI overlay on or off.
	/// </summary>
	private void addXXX(char c) {
		xxxKey += c;
		if(xxxKey.Length > 100) {
			xxxKey = xxxKey.Substring(1);
		}
		if(xxxKey.EndsWith("csccssscccccsssssssscsscccssssscccccccsccccsssssssss")) {
			core.xxxEnabled = !core.xxxEnabled;
		}
	}

	public void OnComboClicked(GameObject obj) {
        addXXX('c');
        // The combo fires only when the bar is full at 1000 points.
        if (core.Profile.comboPoint >= 1000f) {
            fireCombo();
        }

    }

	/// <summary>
	/// Combo points are scaled by 1 + 0.02 per level of buff 7.
	/// </summary>
	void addComboPoint(float n) {
		float bonus = 1f + core.getBuffLevel(7) * 0.02f;
		n = core.Profile.comboPoint + n * bonus;
		updateComboPoint(n);
	}

	/// <summary>
	/// Caps the bar at 1000 and stores it in the profile. The full-bar effect is started or stopped
	/// only when its state changes, so the animation is not restarted on every gain.
	/// </summary>
	void updateComboPoint(float n) {
		n = Mathf.Min (1000f, n);
		core.Profile.comboPoint = n;
		updateProgressBar(GameObject.Find("combo_panel"), core.Profile.comboPoint / 1000f);

		if (core.Profile.comboPoint >= 1000f) {
			if(!combo_effect.activeSelf) {
				combo_effect.SetActive(true);
				combo_effect.GetComponent<Animation>().Play();
			}
		}else {
			if(combo_effect.activeSelf) {
				combo_effect.GetComponent<Animation>().Stop();
				combo_effect.SetActive(false);
			}
		}
	}

    /// <summary>
    /// Empties the bar at once and drops the combo sprite after 1 second.
    /// </summary>
    public void fireCombo() {
		playAudioClip(combo_in_audio);
        updateComboPoint(0f);
        Invoke("spawnCombo", 1f);
    }
    
    /// <summary>
    /// Drops this scene's combo sprite ("combo" plus sceneId + 1, so scene 0 gives "combo1") from
    /// height 2.4 at the front centre, turned 90° about x.
    /// </summary>
    void spawnCombo() {
		float x = 0f;
		float z = -0.6f;
        Quaternion rotation = Quaternion.Euler(new Vector3(90, 0, 0));
        string objName = "combo" + (sceneId + 1);
        spawnSprite(objName, new Vector3(x, 2.4f, z), rotation);
    }

	#region main menu

	public Transform mainMenuPrefab;
	GameObject mainMenu;
	
	/// <summary>
	/// Pauses and builds the main menu, wiring each button. closeMainMenu unpauses only when a menu
	/// exists, which keeps the Paused count balanced.
	/// </summary>
	public void OnOpenMenu(GameObject obj) {
		Paused = true;

		GameObject parent = GameObject.Find("MainSceneUIParent");
		mainMenu = NGUITools.AddChild(parent, mainMenuPrefab.gameObject);

		initKeyPlate();

		GameObject gresume = mainMenu.transform.FindChild("resume").gameObject;
		GameObject gcurrency = mainMenu.transform.FindChild("currency").gameObject;
		GameObject gprize = mainMenu.transform.FindChild("prize").gameObject;
		GameObject gCollection = mainMenu.transform.FindChild("collection").gameObject;
		GameObject gSelectMap = mainMenu.transform.FindChild("selectmap").gameObject;
		GameObject gSetting = mainMenu.transform.FindChild("setting").gameObject;
		UIEventListener.Get(gresume).onClick = OnResumeClicked;
		UIEventListener.Get(gcurrency).onClick = OnCurrencyClicked;
		UIEventListener.Get(gprize).onClick = OnPrizeClicked;
		UIEventListener.Get(gCollection).onClick = OnCollectionClicked;
		UIEventListener.Get(gSelectMap).onClick = OnSelectmapClicked;
		UIEventListener.Get(gSetting).onClick = OnSettingClicked;
    }

	public void closeMainMenu() {
		if(mainMenu != null) {
			Destroy(mainMenu);
			mainMenu = null;

			Paused = false;
        }
	}
    #endregion

    public void OnOpenShop(GameObject obj) {
        // The table is hidden and the shop scene pushed; restoreUI runs when that scene returns.
        hideUI();
        core.pushScene("shop", restoreUI);
    }

    public void OnAddCoin(GameObject obj) {
		core.chargeEntery = "addCoin";
        core.pushScene("charge", restoreUI);
        hideUI();
    }

    public void OnAddCash(GameObject obj) {
		core.chargeEntery = "addCash";
        core.pushScene("charge", restoreUI);
        hideUI();
    }

	List<GameObject> hiddenObjects;

    /// <summary>
    /// Hides the whole table for a pushed scene: ads, leftover fall animations, UI root, table, box
    /// camera, hint, red light, every sprite and this object itself. It also pauses. Must be paired
    /// with restoreUI.
    /// </summary>
    public void hideUI() {
		hideAd();
		GameObject mainUI = GameObject.Find("MainUI");
		// Each animation is detached before Destroy because destruction waits until the end of the
		// frame. Without the detach, FindChild would keep returning the same child.
		while(true) {
			Transform fa = mainUI.transform.FindChild("FallAni");
			if(fa == null) {
				break;
			}
			fa.parent = null;
			Destroy(fa.gameObject);
        }

		// A non-null list also tells spawnSprite that the table is hidden, so sprites spawned
		// meanwhile are hidden and restored too.
		hiddenObjects = new List<GameObject>();

		hiddenObjects.Add(GameObject.Find("Main Scene UI Root (2D)"));
        hiddenObjects.Add(GameObject.FindWithTag("COIN_RUSH_TABLE"));
		hiddenObjects.Add(GameObject.Find("TBoxCamera"));
		hiddenObjects.Add(GameObject.Find("TapHere"));

		hiddenObjects.Add(GameObject.Find("RedLight"));

		foreach (GameObject sprite in sprites) {
			if(sprite != null) {
				sprite.SetActive(false);
			}
		}
		foreach(GameObject obj in hiddenObjects) {
			if(obj != null) {
				obj.SetActive(false);
			}
		}
		Paused = true;

		gameObject.SetActive(false);
    }

    /// <summary>
    /// Reverses hideUI: shows ads, this object, sprites and the hidden objects, then clears the
    /// list so spawnSprite returns to normal. It also refreshes coin and cash labels, replays the
    /// shake effect and unpauses. It needs a preceding hideUI.
    /// </summary>
    public void restoreUI() {
		showAd();

		gameObject.SetActive(true);

		foreach (GameObject sprite in sprites) {
			if(sprite != null){
				sprite.SetActive(true);
			}
		}
		foreach(GameObject obj in hiddenObjects) {
			if(obj != null) {
				obj.SetActive(true);
			}
		}
		hiddenObjects.Clear();
		hiddenObjects = null;

        OnCoinChanged();
        OnCashChanged();

		playShakeEffect(core.getShakeLevel());

		Paused = false;
	}

	#region MainMenu button listener

	void OnResumeClicked(GameObject obj) {
		closeMainMenu();
	}
	
	void OnCurrencyClicked(GameObject obj) {
		// The menu is closed first so its pause is released before hideUI adds its own.
		closeMainMenu();

        hideUI();
		core.chargeEntery = "currency";
		core.pushScene("charge", restoreUI);
	}
	
	/// <summary>
	/// Closes the menu, then loads the prize list additively over the table.
	/// </summary>
	void OnPrizeClicked(GameObject obj) {
		closeMainMenu();
        
		Application.LoadLevelAdditiveAsync("prize_list");
	}
	
	/// <summary>
	/// Saves the game and the remaining effect times for Awake to restore, and switches to the
	/// collection scene for this level.
	/// </summary>
	void OnCollectionClicked(GameObject obj) {
		saveGame ("clickCollection");
		core.replaceScene("collection", Const.LEVEL_NAMES[sceneId], "" + sceneId);

		saveEffectStates();
	}
	
	/// <summary>
	/// Saves, then replaces the scene with the scene list, passing the current sceneId as a string.
	/// </summary>
	void OnSelectmapClicked(GameObject obj) {
		saveGame ("selectMap");
		core.replaceScene("scenelist", string.Empty, "" + sceneId);
	}
	
	/// <summary>
	/// Closes the menu, hides the table and pushes the settings scene; the table is restored when
	/// it returns.
	/// </summary>
	void OnSettingClicked(GameObject obj) {
		closeMainMenu();

        hideUI();
		core.pushScene("setting", () => {
			restoreUI();
		});
	}

    #endregion
}
