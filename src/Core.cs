/*
 * Central persistent game object that owns the player's Profile and the Config. It runs coin
 * regeneration, loads sprite prefabs, saves and loads the profile file, fetches a server
 * configuration with special offers, and relays in-app billing, ads and analytics through a native
 * Android bridge class. Core.Instance creates it on demand and keeps it across scene loads; Awake
 * runs init (config, profile load, offline coins, login logs) and then loadPrefabs, and Start
 * begins billing setup and the server-config download. HTTP requests are registered with
 * setWWWDelegate and polled each frame in Update, which invokes the stored callback once a request
 * is done.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System;

public class Core : MonoBehaviour {

	/// <summary>
	/// Instances come from AddComponent in the Instance property rather than from new.
	/// </summary>
	protected Core ()
	{
	}

	/// <summary>
	/// init sets at most one of these two flags from the screen aspect ratio; when both are false,
	/// chooseByScreenRation returns the 4:3 value.
	/// </summary>
	public static bool is16v9 = false;
	public static bool is16v10 = false;

	/// <summary>
	/// genMap reads SRC and DST position by position to build the reverse substitution map used by
	/// decryptConfig.
	/// </summary>
	private const string SRC = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~ \r\n\t";
	private const string DST = "QDOS'b=y@NRG}\\[gV6C4Jh)|EH.LYWu8P2<9ZT3UXp(o1c-07&Bs*rzd,ax_/Mfvit\"#?lk>!`%${;]:5e^mnq+K~I FAjw\r\n\t";
	
	/// <summary>
	/// Length of the MD5 digest that ends every save file written by doSaveGame; loadGame splits
	/// the file this many bytes from its end.
	/// </summary>
	private const int hashsize = 16; // 128/8
	
	/// <summary>
	/// Set by resetGame so that no later saveGame, including the one on quit, writes the profile
	/// back after the save file has been deleted.
	/// </summary>
	private bool _reseted = false;
	
	/// <summary>
	/// Time.time of the last regeneration point; Update advances it by one online interval per
	/// coin, and getNextRegenerationTime counts down from it.
	/// </summary>
	public float lastGenerateTime = 0f;
	/// <summary>
	/// Filled by resetCountersMax from the config for the current level and scene; getCounterMax
	/// reads it with an offset of three.
	/// </summary>
	private int[] countersMax;
	private MainGame _mainGame;
	
	/// <summary>
	/// One level per prize, computed by resetBuffLevel from the number of complete five-color sets
	/// held; getBuffLevel caps every read at 5.
	/// </summary>
	private int[] buffLevels;
	
	public float remainDoubleEffect = 0f;
	public float remainTapEffect = 0f;
	public float remainWallEffect = 0f;

	/// <summary>
	/// Set by the interstitialLoaded bridge callback; confirmQuit shows the ad on exit only while
	/// this is true.
	/// </summary>
	private bool isInterstitialLoaded = false;

	public bool xxxEnabled = false;
	public bool showTapHere = true;
	
	public Transform getPrefabByName(string name)
	{
		return spritePrefabs[name];
	}
	
	public int OfflineCoins
	{
		get
		{
			return offlineCoins;
		}
	}

	public MainGame mainGame
	{
		get
		{
			return _mainGame;
		}
		set
		{
			_mainGame = value;
		}
	}

	public Profile Profile
	{
		get
		{
			return profile;
		}
	}

	public Config Config
	{
		get
		{
			return config;
		}
	}
	
	private bool showedWelcome = false;

	private Profile profile = new Profile();
    private Config config = new Config();
	/// <summary>
	/// Prefab lookup by sprite name. Coin, box and prize prefabs are added once in loadPrefabs,
	/// while collection and combo entries are swapped per scene by loadCollections.
	/// </summary>
	private Dictionary<string, Transform> spritePrefabs = new Dictionary<string, Transform>();
	/// <summary>
	/// Cache of per-prize, per-color material copies keyed "name-colorIndex", filled by
	/// getPrizeMaterial.
	/// </summary>
	private Dictionary<string, Material> prizeMaterials = new Dictionary<string, Material>();

	/// <summary>
	/// Unix seconds at which the app was paused; 0 means running, and Update only regenerates coins
	/// while it is 0.
	/// </summary>
	private long pauseTime = 0;
	
	/// <summary>
	/// Stays -1 until calcOfflineCoins runs; showWelcome shows nothing for -1 or 0.
	/// </summary>
	private int offlineCoins = -1;
	
	public bool askedRating = false;
	public string firstPrize = string.Empty;
	public string newPrize = string.Empty;
	public string newCollection = string.Empty;
	public int newUnlockScene = -1;

	/// <summary>
	/// Stays null until loadServerConfig succeeds, and is reset to null on any parse failure;
	/// readers such as askForRating check for null.
	/// </summary>
	public SimpleJSON.JSONClass serverConfig = null;
	public List<SpecialOffer> specialOffers = null;
	public SpecialOffer activeOffer = null;

	/// <summary>
	/// Built lazily by genMap on the first decryptConfig call.
	/// </summary>
	private Dictionary<char,char> DECRYPT_MAP = null;
	/// <summary>
	/// iabKey and iabKey2 are concatenated and passed to the bridge's billing setup in Start.
	/// </summary>
	private string iabKey = "YOUR_IAB_PUBLIC_KEY_PART1";
	private string iabKey2 = "YOUR_IAB_PUBLIC_KEY_PART2";

	public bool helpInfoShowed = false;
	/// <summary>
	/// -1 means no server log has been sent yet; getServerLogSeq then seeds it from the clock.
	/// </summary>
	private int serverLogSeq = -1;

	/// <summary>
	/// Guards saveGame against re-entry while a save is running.
	/// </summary>
	private bool isSaving = false;
	
	/// <summary>
	/// Scratch list reused by Update to collect finished requests before their callbacks are
	/// invoked.
	/// </summary>
	private List<WWW> www_finished = new List<WWW>();
	/// <summary>
	/// Pending HTTP requests and the callback for each; an entry is removed right after its
	/// callback runs.
	/// </summary>
	private Dictionary<WWW, WWWDelegate> www_delegates = new Dictionary<WWW, WWWDelegate>();

	public void OnReadyForRecording(bool enabled)
	{
		logDebug ("OnReadyForRecording");
	}

	public void interstitialLoaded(string arg)
	{
		logDebug ("interstitialLoaded");
		isInterstitialLoaded = true;
	}

	/// <summary>
	/// confirmQuit shows the interstitial as its exit step, so closing the ad ends the app.
	/// </summary>
	public void interstitialClosed(string arg)
	{
		logDebug ("interstitialClosed");
		quitGame ();
	}

	private void quitGame()
	{
		Application.Quit ();
	}
	
	/// <summary>
	/// Shows the offline-earnings dialog at most once until OnApplicationPause clears showedWelcome
	/// on resume. The flag is set before the coin checks, so a call with no offline coins also uses
	/// up the chance.
	/// </summary>
	public void showWelcome()
	{
		if (showedWelcome)
		{
			return;
		}
		showedWelcome = true;
		if (OfflineCoins == -1)
		{
			return;
		}
		if (OfflineCoins == 0)
		{
			return;
		}
		GameObject obj = UITool.showDialog ("UI/Dialog");
		UILabel lab = UITool.searchComponent<UILabel>(obj, "MSBLabel");
		string msg = "You gained "+OfflineCoins+" Coins while offline!";
		msg += Instance.getRegInfo ();
		lab.text = msg;
		GameObject btn = UITool.searchChildren(obj, "BTN_OK");
		UIEventListener.Get(btn).onClick=onClick;
	}
	
	private void onClick(GameObject obj)
	{
		UITool.closeDialog();
	}

	/// <summary>
	/// Debug output is suppressed on Android, whereas log and logError print on every platform.
	/// </summary>
	public static void logDebug(string msg)
	{
		if (isAndroid ())
		{
			return;
		}
		Debug.Log ("[CoinRush-Unity]"+msg);
	}

	public static void log(string msg)
	{
		Debug.Log ("[CoinRush-Unity]"+msg);
	}

	public static void logError(string msg)
	{
		Debug.LogError ("[CoinRush-Unity]"+msg);
	}

	/// <summary>
	/// Number of distinct collection sprites of which the profile holds at least one, counted with
	/// color -1; getCollectionCount computes the same value.
	/// </summary>
	public int GotCollectionCount {
				get {
						int cnt = 0;
						List<Config.SpriteData> collectSprites = config.getSpritesByType(Config.SpriteType.COLLECTION);
						foreach (Config.SpriteData sprite in collectSprites) {
								int count = profile.getItemCount (sprite.name, -1);
								cnt += (count > 0) ? 1 : 0;
						}
						return cnt;
				} 
	}

	public int TotalCollectionCount {
				get {
						return config.getSpritesByType (Config.SpriteType.COLLECTION).Count;
				} 
	}

	/// <summary>
	/// Sums item counts for every prize across color indexes 0 through 5, so the result is a total
	/// of items rather than of distinct prizes.
	/// </summary>
	public int getPrizeCount()
	{		
		int cnt = 0;
		List<Config.SpriteData> prizes = config.getSpritesByType(Config.SpriteType.PRIZE);
		foreach (Config.SpriteData prize in prizes)
		{
			for (int color=0; color<5+1; color++)
			{
				int count = profile.getItemCount (prize.name, color);
				cnt += count;
			}
		}
		return cnt;
	}

	public int getCollectionCount()
	{		
		int cnt = 0;
		List<Config.SpriteData> collectSprites = config.getSpritesByType(Config.SpriteType.COLLECTION);
		foreach (Config.SpriteData sprite in collectSprites) {
			int count = profile.getItemCount(sprite.name, -1);
			cnt += (count>0)?1:0;
		}
		return cnt;
	}

	/// <summary>
	/// Whole seconds since the Unix epoch in UTC, truncated; used for pause times, offline coins,
	/// offer timers and log sequence numbers.
	/// </summary>
	public static long getTimeSeconds()
	{
		TimeSpan span = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, 0));
		return (long) span.TotalSeconds;
	}

	/// <summary>
	/// Builds an id from four hyphen-joined parts: the device model ("desktop" off Android),
	/// Time.time in microseconds as hex, a random number below one billion as hex, and whole
	/// seconds since an epoch placed at 08:00 UTC on 1 January 1970 as hex.
	/// </summary>
	public static string CreateUUID()
	{
		var rand = new System.Random();
		System.DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
		double timestamp = (System.DateTime.UtcNow - epochStart).TotalSeconds;
		string model = "desktop";
		if (isAndroid ())
		{
			model = getBridgeClass ().CallStatic<string>("getDeviceModel");
			// Spaces become underscores so the model part contains no spaces.
			model = model.Replace(" ", "_");
		}
		string uid = model + "-" + string.Format("{0:X}", System.Convert.ToInt32(Time.time*1000000)) + "-" + string.Format("{0:X}", rand.Next(1000000000)) + "-" + string.Format("{0:X}", System.Convert.ToInt32(timestamp));
		Core.logDebug ("Generated Unique ID: "+uid);
		return uid;
	}

	/// <summary>
	/// Same count as GotCollectionCount, but restricted to collection sprites whose scene equals
	/// sceneId; init calls it once per level for the login event.
	/// </summary>
	public int GetCollectionCountOfScene(int sceneId)
	{
		int cnt = 0;
		List<Config.SpriteData> collectSprites = config.getSpritesByType(Config.SpriteType.COLLECTION);
		foreach (Config.SpriteData sprite in collectSprites)
		{
			if (sprite.scene != sceneId)
			{
				continue;
			}
			int count = profile.getItemCount(sprite.name, -1);
			cnt += (count>0)?1:0;
		}
		return cnt;
	}
	
	public static bool isAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	/// <summary>
	/// init must run before loadPrefabs, because loadPrefabs reads sprite lists from the config and
	/// the current scene from the loaded profile.
	/// </summary>
	private void Awake ()
	{
		if (!isAndroid ()) 
		{
			xxxEnabled = true;
		}
		init ();
		loadPrefabs ();
	}

	/// <summary>
	/// Each bridge call has its own try block, so a failing billing setup does not prevent ad
	/// setup.
	/// </summary>
	private void Start () {

		initSkuDetails ();
		if (isAndroid ()) {
			try {
				// The setup result arrives later through the OnIabSetupFinished callback.
				getBridgeClass ().CallStatic ("startIabSetup", iabKey + iabKey2);
			} catch (Exception e) {
				logError ("startIabSetup failed: " + e.ToString ());
			}
			try {
				getBridgeClass ().CallStatic ("setupAdmob", "YOUR_ADMOB_BANNER_UNIT_ID", "YOUR_ADMOB_INTERSTITIAL_UNIT_ID");
			} catch (Exception e) {
				logError ("setupAdmob failed: " + e.ToString ());
			}
		}
				bool enableSound = this.Profile.enableSound;
				// The sound preference is applied both by pausing the listener and by setting the
				// volume to 0 or 1.
				AudioListener.pause = !enableSound;
				AudioListener.volume = enableSound ? 1 : 0;

				// The response is handled by loadServerConfig once Update sees the request
				// finished.
				WWW www = new WWW ("http://game-server.example:58888/update/config.bin");
				setWWWDelegate (www, loadServerConfig);
	}
	
	private void Update ()
	{
		float now = Time.time;
		int regularInterval = getOnlineRegenerationTime();
		int coinLimit = getCoinRegerationLimit();
		// The loop catches up several intervals in one frame. With lastGenerateTime 0, now 65 and
		// interval 30, it runs twice and leaves lastGenerateTime at 60, adding one coin per pass
		// while below the limit.
		while (pauseTime==0 &&  now-lastGenerateTime >= regularInterval)
		{
			lastGenerateTime += regularInterval;
			if (profile.Coins < coinLimit)
			{
				addCoins(1);
				if (this._mainGame != null)
				{
					this._mainGame.OnCoinChanged();
				}
			}
		}
		if (profile.Coins >= coinLimit)
		{
			//逻辑限制：没到上限前，lastGenerateTime表示上一个金币生成点，超过上限后，lastGenerateTime表示离开上限的点
			lastGenerateTime = now;
		}

		// Finished requests are collected first and handled in a second loop, because removing
		// keys from a dictionary while enumerating it throws; this also lets callbacks register
		// new requests.
		if (www_delegates.Count > 0) {
						www_finished.Clear ();
						foreach (WWW www in www_delegates.Keys) {
								if (www.isDone) {
										www_finished.Add (www);
								}
						}
						foreach (WWW www in www_finished) {
								WWWDelegate d = www_delegates [www];
								d.Invoke (www);
								www_delegates.Remove (www);
						}
						www_finished.Clear ();
				}
	}

	/// <summary>
	/// Decrypts and parses the downloaded config, replaces the SKU tables, loads and sorts the
	/// offers, and refreshes the inventory query. Any exception leaves serverConfig null and is
	/// logged.
	/// </summary>
	void loadServerConfig(WWW www) {

		logDebug ("loadServerConfig");
		// WWW reports success as a null or empty error string.
		if (www.error == null || www.error.Length == 0) {
				try {
						string data = www.text;
						data = decryptConfig (data);
						serverConfig = SimpleJSON.JSON.Parse (data).AsObject;
						SimpleJSON.JSONArray skuArray = serverConfig ["sku_list"].AsArray;
						// Each sku_list entry is an array [productId, coins, cash, price]. The
						// Const tables are replaced only when the list is non-empty, and
						// initSkuDetails then refreshes the shared SKUDetail entries.
						if (skuArray.Count > 0) {
								int n = skuArray.Count;
								string[] skus = new string[n];
								int[] SKU_COINS = new int[n];
								int[] SKU_CASH = new int[n];
								string[] SKU_PRICES = new string[n];
								for (int i = 0; i < n; i++) {
										SimpleJSON.JSONArray jsku = skuArray [i].AsArray;
										skus [i] = jsku [0];
										SKU_COINS [i] = jsku [1].AsInt;
										SKU_CASH [i] = jsku [2].AsInt;
										SKU_PRICES [i] = jsku [3];
								}
								Const.SKUS = skus;
								Const.SKU_COINS = SKU_COINS;
								Const.SKU_CASH = SKU_CASH;
								Const.SKU_PRICES = SKU_PRICES;
								Const.CHARGE_SCENE_COIN_DRAG_AMOUNT = serverConfig ["coin_drag_amount"].AsFloat;
								initSkuDetails ();
						}
						if (isAndroid ()) {
								int lastestVersion = serverConfig ["lastest_version"].AsInt;
								int oldestVersion = serverConfig ["oldest_version"].AsInt;
								getBridgeClass ().CallStatic ("checkUpdate", lastestVersion, oldestVersion);
						}
						List<SpecialOffer> offers = new List<SpecialOffer> ();
						SimpleJSON.JSONArray offerArray = serverConfig ["offers"].AsArray;
						for (int i=0; i<offerArray.Count; i++) {
								SpecialOffer offer = new SpecialOffer ();
								offer.load (offerArray [i].AsObject);
								offers.Add (offer);
								// Offers with a SKU register their yields so that OnConsumed can
								// grant them after purchase.
								if (offer.sku.Length > 0) {
										updateSKUDetail (offer.sku, offer.yieldCoin, offer.yieldCash);
								}
						}
						// SpecialOffer.CompareTo puts higher priority first, so updateSpecialOffer
						// picks the highest-priority pickable offer.
						offers.Sort ();
						specialOffers = offers;
						updateSpecialOffer ();
						// If a query is already running, OnIabQueryInventoryFinished issues
						// another once it ends, so the new offer SKUs are included.
						if (queryingInventory) {
							queryInventoryAgain = true;
						} else {
							queryInventory();
						}
						flurryLogEvent ("serverConfig", "state", "ok");
				} catch (Exception e) {
						serverConfig = null;
						flurryLogEvent ("serverConfig", "state", "fail");
						logError (e.Message + ": \n" + e.StackTrace);
				}
	} 
		else
        {
                logDebug("load config failed: " + www.error);
                flurryLogEvent("serverConfig", "state", "ioerror");
        }
        
        }
        
        /// <summary>
        /// Keeps the current offer while it is unexpired. Otherwise it selects the first pickable
        /// offer in sorted order and downloads its textures; onSpecialOfferReady notifies the game
        /// once all three textures are in. When nothing is pickable and an offer had been active,
        /// the game is told directly.
        /// </summary>
        public void updateSpecialOffer()
        {
                logDebug("updateSpecialOffer");
                if (activeOffer != null && !activeOffer.isExpired())
                {
                        return;
                }
                if (specialOffers == null)
                {
                        return;
                }
                SpecialOffer oldOffer = activeOffer;
                activeOffer = null;
                for (int i = 0; i < specialOffers.Count; i++)
                {
                        SpecialOffer offer = specialOffers[i];
                        if (offer.canPick() == true)
                        {
                                activeOffer = offer;
                                break;
                        }
                }
                if (activeOffer != null)
                {
                        logDebug("choosed special offer: " + activeOffer.id);
                        activeOffer.download(onSpecialOfferReady);
                }
                else
                {
                        if (oldOffer != null && this.mainGame != null)
                        {
                                this.mainGame.specialOfferChanged();
                        }
                }
        }

        void onSpecialOfferReady()
        {
                logDebug("onSpecialOfferReady");
                if (this.mainGame != null)
                {
                        this.mainGame.specialOfferChanged();
                }
        }
        
        /// <summary>
        /// Registering the same WWW again replaces its callback; the callback runs from Update once
        /// isDone is true.
        /// </summary>
        public void setWWWDelegate(WWW www, WWWDelegate d)
        {
                logDebug("try: " + www.url);
                www_delegates[www] = d;
        }
        
        /// <summary>
        /// Built once: each DST character maps to the SRC character at the same index.
        /// </summary>
        void genMap()
        {
                if (DECRYPT_MAP != null)
                {
                        return;
                }
                DECRYPT_MAP = new Dictionary<char, char>();
                int n = DST.Length;
                for (int i = 0; i < n; i++)
                {
                        DECRYPT_MAP[DST[i]] = SRC[i];
                }
        }
        
        /// <summary>
        /// Each character passes through the map (i+7)%11 - 1 times, depending on its index i. For
        /// i=0 that is 6 passes and for i=3 it is 9; for i=4 and i=5 the bound is 0 or 1, so the
        /// character is kept. A character missing from the map throws KeyNotFoundException, which
        /// loadServerConfig catches.
        /// </summary>
        string decryptConfig(string data)
        {
                genMap();
                StringWriter sw = new StringWriter();
                for (int i = 0; i < data.Length; i++)
                {
                        char c = data[i];
                        for (int j = 1; j < (i+7)%11; j++)
                        {
                                c = DECRYPT_MAP[c];
                        }
                        sw.Write(c);
                }
                return sw.ToString();
        }

	/// <summary>
	/// On pause, records the time, saves and schedules the refill notification. On resume, credits
	/// offline coins from the later of the pause time and the last save time, re-arms the welcome
	/// dialog and restarts the online regeneration clock.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		Debug.Log ("OnApplicationPause:"+pauseStatus);
		if (pauseStatus)
		{
			pauseTime = getTimeSeconds();

			float start = Time.realtimeSinceStartup;
			saveGame("pause");
			sendNotification();
			logDebug("OnApplicationPause: "+(Time.realtimeSinceStartup-start));
		}
		else
		{
			if (pauseTime!=0)
			{
				calcOfflineCoins(Math.Max(pauseTime, profile.saveTime));
				showedWelcome = false;
				showWelcome();
				pauseTime = 0;
				// Offline coins already cover the pause, so the online countdown restarts from
				// now.
				lastGenerateTime = Time.time;
			}
		}
	}
	
	/// <summary>
	/// Reacts to an Escape key press in the current frame and is ignored while a dialog is showing,
	/// so it has to be called every frame.
	/// </summary>
	public void confirmQuit()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !UITool.IsDialogShowing)
		{
			int n = getCoinRegerationLimit () - profile.Coins;
			string msg = "Did you want to exit?";
			if (n > 0)
			{
				// Time to refill is missing coins times the offline interval. For example, 3 coins
				// at 600 seconds gives 1800 seconds, which is split into 0 hours, 30 minutes and 0
				// seconds and added to local time.
				int seconds = n * getOfflineRegenerationTime();
				int hours = seconds / 3600;
				seconds %= 3600;
				int minutes = seconds / 60;
				seconds %= 60;
				DateTime time = DateTime.Now;
				time += new TimeSpan(hours, minutes, seconds);
				string tmStr = time.ToShortTimeString();
				msg += "You will have "+getCoinRegerationLimit()+" Coins at "+tmStr;
			}
			msg += getRegInfo();
			UITool.showConfirm(msg, 
			                   delegate (bool result)
			                   {
				if (result)
				{
					// With an interstitial ready and ads not removed, quitting waits for
					// interstitialClosed; otherwise the app quits at once.
					if (isInterstitialLoaded && this.Profile.RemoveAdd == 0)
					{
						showInterstitial();
					}
					else
					{
						quitGame();
					}
				}
			}
			);
		}
	}

	public void showInterstitial(){

            getBridgeClass().CallStatic("showInterstitial");

	}

	void OnApplicationQuit()
	{
		float start = Time.realtimeSinceStartup;
		onQuit ();
		Debug.Log("OnApplicationQuit: "+(Time.realtimeSinceStartup-start));
	}

	/// <summary>
	/// Saves and reschedules the notification on quit, as OnApplicationPause does on pause.
	/// </summary>
	void onQuit()
		{
				saveGame ("quit");
				sendNotification ();
				if (isAndroid ()) {
						try {
								flurryLogEvent ("logout2");
						} catch (Exception e) {
								logError (e.ToString ());
						}
				}
		}
		
		/// <summary>
		/// Cancels the refill notification when coins are already at the limit. Otherwise, if
		/// notifications are enabled, it schedules one for the refill time in milliseconds; for
		/// example, 5 missing coins at 540 seconds gives 2,700,000 ms.
		/// </summary>
		public void sendNotification()
		{
				if (isAndroid())
				{
						try
						{
							if (profile.Coins >= getCoinRegerationLimit ())
							{
								getBridgeClass().CallStatic("cancelNotification");
								return;
							}
							if (profile.enableNotification)
							{
								long time = (getCoinRegerationLimit () - profile.Coins)*getOfflineRegenerationTime ()*1000L;
								getBridgeClass().CallStatic("scheduleNotification", time);
							}
						}
						catch (Exception e)
						{
							logError("sendNotification failed: "+e.ToString());
						}
				}
		}

	/// <summary>
	/// Formats the current rates; an offline interval of 540 seconds shows as "9 Min 0 Sec".
	/// </summary>
	string getRegInfo()
	{
		int offlineTime = getOfflineRegenerationTime();
		string offlineStr = ""+offlineTime/60+" Min "+offlineTime%60+" Sec";
		
		return "\n\nCoin regeneration rates:\nOffline: "+offlineStr+"\nPlaying: "+getOnlineRegenerationTime()+ " Sec"+"\nCoin Regen Limit: "+getCoinRegerationLimit()+" Coins";
	}
	
	/// <summary>
	/// Seconds until the next online coin, or -1 at or above the limit, where Update stops adding
	/// coins.
	/// </summary>
	public float getNextRegenerationTime()
	{
		if (profile.Coins >= getCoinRegerationLimit())
		{
			return -1;
		}
		else
		{
			return getOnlineRegenerationTime () + lastGenerateTime - Time.time;
		}
	}
	
	/// <summary>
	/// Buff 0 shortens the online interval by one second per level, from 30 down to 25 at the cap
	/// of 5.
	/// </summary>
	public int getOnlineRegenerationTime()
	{
		return 30 - getBuffLevel(0);
	}
	
	/// <summary>
	/// Buff 0 also shortens the offline interval by 30 seconds per level, from 600 down to 450.
	/// </summary>
	public int getOfflineRegenerationTime()
	{
		return 600 - getBuffLevel(0)*30;
	}
	
	/// <summary>
	/// Buff 1 raises the coin cap by one per level above the profile's base limit.
	/// </summary>
	public int getCoinRegerationLimit()
	{
		return profile.coinLimit + getBuffLevel(1);
	}
	
	/// <summary>
	/// Buff 2 adds 2% per level, up to 10% at level 5.
	/// </summary>
	public float getCoin2Probability()
	{
		return getBuffLevel(2)*0.02f;
	}
	
	/// <summary>
	/// Returns the index of the first threshold in Const.SHAKE_LEVELS that shakePoint is below, or
	/// the array length when shakePoint reaches every threshold.
	/// </summary>
	public int getShakeLevel()
	{
		for (int i=0; i<Const.SHAKE_LEVELS.Length; i++)
		{
			if (profile.shakePoint < Const.SHAKE_LEVELS[i])
			{
				return i;
			}
		}
		return Const.SHAKE_LEVELS.Length;
	}
	
	/// <summary>
	/// Capped at 5 no matter how many full sets are held.
	/// </summary>
	public int getBuffLevel(int bufId)
	{
		return Mathf.Min(5, buffLevels[bufId]);
	}
	
	/// <summary>
	/// Reads countersMax three slots past the given index.
	/// </summary>
	public int getCounterMax(int index)
	{
		return countersMax[index+3];
	}

	/// <summary>
	/// Switches the profile's current scene, then reloads the scene-dependent counters and
	/// collection prefabs.
	/// </summary>
	public void enterScene(int scene)
	{
		profile.scene = scene;
		profile.inScene = 1;
		sceneChanged();
	}
	
	private void sceneChanged()
	{
		resetCountersMax();
		reloadCollections ();
	}

	/// <summary>
	/// Adding a prize changes its color counts, so that prize's buff level is recomputed.
	/// </summary>
	public void addItem(Config.SpriteData item, int colorIndex=-1, int n=1) {
		profile.addItem (item, colorIndex, n);
		if (item.isType(Config.SpriteType.PRIZE))
						resetBuffLevel (item);
	}
	
	/// <summary>
	/// Removing a prize changes its color counts, so that prize's buff level is recomputed.
	/// </summary>
	public void loseItem(string name, int color=-1, int n=1)
	{
		profile.removeItem(name, color, n);
		Config.SpriteData prize = config.getSprite (name);
		if (prize.isType(Config.SpriteType.PRIZE))
			resetBuffLevel (prize);
	}
	
	public void addCoins(int n)
	{
		profile.Coins += n;
	}
	
	public void addCash(int n)
	{
		profile.Cash += n;
	}
	
	/// <summary>
	/// Scene whose collection prefabs are in spritePrefabs; it starts at -1, so the first
	/// reloadCollections always loads.
	/// </summary>
	private int loadedScene = -1;
	public void reloadCollections()
	{
		int sceneId = profile.scene;
		if (loadedScene == sceneId)
		{
			return;
		}
		loadCollections (sceneId);
	}

	/// <summary>
	/// Removes the previous scene's collection and combo prefabs before adding the new scene's,
	/// because addSingleSpritePrefab uses Dictionary.Add, which throws on a duplicate name. With
	/// loadedScene at -1 nothing matches, and removing "combo0" is a no-op. For sceneId 2, the
	/// combo is registered as "combo3" from "Models/combo/combo3/combo3".
	/// </summary>
	public void loadCollections(int sceneId)
	{
		List<Config.SpriteData> collects = config.getSpritesByType(Config.SpriteType.COLLECTION);
		foreach (Config.SpriteData sprite in collects)
		{
			if (sprite.scene == this.loadedScene)
			{
				spritePrefabs.Remove (sprite.name);
			}
		}
		spritePrefabs.Remove ("combo"+(this.loadedScene+1));

		string sceneStr = Const.LEVEL_NAMES[sceneId];
		foreach (Config.SpriteData sprite in collects)
		{
			if (sprite.scene != sceneId)
			{
				continue;
			}
			addSingleSpritePrefab(sprite.name, "Models/collection/"+sceneStr+"/"+sprite.name+"/"+sprite.name);
		}
		string combo = "combo"+(sceneId+1);
		addSingleSpritePrefab(combo, "Models/combo/"+combo+"/"+combo);
		this.loadedScene = sceneId;
	}

	/// <summary>
	/// Returns the scene of the first collection sprite with that name, or -1 if none matches.
	/// </summary>
	public int getScendIdByCollectionName(string collectionName)
	{
		List<Config.SpriteData> collects = config.getSpritesByType(Config.SpriteType.COLLECTION);
		foreach (Config.SpriteData sprite in collects)
		{
			if (sprite.name == collectionName)
			{
				return sprite.scene;
			}
		}
		return -1;
	}
	
	public string getCollectionPath(string sceneName, string name)
	{
		string assetPath = "Models/collection/"+sceneName+"/"+name+"/"+name;
		return assetPath;
	}
	
	/// <summary>
	/// Registers every child of the coin prefab under its own name, then the box and prize prefabs,
	/// then the current scene's collections.
	/// </summary>
	private void loadPrefabs()
	{
		logDebug("loadPrefabs");
		Transform coins = Resources.Load<Transform>("Models/coin");
		foreach (Transform coin in coins)
		{
			spritePrefabs.Add(coin.name, coin);
		}
		List<Config.SpriteData> boxes = config.getSpritesByType(Config.SpriteType.BOX);
		foreach (Config.SpriteData box in boxes)
		{
			addSingleSpritePrefab(box.name, "Models/tb_key/"+box.name);
		}

		List<Config.SpriteData> prizes = config.getSpritesByType(Config.SpriteType.PRIZE);
		foreach (Config.SpriteData prize in prizes)
		{
			addSingleSpritePrefab(prize.name, "Models/prize/"+prize.name+"/"+prize.name);
		}

		// ok, we don't want to load all collections here any more
		reloadCollections();
		
	}
		
	/// <summary>
	/// A missing asset is logged, but its name is still registered with a null value, so
	/// getSpritePrefab returns null for it and createSprite returns null.
	/// </summary>
	private void addSingleSpritePrefab(string name, string path=null)
	{
		if (path == null)
			path = "Models/"+name;
		Transform trans = Resources.Load<Transform>(path);
		if (trans == null)
		{
			logError("Load prefab failed: "+path);
		}
		spritePrefabs.Add(name, trans);
	}
	
	public void levelChanged()
	{
		resetCountersMax();
	}
	
	private void resetCountersMax()
	{
		countersMax = config.getCounters(profile.Level, profile.scene);
	}
	
	/// <summary>
	/// Sizes the array to the number of prizes on the first call, then recomputes every prize.
	/// </summary>
	private void resetBuffLevels()
	{
		List<Config.SpriteData> prizes = config.getSpritesByType(Config.SpriteType.PRIZE);
		if (buffLevels == null)
		{
			buffLevels = new int[prizes.Count];
		}
		foreach (Config.SpriteData prize in prizes)
		{
			resetBuffLevel(prize);
		}
	}
	
	/// <summary>
	/// The level is the minimum count over colors 0 to 4, that is, how many complete five-color
	/// sets are held: counts 3, 1, 2, 4, 2 give 1. It is stored at the index given by the prize's
	/// scene field, which getBuffLevel reads by buff id.
	/// </summary>
	public void resetBuffLevel(Config.SpriteData prize)
	{
		int level = int.MaxValue;
		for (int color=0; color<5; color++)
		{
			int num = profile.getItemCount(prize.name, color);
			if (num < level)
			{
				level = num;
			}
		}
		buffLevels[prize.scene] = level;
	}
	
	/// <summary>
	/// Range with int bounds excludes the upper bound, so any index can be chosen; an empty list
	/// makes the indexer throw.
	/// </summary>
	public Config.SpriteData randomSprite(List<Config.SpriteData> sprites)
	{
		int index = UnityEngine.Random.Range(0, sprites.Count);
		return sprites[index];
	}

	/// <summary>
	/// 16:10 is checked first, though init sets at most one of the flags.
	/// </summary>
	public static float chooseByScreenRation(float _4v3, float _16v10, float _16v9 )
	{
		if (is16v10)
		{
			return _16v10;
		}
		if (is16v9)
		{
			return _16v9;
		}
		return _4v3;
	}

	public Transform getSpritePrefab(string name)
	{
		Transform prefab = null;
		if (spritePrefabs.TryGetValue(name, out prefab))
		{
			return prefab;
		}
		log ("unknown sprite name: "+name);
		return null;
	}

	/// <summary>
	/// Instantiates the named prefab. A prize without a color gets a random color from 0 to 4, and
	/// any color swaps in the cached colored material. A MySprite component carries the color index
	/// (-1 when uncolored) and the config data.
	/// </summary>
	public GameObject createSprite(string name, int colorIndex=-1, bool keep_rotation=false)
	{
		Config.SpriteData data = config.getSprite (name);
		Transform trans = null;
		Transform prefab = getSpritePrefab (name);
		if (!prefab)
		{
			log ("prefab not found: "+name);
			return null;
		}
		trans = (Transform)Instantiate(prefab, Vector3.zero, keep_rotation ? prefab.transform.rotation : Quaternion.identity);
		if (data.isType(Config.SpriteType.PRIZE) && colorIndex == -1)
		{
			colorIndex = UnityEngine.Random.Range(0, 5);
		}
		if (colorIndex != -1)
		{
			MeshRenderer meshRenderer = trans.gameObject.GetComponent<MeshRenderer>();
			meshRenderer.material = getPrizeMaterial(name, colorIndex);
		}
		MySprite sprite = trans.gameObject.AddComponent<MySprite>();
		sprite.ColorIndex = colorIndex;
		if (data != null)
		{
			sprite.SpriteData = data;
		}
		return trans.gameObject;
	}

	/// <summary>
	/// Copies the prize's base material once per name and color and sets its texture; for example,
	/// color index 2 loads the texture suffixed "3_map". Copying keeps the shared base material
	/// unchanged, and the cache avoids loading twice.
	/// </summary>
	private Material getPrizeMaterial(string name, int colorIndex)
	{
		string key = name+"-"+colorIndex;
		Material material = null;
		if (prizeMaterials.TryGetValue(key, out material))
		{
			return material;
		}
		string texturePath = "Models/prize/"+name+"/"+name+(colorIndex+1)+"_map";
		string materialPath = "Models/prize/"+name+"/Materials/m_"+name;
		material = Resources.Load<Material>(materialPath);
		if (material == null)
		{
			logError("fail to load material: "+materialPath);
		}
		Material colored = new Material(material);
		colored.mainTexture = Resources.Load<Texture>(texturePath);
		prizeMaterials[key] = colored;
		return colored;
	}

	/// <summary>
	/// Registered in init as the log callback. On Android it forwards errors, exceptions and
	/// asserts to the bridge, and ignores any failure of the report itself.
	/// </summary>
	void HandleException(string condition, string stackTrace, LogType type) {
		if (isAndroid () && (type == LogType.Error || type == LogType.Exception || type == LogType.Assert))
				if (isAndroid()) {
						try {
								getBridgeClass ().CallStatic ("reportError", "unhandled", "unhandled exception", condition);
						} catch (Exception) {
						}
				}
		}

		/// <summary>
		/// Order matters: the config is loaded before the profile, and the profile before counters,
		/// buffs and offline coins, which read both.
		/// </summary>
		void init ()
		{
				logDebug ("core.init");
				flurryLogEvent ("enterGame2");
				Application.RegisterLogCallback (HandleException);
				long seed = getTimeSeconds ();
				// Seeds Unity's random generator from the clock, truncated to int.
				UnityEngine.Random.seed = (int)seed;
				float screenRation = Screen.width * 1.0f / Screen.height;
				// The ratio is width over height, so portrait 9:16 (0.5625) counts as 16v9, 10:16
				// (0.625) as 16v10, and 3:4 (0.75) leaves both flags false.
				if (screenRation < 0.61875f) {
						is16v9 = true;
				} else if (screenRation < 0.68125f) {
						is16v10 = true;
				}
				config.load ();
				loadGame (false);
				resetCountersMax ();
				resetBuffLevels ();
				if (profile.saveTime != 0) {
						// A saveTime of 0 means nothing was saved before, so there is no offline
						// period to credit.
						calcOfflineCoins (profile.saveTime);
				}
				lastGenerateTime = Time.time;
				if (isAndroid ()) {
						getBridgeClass ().CallStatic ("flurrySetUserId", "" + profile.UserId);
						try { //send a login log for compatible
								Dictionary<string, string> p = new Dictionary<string, string> ();
								p ["uid"] = "" + profile.UserId;
								// Coins and cash are rounded down to tens for the analytics event,
								// so 57 becomes "50+".
								p ["coin"] = (profile.Coins / 10 * 10).ToString () + "+";
								p ["cash"] = (profile.Cash / 10 * 10).ToString () + "+";
								int scenes = 0;
								foreach (Profile.StageInfo info in profile.stages) {
										if (info.unlocked) {
												++scenes;
										}
								}
								p ["scenes"] = "" + scenes;
								p ["buys"] = "" + profile.buys;
								for (int i = 0; i < Const.LEVEL_COUNT; i++) {
										int ncollect = GetCollectionCountOfScene (i);
										p ["collections-" + i] = "" + ncollect;
								}
								flurryLogEvent ("login2", p);
						} catch (Exception e) {
								logError (e.ToString ());
						}
				}

				// The server login log is sent on every platform, unlike the analytics login
				// above.
				Dictionary<string, string> para = createParameters ();
				addExtraParameters (para);
				para ["buys"] = "" + profile.buys;
				logToServer ("login", para);
		}
	
		/// <summary>
		/// Base fields shared by server log entries.
		/// </summary>
		public Dictionary<string, string> createParameters() {
			Dictionary<string, string> p = new Dictionary<string, string>();
			p ["uid"] = profile.UserId;
			p ["coin"] = "" + profile.Coins;
			p ["cash"] = "" + profile.Cash;
			p ["level"] = "" + profile.Level;
			p ["exp"] = "" + profile.Exp;
			return p;
		}

		/// <summary>
		/// Adds device identifiers from the bridge, on Android only.
		/// </summary>
		public void addExtraParameters (Dictionary<string, string> p) {
				if (isAndroid ()) {
						p ["mac"] = getMACAddress ();
						p ["imei"] = getIMEI ();
						p ["device"] = getBridgeClass ().CallStatic<string> ("getDeviceModel");
						p ["android-id"] = getBridgeClass ().CallStatic<string> ("getAndroidID");
						p ["version"] = getBridgeClass ().CallStatic<string> ("getApkVersion");
				}
		}

		/// <summary>
		/// Returns a strictly increasing number based on clock seconds. Two logs in second 1000 get
		/// 1000 and 1001, and a third still in second 1000 gets 1002.
		/// </summary>
		private int getServerLogSeq() {
			if (serverLogSeq == -1) {
				serverLogSeq = (int)getTimeSeconds();
			} else {
				int seq = (int)getTimeSeconds();
				if (seq <= serverLogSeq) {
					serverLogSeq = serverLogSeq + 1;
				} else {
					serverLogSeq = seq;
				}
			}
			return serverLogSeq;
		}

		/// <summary>
		/// Wraps the parameters as a JSON log entry, encrypts it with Tools.sseaEncrypt and posts
		/// it. serverLogFinished treats any reply other than "OK" as a failure and only logs it.
		/// </summary>
		public void logToServer(string key, Dictionary<string, string> parameters) {
			SimpleJSON.JSONClass jParm = new SimpleJSON.JSONClass ();
			foreach(KeyValuePair<string, string> kv in parameters) {
					jParm [kv.Key] = kv.Value;
			}

			SimpleJSON.JSONClass jLog = new SimpleJSON.JSONClass ();
			jLog ["action"] = "log";
			jLog ["key"] = key;
			jLog ["params"] = jParm;
			jLog ["seq"] = ""+getServerLogSeq();
			byte[] data = Tools.sseaEncrypt(jLog.ToString(), "LOG_ENCRYPTION_KEY");
			logDebug ("logToServer: "+key);
			sendRequest ("http://game-server.example:58888/crlog", data);
		}
		
		void serverLogFinished(WWW www) {
			if (www.isDone) {
				if (www.error != null && www.error.Length > 0) {
					logDebug ("logFailed:"+www.error +", "+www.url);
				} else if (www.text != "OK") {
					logDebug ("logFailed:"+www.text +", "+www.url);
				} else {
					logDebug ("log to server Successed!");
				}
			}
		}
		
		void sendRequest(string url, byte[] data) {
			WWW www = new WWW (url, data);
			setWWWDelegate (www, serverLogFinished);
		}
		
		/// <summary>
		/// Credits min(missing coins, elapsed seconds / offline interval). With a limit of 50, 40
		/// coins and 3000 seconds at 540 per coin, this gives min(10, 5) = 5. A negative elapsed
		/// time counts as 0, and at or above the limit offlineCoins becomes 0.
		/// </summary>
		private void calcOfflineCoins(long startTime)
		{
			int diff = getCoinRegerationLimit() - profile.Coins;
			if (diff > 0)
			{
				long now = getTimeSeconds();
				int time = Mathf.Max(0, (int)(now - startTime));
				offlineCoins = Mathf.Min(diff, time / getOfflineRegenerationTime ());
				addCoins (OfflineCoins);
				if (_mainGame != null)
				{
					_mainGame.OnCoinChanged();
				}
			}
			else
			{
				offlineCoins = 0;
			}
		}

		/// <summary>
		/// Reads the save or backup file, checks the trailing MD5 and parses the rest into the
		/// profile; after a load from the main file it copies the bytes to the backup path.
		/// FileNotFound and IsolatedStorage exceptions return false without logging. Other failures
		/// report the stage trail to the server and, for the main file, upload the bytes and retry
		/// from the backup.
		/// </summary>
		public bool loadGame(bool fromBackup=false)
		{
				FileStream stream = null;

			byte[] data = null;

			// stage collects one marker per step, so a failure report shows how far loading got.
			string stage = (fromBackup?"1":"0");
			try {
					stage += "a";
					string path = fromBackup ? getBackupPath () : getSavePath ();
					logDebug ("load game from " + path);
					stage += "b(" + path + ")";
					stream = File.Open (path, FileMode.Open);
					stage += "c";
					if (stream != null) {
							stage += "d";
							// read to memory
							data = new byte[stream.Length];
							stage += "e(" + stream.Length + ")";
							int offset = 0;

							// Stream.Read may return fewer bytes than requested, so reading
							// repeats until the buffer is full.
							while (offset<data.Length) {
									offset += stream.Read (data, offset, data.Length-offset);
							}

							stage += "f("+offset+")";
							// do checksum
							MD5 md5 = MD5.Create();
							stage += "g";
							// Mirrors doSaveGame: the last payload byte, just before the 16-byte
							// hash, is XORed with 117 while hashing and then restored. A file
							// shorter than 17 bytes makes these indexes negative and ends in the
							// generic catch.
							byte t = data[data.Length-hashsize-1];
							stage += "h";
							data[data.Length-hashsize-1] ^= 117;
							stage += "i";
							byte[] hash = md5.ComputeHash(data, 0, data.Length-hashsize);
							stage += "j";
							data[data.Length-hashsize-1] = t;
							stage += "k";
							// A match is recorded as stage "l"; a mismatch is recorded as "m" and
							// logged as an analytics event.
							if (compare(hash, 0, data, data.Length-hashsize, hashsize))
							{
									stage += "l";
							}
							else
							{
									stage += "m";
				flurryLogEvent ("loadFailed3", "reason", "checkFailed");
							}
							stage += "n";
							stage += "o";
							// The hash bytes are left out of the stream given to profile.Load.
							MemoryStream memory = new MemoryStream(data, 0, data.Length-hashsize);
							stage += "p";
							IOUtil.LoadStream load = new IOUtil.LoadStream(memory);
							stage += "q";
							stage += profile.Load (load);
							stage += "r";
							stage += "s";
							if (!fromBackup) {
									stage += "t";
									// A failed backup write is logged but does not fail the load.
									try {
											using FileStream backup = File.Open (getBackupPath (), FileMode.Create);
											stage += "u";
											backup.Write (data, 0, data.Length);
											stage += "v";
											backup.Flush ();
											backup.Close ();
									} catch (Exception e) {
											stage += "w";
				flurryLogEvent ("backupFailed", "reason", e.ToString());
											logError ("backup failed");
									}

									stage += "x";
							}

							stage += "y";

							return true;
					}
			}
			catch (FileNotFoundException)
			{
			} catch (IsolatedStorageException) {
			}
			catch (Exception e)
			{
				// unknown exception, should log it.
				stage += "z";
				Dictionary<string, string> p = createParameters ();
				p ["traceback"] = e.StackTrace;
				p ["message"] = e.Message;
				p ["from"] = fromBackup ? "backup" : "save";
				p ["status"] = stage;
				p ["dataSize"] = data == null ? "null" : (""+data.Length);
				addExtraParameters (p);
				logToServer ("loadFailed", p);

				if (fromBackup)
				{
					flurryLogEvent ("loadFailed4", "reason", e.ToString());
					logDebug ("load backup failed");
					logError (e.ToString());
				}
				else
				{
					flurryLogEvent ("loadFailed2", "reason", e.ToString());
					logDebug ("load game failed");
					logError (e.ToString());
					if (data != null) {
						sendRequest ("http://game-server.example:58888/crbadsav", data);
					}
					// Retries once from the backup; passing true stops any further retry.
					if (loadGame(true))
					{
						UITool.showMessageBox("Failed to load game, using old profile.");
						logToServer("loadBackupSuccessed", createParameters());
						return true;
					}
					else
					{
						UITool.showMessageBox("Failed to load game.");
					}
				}
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
			return false;
		}

		public static string getMACAddress() {
				if (isAndroid ())
						return getBridgeClass ().CallStatic<string> ("getMACAddress");
				else
						return string.Empty;
		}
		
		public static string getIMEI() {
				if (isAndroid ())
						return getBridgeClass ().CallStatic<string> ("getIMEI");
				else
						return string.Empty;
		}
		
		/// <summary>
		/// Deletes the save and marks the core as reset, so the save on quit does not recreate the
		/// file, then quits.
		/// </summary>
		public void resetGame()
		{
			string path = getSavePath ();
			System.IO.File.Delete (path);
			this._reseted = true;
				Application.Quit();
		}
		
		/// <summary>
		/// True when size bytes match starting at the two offsets.
		/// </summary>
		private bool compare(byte[] b1, int offset1, byte[] b2, int offset2, int size)
		{
			
			for (int i=0; i<size; i++)
			{
				if (b1[offset1+i] != b2[offset2+i])
				{
					return false;
				}
			}
			return true;
		}
		
		private static string getBackupPath()
		{
			return Application.persistentDataPath+"/"+Const.BACKUP_FILENAME;
		}
		
		private static string getSavePath()
		{
			return Application.persistentDataPath+"/"+Const.SAVE_FILENAME;
		}
		
		private static string getTempSavePath()
		{
			return Application.persistentDataPath+"/"+Const.TEMP_SAVE_FILENAME;
		}
		
		/// <summary>
		/// Skips saving after resetGame and while another save is running; doSaveGame failures are
		/// logged instead of propagated.
		/// </summary>
		public void saveGame(string from)
		{
			if (_reseted)
			{
				return;
			}
			if (isSaving)
			{
				return;
			}
			isSaving = true;
			try
			{
				doSaveGame(from);
			}
			catch (Exception e)
			{
				logError("doSaveGameFailed:"+e);
			}
			isSaving = false;
		}

		/// <summary>
		/// Serializes the profile to memory, appends the MD5 of the data and writes the result to a
		/// temp file, which then replaces the save.
		/// </summary>
		private void doSaveGame(string from)
		{
			float start = Time.realtimeSinceStartup;
			
			// save prizes
			if (this._mainGame != null)
			{
				// The current scene's sprites are dumped into the profile first so that they are
				// saved too.
				profile.stages[_mainGame.SceneId].sprites = _mainGame.dumpSprites();
			}
			FileStream file = null;
			string stage = "0";
			try
			{
				logDebug("save game to "+getTempSavePath());
				stage += "a";
				MemoryStream memory = new MemoryStream();
				IOUtil.SaveStream save = new IOUtil.SaveStream(memory);
				stage += "b";
				string s = profile.Save(save);
				stage += "c["+s+"]";
				
				memory.Flush();
				stage += "d";
				byte[] data = memory.ToArray();
				stage += "e";
				
				// calc hash
				MD5 md5 = MD5.Create();
				stage += "f";
				
				// The XOR is applied only while hashing and undone right after, so the written
				// data is unchanged; loadGame repeats it on the same byte. Empty data would index
				// -1 and throw into the catch below.
				data[data.Length-1] ^= 117;
				
				stage += "g";
				byte[] hash = md5.ComputeHash(data);
				data[data.Length-1] ^= 117;
				stage += "h";
				
				// write to file
				file = File.Open(getTempSavePath(), FileMode.Create, FileAccess.Write, FileShare.None);
				stage += "i";
				file.Write(data, 0, data.Length);
				stage += "j";
				file.Write(hash, 0, hash.Length);
				stage += "k";
				
				file.Flush();
				stage += "l";
				file.Close();
				try
				{
					stage += "m";
					// File.Replace makes the temp file the save and moves the old save to the
					// backup path in one call.
					File.Replace(getTempSavePath(), getSavePath(), getBackupPath());
					stage += "n";
				}
				catch (Exception te)
				{
					stage += "o[" + te.GetType().ToString() + "|" + te.Message + "]";
					// Fallback when Replace fails, for example when no save exists yet: any save
					// is deleted and the temp file is moved into place, leaving the backup as it
					// was.
					try
					{
						if (File.Exists(getSavePath()))
						{
							File.Delete(getSavePath());
						}
					}
					catch (Exception)
					{
					}
					stage += "p";
					File.Move(getTempSavePath(), getSavePath());
					stage += "q";
				}
				
				stage += "w";
			}
			catch (Exception e)
			{
				// The failure is shown to the player and reported to the server with the stage
				// trail.
				showToast ("Save game failed.");
				stage += "x";
				logError(e.StackTrace);
				Dictionary<string, string> p = createParameters ();
				addExtraParameters (p);
				p ["from"] = from;
				p ["stack"] = e.StackTrace;
				p ["error"] = e.GetType().ToString()+":"+e.Message;
				p ["status"] = stage;
				logToServer ("saveFailed", p);
				logError ("saveFailed:"+p ["error"]);
			}
			finally
			{
				stage += "n";
				if (file != null)
				{
					stage += "o";
					try
					{
						file.Close();
					}
					catch (Exception)
					{
					}
					stage += "p";
				}
			}
			stage += "q";
			
			float duration = Time.realtimeSinceStartup-start;
			
			logDebug("save took time:"+duration);
		}

		public static void showToast(string msg) {
				if (isAndroid ()) {
						getBridgeClass ().CallStatic ("showToast", msg);
				}
		}

		/// <summary>
		/// Android only, and only until the profile records "YES" or "NO". A non-empty rate_msg
		/// from the server replaces the built-in message and tells the bridge not to use its
		/// default text.
		/// </summary>
		public void askForRating() {
				log ("ask for rating");
				if (!isAndroid ()) {
						return;
				}
				if ((profile.rating.Equals ("YES") || profile.rating.Equals ("NO"))) {
						//rated, no prompt
						return;
				}

				string rateMsg = "Like Coin Rush? Your review will encourage us a lot!";
				bool showDefaultMsg = true;
				if (serverConfig != null) {
						string msg = serverConfig ["rate_msg"];
						int rateCoins = serverConfig ["rate_coins"].AsInt;
						int rateCash = serverConfig ["rate_cash"].AsInt;
						if (msg != null && msg.Length > 0) {
								rateMsg = msg;
								showDefaultMsg = false;
						}
				}
				getBridgeClass ().CallStatic ("askForRating", rateMsg, showDefaultMsg);
		}

		/// <summary>
		/// Bridge callback with the user's choice. A "YES" with a server config grants rate_cash
		/// and rate_coins, and rate_success_msg appears 5 seconds later through Invoke by method
		/// name. The profile is saved in every case.
		/// </summary>
		public void rateResult(string msg) {
				profile.rating = msg;
				if (msg == "YES" && serverConfig != null) {
						int rateCoins = serverConfig ["rate_coins"].AsInt;
						int rateCash = serverConfig ["rate_cash"].AsInt;
						addCash (rateCash);
						addCoins (rateCoins);
						if (this.mainGame != null) {
								this.mainGame.OnCoinChanged ();
								this.mainGame.OnCashChanged ();
						}
						Invoke ("showRateResult", 5f);
				}

				saveGame ("rate");
		}

		void showRateResult() {
				string msg = serverConfig["rate_success_msg"];
				if (msg != null && msg.Length > 0) {
						UITool.showMessageBox (msg);
				}
		}

		/// <summary>
		/// Bridge replies mark their kind in a "__class__" field; this compares that field to type.
		/// </summary>
		public bool isJsonType(SimpleJSON.JSONClass o, string type) {
			SimpleJSON.JSONNode jtype = o ["__class__"];
			bool res = jtype.Value.Equals (type);
			return res;
		}

		/// <summary>
		/// A response code of 0 counts as success.
		/// </summary>
		private bool isSuccessResult(SimpleJSON.JSONClass jc) {
				return jc ["response"].AsInt == 0;
		}

		   public Dictionary<string, SKUDetail> SkuDetails
		   {
					get
					{
							return skuDetails;
					}
		   }

			/// <summary>
			/// Checked by purchase, which does nothing until setup has succeeded.
			/// </summary>
			public bool iabSetupSuccessed = false;
		public bool iabSetupFinished = false;

        /// <summary>
        /// Bridge callback for billing setup; on success it starts the inventory query.
        /// </summary>
        public void OnIabSetupFinished(string msg)
		{
			
			SimpleJSON.JSONClass jc = SimpleJSON.JSON.Parse(msg).AsObject;
			iabSetupFinished = true;
			iabSetupSuccessed = isSuccessResult (jc);
			flurryLogEvent ("iabSetup2", "uid", profile.UserId+"", "result", iabSetupSuccessed?"success":"failed");
			if (!iabSetupSuccessed) {
					flurryLogEvent ("iabSetupFailed2", "uid", profile.UserId+"", "reason", jc ["message"]);
			}
			if (iabSetupSuccessed)
			{
				queryInventory();
			}
        }

		/// <summary>
		/// queryingInventory is true from a queryInventory call until its reply;
		/// queryInventoryAgain asks for another query once that reply has been handled.
		/// </summary>
		private bool queryingInventory = false;
		private bool queryInventoryAgain = false;

		/// <summary>
		/// Android only. Builds a comma-separated list of the configured SKUs followed by the SKUs
		/// of server offers, such as "a,b,c", and asks the bridge for inventory.
		/// </summary>
		private void queryInventory()
		{
				logDebug ("queryInventory");
				if (!isAndroid ()) {
						return;
				}
				// Ⅰ. 自己在工程控制面板中配置的SKU
				bool first = true;
				string skuString = string.Empty;
				for (int i=0; i<Const.SKUS.Length; i++) {
					if (first) {
						first = false;
					} else {
						skuString += ",";
					}
					skuString += Const.SKUS [i];
				}
				// Ⅱ. 从服务器端发送回来的SKU信息
				if (specialOffers != null) {
					foreach (SpecialOffer offer in specialOffers) {
						if (offer.sku.Length == 0) {
							continue;
						}
						if (first) {
							first = false;
						} else {
							skuString += ",";
						}
						skuString += offer.sku;
					}
				}

				getBridgeClass ().CallStatic ("queryIabInventory", skuString);
				queryingInventory = true;
		}
		

        /// <summary>
        /// Bridge reply with SKU details and owned purchases; an IabResult reply ends here. Known
        /// SKUs get their title, description and price refreshed. New ones are created from the
        /// Const tables, with 0/0 yields for remove-ad products, or from a leading number in the
        /// title. Pending purchases are then processed, and the profile is saved if any were sent
        /// for consumption.
        /// </summary>
        public void OnIabQueryInventoryFinished(string msg)
        {
			queryingInventory = false;
			SimpleJSON.JSONClass jc = SimpleJSON.JSON.Parse(msg).AsObject;
			if (isJsonType (jc, "IabResult")) {
					// do not have any skus
					return;
			}
			SimpleJSON.JSONClass map = SimpleJSON.JSON.Parse(msg).AsObject;
			SimpleJSON.JSONClass skus = map["skus"].AsObject;
			foreach(SimpleJSON.JSONNode sku in skus.Childs) {
				string productId = sku["productId"].Value;
				
				string title = sku ["title"].Value;
				SKUDetail detail;
				if(skuDetails.TryGetValue(productId, out detail)) {
				} else {
					int coins = 0;
					int cash = 0;
					int skuIndex = Const.getSKUIndex(productId);
					if(skuIndex == -1) {
						if (productId.ToLower().Contains("removead")) { //remove ad
						}
						else { //unknown sku, may not happen
							//try to parse title, for debug
							try {
								// A title such as "500 Coins" yields 500, counted as cash when the
								// product id contains "cash". A title without a space or a leading
								// number makes Substring or Parse throw, and that SKU is skipped.
								int index = title.IndexOf(" ");
								int nTitle = int.Parse (title.Substring (0, index));
								if (productId.Contains ("cash")) {
										cash = nTitle;
								} else {
										coins = nTitle;
								}

							} catch (Exception e) {
								logError ("invalid sku title: "+productId+","+title+","+e.ToString ());
								continue;
							}
						}
					}
					else {
						coins = Const.SKU_COINS[skuIndex];
						cash = Const.SKU_CASH[skuIndex];
					}
					
					detail = new SKUDetail(productId, sku["price"].Value, coins, cash);
					skuDetails.Add(detail.sku, detail);
				}
				detail.title = title;
				detail.description = sku["description"].Value;
				detail.price = sku["price"].Value;
			}
			
			
			SimpleJSON.JSONNode purchases = map["purchases"];
			bool something = false;
			foreach(SimpleJSON.JSONNode purchaseNode in purchases.Childs) {
				SimpleJSON.JSONClass purchase = purchaseNode.AsObject;
				// processPurchase comes first in the expression, so every purchase is processed
				// even after one has returned true.
				something = processPurchase(purchase) || something;
			}
			if (something) {
				saveGame("iabQueryInventory");
			}
			if (queryInventoryAgain) {
				queryInventory();
			}
        }
		
		/// <summary>
		/// Returns null for an unknown SKU.
		/// </summary>
		public SKUDetail getSkuDetail(string sku)
		{
				SKUDetail productDetail = null;
				skuDetails.TryGetValue (sku, out productDetail);
				return productDetail;
		}
		
		public bool specialOfferPopuped = false;

        /// <summary>
        /// Accepts a purchase only when its package name equals a fixed value, its product id
        /// starts with that value, and its developer payload equals calcPayload for the product,
        /// the value purchase sends for this user.
        /// </summary>
        private bool verifyPayload(SimpleJSON.JSONClass purchase)
		{
			string originalJson = purchase["original_json"];
			
			SimpleJSON.JSONClass jsonObj = SimpleJSON.JSON.Parse(originalJson).AsObject;
			string packageName = jsonObj ["packageName"].Value;
			string productId = jsonObj ["productId"].Value;
			int purchaseState = jsonObj ["purchaseState"].AsInt;
			string developerPayload = jsonObj ["developerPayload"].Value;
			
			// check package name
			if(packageName != "com.bratator.coinrush") {
				return false;
			}
			
			//name prefix
			if(!productId.StartsWith("com.bratator.coinrush")) {
				return false;
			}
			
			// check payload
			string calcedPayload = calcPayload (productId);
			if (calcedPayload != developerPayload) {
				log("invalid payload");
				return false;
			}

			return true;
		}

        /// <summary>
        /// Bridge callback after the purchase UI. An IabResult means a cancel (message containing
        /// "cancel") or a failure, both logged; otherwise the purchase is verified and sent for
        /// consumption, and OnConsumed grants the rewards.
        /// </summary>
        public void OnIabPurchased(string msg)
		{
			SimpleJSON.JSONClass purchase = SimpleJSON.JSON.Parse(msg).AsObject;
			if (isJsonType (purchase, "IabResult")) {
					string message = purchase ["message"].Value;
					string sku = purchase ["productId"].Value;
					if (message.ToLower ().Contains ("cancel")) {
							logPurchase2 ("purchaseCanceled2", sku, string.Empty);
							logPurchaseToServer ("canceled", sku, string.Empty, string.Empty, string.Empty, purchase["orderId"].Value);
					} else {
							UITool.showMessageBox ("Purchase failed: " + message);
							string response = purchase ["response"].Value;
							logPurchase2 ("purchaseFailed2", sku, string.Empty, response, message);
							logPurchaseToServer ("failed1", sku, string.Empty, response, message, purchase["orderId"].Value);
					}
					return;
			}
			if (processPurchase (purchase)) {
					saveGame ("purchased");
			}
		}

		/// <summary>
		/// Returns true once a verified purchase has been sent to the bridge for consumption; a
		/// null purchase or a payload mismatch returns false.
		/// </summary>
		private bool processPurchase(SimpleJSON.JSONClass purchase)
		{
				if (purchase == null) {
						//probably a query
						return false;
				}
				string originalJson = purchase ["original_json"];
				SimpleJSON.JSONClass jsonObj = SimpleJSON.JSON.Parse (originalJson).AsObject;
				string sku = jsonObj ["productId"].Value;
				if (!verifyPayload (purchase)) {
					logPurchase2 ("purchaseFailed2", sku, string.Empty, "invalidPayload", "invalidPayload");
					logPurchaseToServer ("failed2", sku, string.Empty, "invalidPayload", "invalidPayload", jsonObj["orderId"].Value);
					return false;
				}

				logPurchase2 ("paid", sku, string.Empty);
				logPurchaseToServer ("paid", sku, string.Empty, string.Empty, string.Empty, jsonObj["orderId"].Value);
				getBridgeClass ().CallStatic ("consume", purchase.ToString ());
				return true;
		}

        /// <summary>
        /// Bridge callback after consumption, which grants the SKU's rewards. Unknown SKUs and
        /// order ids already in profile.orderIds are rejected and logged, so a repeated callback
        /// for the same order grants nothing.
        /// </summary>
        public void OnConsumed(string msg)
		{
			SimpleJSON.JSONClass purchaseData = SimpleJSON.JSON.Parse(msg).AsObject;
			if (isJsonType (purchaseData, "IabResult")) {
					logPurchase2 ("purchaseFailed2", purchaseData["productId"].Value, string.Empty, purchaseData["response"].Value, purchaseData["message"].Value);
					logPurchaseToServer ("failed3", purchaseData["productId"].Value, string.Empty, purchaseData["response"].Value, purchaseData["message"].Value, purchaseData["orderId"].Value);
				return;
			}
			string originalJson = purchaseData ["original_json"];
			SimpleJSON.JSONClass originalObj = SimpleJSON.JSON.Parse (originalJson).AsObject;
			string sku = originalObj ["productId"].Value;
			SKUDetail productDetail = getSkuDetail (sku);
			if (productDetail == null) {
					UITool.showMessageBox ("Purchase failed: error 1001");
					logPurchase2 ("purchaseFailed2", sku, string.Empty, "unknownSku", "unknownSku:"+sku);
					logPurchaseToServer ("failed4", sku, string.Empty, "unknownSku", "unknwonSku:"+sku, originalObj["orderId"]);
					return;
			} else {
					if (profile.orderIds.Contains (originalObj ["orderId"])) {
							logPurchase2 ("purchaseFailed2", sku, string.Empty, "usedOrderId", "usedOrderId:" + (string)originalObj ["orderId"]);
							logPurchaseToServer ("failed5", sku, string.Empty, "usedOrderId", "usedOrderId", originalObj["orderId"]);
							return;
					} else {
							if (productDetail.Coins > 0) {
									addCoins (productDetail.Coins);
									if (this._mainGame != null) {
											this._mainGame.OnCoinChanged ();
									}
							}
							if (productDetail.Cash > 0) {
									profile.Cash += productDetail.Cash;
									if (this._mainGame != null) {
											this._mainGame.OnCashChanged ();
									}
							}
							if (productDetail.type == "remove_ad") {
									profile.RemoveAdd = 1;
									if (this._mainGame != null) {
											this._mainGame.hideAd ();
									}
							}
							// Recording the order id blocks repeated grants. The "sku-" item is
							// what SpecialOffer.isExpired counts against an offer's limit, so the
							// following updateSpecialOffer can retire a bought offer.
							profile.orderIds.Add (originalObj ["orderId"]);
							++profile.buys;
							profile.addItem ("sku-" + sku);
							saveGame ("consumed");
							logPurchase2 ("purchaseSuccess2", sku, string.Empty);
							logPurchaseToServer ("consumed", sku, string.Empty, string.Empty, string.Empty, originalObj["orderId"]);
							flurryEndTimedEvent ("purchaseTime2", "sku", sku);
							if (productDetail.type == "remove_ad") {
									UITool.showMessageBox ("You have removed Ads successfully!");
							} else {
									UITool.showMessageBox ("You have bought " + productDetail.title + " successfully.");
							}
							updateSpecialOffer ();
					}
			}
		}

        /// <summary>
        /// MD5 of the UTF-8 text "UserId-sku" as 32 uppercase hex digits; BitConverter joins the
        /// byte pairs with hyphens, which are then removed.
        /// </summary>
        public string calcPayload(string sku)
		{
			string pl = profile.UserId + "-" + sku; 
			byte[] plData = Encoding.UTF8.GetBytes (pl);
			MD5 md5 = MD5.Create ();
			byte[] plHash = md5.ComputeHash (plData);
			return BitConverter.ToString (plHash).Replace ("-", string.Empty);
		}
		/// <summary>
		/// Created on first use on Android; off Android getBridgeClass returns null.
		/// </summary>
		private static AndroidJavaClass bridgeClass = null;
		public static AndroidJavaClass getBridgeClass()
		{
				if (!isAndroid ()) {
						return null;
				}
				if (bridgeClass == null) {
						bridgeClass = new AndroidJavaClass ("com.bratator.coinrush.Bridge");
				}
				return bridgeClass;
		}

		public void flurryLogEvent(string eventId, bool timed=false)
		{
			if (isAndroid())
				getBridgeClass().CallStatic("flurryLogEvent", eventId, timed);
		}

		public Dictionary<string, string> createLog()
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			if (profile!=null)
			{
				dict ["uid"] = profile.UserId + "";
				dict ["level"] = profile.Level + "";
			}
			return dict;
		}
		
		public void flurryLogEvent(string eventId, string key, string val, bool timed=false)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict[key] = val;
			flurryLogEvent (eventId, dict, timed);
		}

		public void flurryLogEvent(string eventId, string key, string val, string key2, string val2, bool timed=false)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict[key] = val;
			dict[key2] = val2;
			flurryLogEvent (eventId, dict, timed);
		}

		public void flurryLogEvent(string eventId, string key, string val, string key2, string val2, string key3, string val3, bool timed=false)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict[key] = val;
			dict[key2] = val2;
			dict [key3] = val3;
			flurryLogEvent(eventId, dict, timed);
		}

		public void flurryEndTimedEvent(string eventId)
		{
			if (isAndroid())
				getBridgeClass().CallStatic("flurryEndTimedEvent", eventId);
		}

		public void flurryEndTimedEvent(string eventId, Dictionary<string, string> dict)
		{
			if (isAndroid ())
				getBridgeClass ().CallStatic ("flurryEndTimedEvent", eventId, dict2str (dict));
		}
		
		public void flurryEndTimedEvent(string eventId, string key, string val)
		{
			if (isAndroid ()) {
				Dictionary<string, string> dict = new Dictionary<string, string> ();
				dict [key] = val;
				flurryEndTimedEvent (eventId, dict);
			}
		}
		
		public void flurryEndTimedEvent(string eventId, string key, string val, string key2, string val2)
		{
			if (isAndroid ()) {
				Dictionary<string, string> dict = new Dictionary<string, string> ();
				dict [key] = val;
				dict [key2] = val2;
				flurryEndTimedEvent (eventId, dict);
			}
		}

		/// <summary>
		/// Flattens the entries to "key,value,key,value" without escaping, in the dictionary's
		/// enumeration order; for example, sku x and uid 7 give "sku,x,uid,7".
		/// </summary>
		public static string dict2str(Dictionary<string, string> dict)
		{
			Dictionary<string, string>.Enumerator it = dict.GetEnumerator();
			StringWriter sw = new StringWriter();
			bool first = true;
			while(it.MoveNext())
			{
				if(!first){
					sw.Write(',');
				} else {
					first = false;
				}
				sw.Write(it.Current.Key);
				sw.Write(',');
				sw.Write(it.Current.Value);
			}
			return sw.ToString();
		}

		public void flurryLogEvent(string eventId, Dictionary<string, string> dict, bool timed=false) {
				if (isAndroid ()) {
						getBridgeClass ().CallStatic ("flurryLogEvent", eventId, dict2str (dict), timed);
				}
		}

		/// <summary>
		/// Android-only analytics event for a purchase step; errcode and message are added only
		/// when non-empty.
		/// </summary>
		void logPurchase2(string key, string sku, string entry, string errcode="", string message="")
		{
			if (isAndroid ()) {
					try {
							Dictionary<string, string> dict = new Dictionary<string, string> ();
							dict ["sku"] = sku;
							dict ["buys"] = "" + profile.buys;
							dict ["level"] = "" + profile.Level;
							dict ["uid"] = profile.UserId + "";
							dict ["entry"] = entry;
							if (errcode != string.Empty)
									dict ["errcode"] = errcode;
							if (message != string.Empty)
									dict ["message"] = message;
							flurryLogEvent (key, dict);
					} catch (Exception e) {
							logError (e.ToString ());
					}
			}
		}

		public void logCashToServer(string what, int amount)
		{
			Dictionary<string, string> p = createParameters ();
			p ["price"] = "" + amount;
			p ["what"] = what;
			logToServer ("use_cash", p);
		}

		/// <summary>
		/// Server-side purchase log in which state names the step reached.
		/// </summary>
		private void logPurchaseToServer(string state, string sku, string entry, string errcode="", string message="", string orderId="") {
			Dictionary<string, string> p = createParameters ();
			p ["sku"] = sku;
			p ["entry"] = entry;
			p ["state"] = state;
			p ["errcode"] = errcode;
			p ["message"] = message;
			p ["orderId"] = orderId;

			logToServer ("purchase", p);
		}

		private string purchaseNotSupport = "Google wallet is not available now. Please check your google wallet account.";

		public string chargeEntery = string.Empty;

        /// <summary>
        /// Android only, and only after billing setup has succeeded; starts a timed analytics event
        /// that OnConsumed ends. The bridge returns an empty string when the purchase flow starts
        /// and error text otherwise.
        /// </summary>
        public void purchase(string sku, string entry)
        {
			logDebug ("purchase: "+sku+","+entry);
			if (!isAndroid ())
					return;
			if (!iabSetupSuccessed)
					return;
			flurryLogEvent ("purchaseTime2", "sku", sku, true);
			logPurchase2 ("purchaseStart2", sku, entry);
			logPurchaseToServer ("start", sku, entry, string.Empty, string.Empty, string.Empty);
			string payload = calcPayload (sku);
			string ret = getBridgeClass ().CallStatic<string> ("purchase", sku, payload);
			if (ret != string.Empty) {
					UITool.showMessageBox ("Purchase failed: " + ret);
					logPurchase2 ("purchaseFailed2", sku, entry, "Unknown", "Unknown");
					logPurchaseToServer ("failed0", sku, entry, "error-1", ret, string.Empty);
			}
        }  
		
		/// <summary>
		/// Registers yields and prices from the Const tables, which are indexed together and so
		/// must have equal lengths.
		/// </summary>
		public void initSkuDetails()
		{
			for (int i=0; i<Const.SKUS.Length; i++)
			{
				SKUDetail detail = updateSKUDetail(Const.SKUS[i], Const.SKU_COINS[i], Const.SKU_CASH[i]);
				detail.price = Const.SKU_PRICES[i];
			}
		}

		#region singleton

		/// <summary>
		/// Static and shared by every Core; when a new server config arrives, entries are updated
		/// in place rather than replaced.
		/// </summary>
		private static Dictionary<string, SKUDetail> skuDetails = new Dictionary<string, SKUDetail>();

	    public static SKUDetail getOrCreateSkuDetail(string sku)
	    {
	        SKUDetail detail = null;
	        if(skuDetails.TryGetValue(sku, out detail))
	        {
	            return detail;
	        }
	        detail = new SKUDetail();
	        detail.sku = sku;
	        skuDetails[sku] = detail;
	        return detail;
	    }

	    /// <summary>
	    /// Sets the yields and recomputes the product type through updateYield.
	    /// </summary>
	    public static SKUDetail updateSKUDetail(string sku, int coins, int cash)
	    {
	        SKUDetail detail = getOrCreateSkuDetail(sku);
	        detail.updateYield(coins, cash);
	        return detail;
	    }

	    private static Core _instance = null;

		/// <summary>
		/// Price, display texts and yields of one product, with the type derived from the yields.
		/// </summary>
		public class SKUDetail
		{
				public const string TYPE_COIN = "coin";
				public const string TYPE_CASH = "cash";
				public const string TYPE_REMOVEAD = "remove_ad";

				public SKUDetail()
			{
				
			}

			public SKUDetail(string sku, string price, int coins, int cash)
			{
				this.sku = sku;
				this.price = price;
				updateYield(coins, cash);
			}

			public string sku;
			public string price;
			public string type;
			private int coins;
			private int cash;
			public string title;
			public string description;
			
			public int Coins
			{
				get
				{
					return coins;
				}
			}
			
			public int Cash
			{
				get
				{
					return cash;
				}
			}
			
			/// <summary>
			/// Zero coins and zero cash mean remove-ad. Any cash makes it a cash product even when
			/// coins are also set; otherwise it is a coin product.
			/// </summary>
			public void updateYield(int coins, int cash)
			{
				this.coins = coins;
				this.cash = cash;
				if (coins == 0 && cash == 0)
				{
					type = TYPE_REMOVEAD;
				}
				else if (cash != 0)
				{
					type = TYPE_CASH;
				}
				else
				{
					type = TYPE_COIN;
				}
			}
			
		}

		public delegate void WWWDelegate(WWW www);

		public delegate void VoidDelegate();

		/// <summary>
		/// Server-defined offer with a priority order, availability rules and three downloaded
		/// textures.
		/// </summary>
		public class SpecialOffer : IComparable
		{
			public string id;
			public string icon;
			public string msg;
			public int exp1, exp2;
			public DateTime time1;
			public DateTime time2;
			public long duration;
			public int priority;
			public string sku = string.Empty;
			public int limit = 1;
			public int yieldCoin = 0;
			public int yieldCash = 0;
			public string url = string.Empty;
			public string button;
			public bool showTimer = true;
			public int popupTimes = 1;
			
			public Texture icon_tex;
			public Texture msg_tex;
			public Texture btn_tex;
			
			private VoidDelegate dele;
			
			public SpecialOffer ()
			{
			}
			/// <summary>
			/// A missing sku or url becomes an empty string, so the Length checks in isExpired and
			/// loadServerConfig work.
			/// </summary>
			public void load(SimpleJSON.JSONClass j)
			{
					id = j ["id"];
					icon = j ["icon"];
					msg = j ["msg"];
					button = j ["button"];
					SimpleJSON.JSONArray exps = j ["exp"].AsArray;
					exp1 = exps[0].AsInt;
					exp2 = exps[1].AsInt;
					SimpleJSON.JSONArray times = j ["time"].AsArray;
					time1 = parseTime (times [0].AsArray);
					time2 = parseTime (times [1].AsArray);
					showTimer = j ["show_timer"].AsInt == 1;
				SimpleJSON.JSONArray durs = j ["duration"].AsArray;
				// Converts [days, hours, minutes, seconds] to seconds: [1,2,3,4] gives
				// ((1*24+2)*60+3)*60+4 = 93784.
				duration = ((durs [0].AsInt * 24 + durs [1].AsInt) * 60 + durs [2].AsInt) * 60 + durs [3].AsInt;
					priority = j ["priority"].AsInt;
				popupTimes = j ["popups"].AsInt;
				sku = j ["sku"];
				if (sku == null) {
					sku = string.Empty;
				}
				url = j ["url"];
				if (url == null) {
					url = string.Empty;
				}
				SimpleJSON.JSONArray yields = j ["yield"].AsArray;
				yieldCoin = yields [0].AsInt;
				yieldCash = yields [1].AsInt;
				limit = j ["limit"].AsInt;
			}

			/// <summary>
			/// The array is [year, month, day, hour, minute, second].
			/// </summary>
			private DateTime parseTime(SimpleJSON.JSONArray j) {
				return new DateTime(j[0].AsInt, j[1].AsInt, j[2].AsInt, j[3].AsInt, j[4].AsInt, j[5].AsInt);
			}
			
			/// <summary>
			/// Pickable when the player's Exp is within [exp1, exp2] inclusive, local time is
			/// within [time1, time2], and the offer is not expired.
			/// </summary>
			public bool canPick()
			{
					Profile profile = Core.Instance.Profile;
					if (profile.Exp < exp1 || profile.Exp > exp2)
					{
						return false;
					}
					DateTime now = DateTime.Now;
					if (now < time1 || now > time2)
					{
						return false;
					}
	                return !isExpired();
			}
			
			/// <summary>
			/// Expired when no time remains, when a SKU offer has been bought limit times, or when
			/// a link offer has been clicked limit times, counted through profile items.
			/// </summary>
			public bool isExpired()
			{
					Profile profile = Core.Instance.Profile;
					if (getRemainSeconds () <= 0) {
							return true;
					}
					if(sku.Length > 0)
					{
						int c = profile.getItemCount("sku-"+sku);
						if (c >= limit)
						{
							return true;
						}
					}
					else if (url.Length > 0)
					{
						int c = profile.getItemCount("click-"+id);
						if (c >= limit)
						{
							return true;
						}
					}
					return false;
			}
			
			/// <summary>
			/// Requests only the missing textures. Each callback calls d only once all three
			/// textures are present, so d runs once, after the last arrival; a failed download
			/// leaves its texture null and d uncalled.
			/// </summary>
			public void download(VoidDelegate d)
			{
					dele = d;
					if (icon_tex != null && msg_tex != null && btn_tex != null)
					{
							d();
							return;
					}
					if (icon_tex == null)
					{
							WWW www = new WWW ("http://game-server.example:58888/update/" + icon);
							Core.Instance.setWWWDelegate(www, onIcon);
					}
					if (msg_tex == null)
					{
							WWW www = new WWW ("http://game-server.example:58888/update/" + msg);
							Core.Instance.setWWWDelegate(www, onMsg);
					}
					if (btn_tex == null)
					{
							WWW www = new WWW ("http://game-server.example:58888/update/" + button);
							Core.Instance.setWWWDelegate(www, onBtn);
					}
			}

			private void onBtn(WWW www)
			{
					Core.logDebug("onBtn: "+www.error);
					if (www.isDone)
					{
							if (www.error == null || www.error.Length == 0)
							{
									btn_tex = www.texture;
									if (icon_tex != null && msg_tex != null && btn_tex != null)
									{
									dele();
									return;
									}
							}
					}
			}

			private void onIcon(WWW www)
			{
					Core.logDebug("onIcon: "+www.error);
					if (www.isDone)
					{
							if (www.error == null || www.error.Length == 0)
							{
									icon_tex = www.texture;
									if (icon_tex != null && msg_tex != null && btn_tex != null)
									{
										dele();
										return;
									}
							}
					}
			}
			
			private void onMsg(WWW www)
			{
					Core.logDebug("onMsg: "+www.error);
					if (www.isDone)
					{
							if (www.error == null || www.error.Length == 0)
							{
									msg_tex = www.texture;
									if (icon_tex != null && msg_tex != null && btn_tex != null)
									{
										dele();
										return;
									}
							}
					}
			}

			/// <summary>
			/// The clock is clamped to at least the last save time, so setting it back before then
			/// cannot extend the offer. The result is the duration minus the time since the start
			/// recorded in profile.offerTimes, or the full duration if none is recorded; a duration
			/// of 3600 started at 1000, with now at 1600, gives 3000.
			/// </summary>
			public int getRemainSeconds()
			{
					Profile profile = Core.Instance.Profile;
					long now = Core.getTimeSeconds();
                    if (now < profile.saveTime)
                    {
                        now = profile.saveTime;
                    }
					long startTime = 0L;
					long dura = duration;
					if (profile.offerTimes.TryGetValue (id, out startTime))
					{
							dura = duration - (now - startTime);
					}
					return (int)(dura);
			}

			/// <summary>
			/// Reverse priority order: higher priority sorts first, and equal priorities compare as
			/// 0.
			/// </summary>
			public int CompareTo (object obj)
			{
					SpecialOffer other = (SpecialOffer)obj;
					if (priority == other.priority)
					{
						return 0;
					}
					if (priority < other.priority)
					{
						return 1;
					}
					return -1;
			}
		}
		
		/// <summary>
		/// Creates a persistent GameObject holding Core on first access; AddComponent runs Awake,
		/// and so init, before _instance is assigned.
		/// </summary>
		public static Core Instance
		{
			get 
			{ 
                if (_instance == null)
				{
                    GameObject obj = new GameObject();
					_instance = obj.AddComponent<Core>();
					obj.name = "core-singleton";
					DontDestroyOnLoad(obj);
				}
				return _instance;
			}
		}
		#endregion
		
		public delegate void PopSceneDelegate();

		/// <summary>
		/// Stack of callbacks for scenes opened with pushScene.
		/// </summary>
		private List<PopSceneDelegate> onPops = new List<PopSceneDelegate>();
		private string prevScene = string.Empty;
		public string sceneMessage = string.Empty;

		public string PrevScene {
			get {
				return prevScene;
			}
		}

		/// <summary>
		/// Loads the scene on top of the loaded ones; popScene later calls onPop.
		/// </summary>
		public void pushScene(string name, PopSceneDelegate onPop)
		{
			onPops.Add (onPop);
			Application.LoadLevelAdditive(name);
		}

		/// <summary>
		/// Calls the most recent pushScene callback; with an empty stack the indexer throws.
		/// </summary>
		public void popScene()
		{
			int n = onPops.Count;
			PopSceneDelegate d = onPops [n - 1];
			onPops.RemoveAt (n - 1);
			d ();
		}

		/// <summary>
		/// Stores prevScene and sceneMessage for the new scene to read, then loads it in place of
		/// the loaded scenes.
		/// </summary>
		public void replaceScene(string newscene, string oldscene, string message)
		{
			prevScene = oldscene;
			sceneMessage = message;
			Application.LoadLevel(newscene);
		}
}
