using UnityEngine;

/// <summary>
/// Fixed game tables. The SKU tables and the coin drag amount are not readonly because Core
/// replaces them with the server config's values.
/// </summary>
public static class Const {
	// Stages, in the order of the stage list; the list's last item ("coming soon") is not a stage.
	public const int LEVEL_COUNT = 4;
	public static readonly string[] LEVEL_NAMES = {"las_vegas", "china", "egypt", "japan"};
	
	/// <summary>
	/// Index of a stage by name, or -1 for anything else (the "coming soon" item).
	/// </summary>
	public static int GetLevelIndex(string name){
		for (int i=0; i<LEVEL_COUNT; i++){
			if (LEVEL_NAMES[i] == name){
				return i;
			}
		}
		return -1;
	}
	
	public const string SAVE_FILENAME = "coinrush.sav";
	public const string BACKUP_FILENAME = "coinrush.bak";
	public const string TEMP_SAVE_FILENAME = "coinrush.tmp";
	
	// Store rows in display order: cash packs, coin packs, then ad removal. A fifth dot-separated
	// part carries the badges read by ChargeScene: "h" hot, then "d" deal, then the extra number.
	public static string[] SKUS = {
		"com.bratator.coinrush.cash20",
		"com.bratator.coinrush.cash110.h",
		"com.bratator.coinrush.cash240.d20",
		"com.bratator.coinrush.cash650.hd30",
		"com.bratator.coinrush.coin50",
		"com.bratator.coinrush.coin300.h",
		"com.bratator.coinrush.coin650.d10",
		"com.bratator.coinrush.coin1400.hd20",
		"com.bratator.coinrush.removead"
	};
	public static int[] SKU_COINS = {0, 0, 0, 0, 50, 300, 650, 1400, 0};
	public static int[] SKU_CASH = {20, 110, 240, 650, 0, 0, 0, 0, 0};
	public static string[] SKU_PRICES = {"$0.99", "$4.99", "$9.99", "$24.99", "$0.99", "$4.99", "$9.99", "$19.99", "$1.99"};
	
	// Scroll position of the first coin pack when the store opens for coins.
	public static float CHARGE_SCENE_COIN_DRAG_AMOUNT = 0.6f;
	
	/// <summary>
	/// Index of a SKU id in SKUS, or -1 when unknown.
	/// </summary>
	public static int getSKUIndex(string sku){
		for (int i=0; i<SKUS.Length; i++){
			if (SKUS[i] == sku){
				return i;
			}
		}
		return -1;
	}
	
	// Shake points needed for shake level 1, 2, 3; the last is also the meter's cap.
	public static readonly int[] SHAKE_LEVELS = {30, 60, 100};
	// Push strength of shake level 1, 2, 3 (indexed by level - 1).
	public static readonly float[] SHAKE_STRNGTH = {1.0f, 1.5f, 2.0f};
	
	// Chance of a special coin after a wave, by the wave's coin total (larger waves use the last
	// entry), and the extra chance per level of buff 9.
	public static readonly float[] SC_PROBABILITY = {
		0f, 0f, 0f, 0.02f, 0.04f, 0.06f, 0.08f, 0.10f,
		0.13f, 0.16f, 0.20f, 0.24f, 0.28f, 0.32f, 0.36f, 0.40f
	};
	public static readonly float[] SC_PROBABILITY_BUFF = {
		0f, 0f, 0f, 0.004f, 0.008f, 0.012f, 0.016f, 0.02f,
		0.02f, 0.02f, 0.02f, 0.02f, 0.02f, 0.02f, 0.02f, 0.02f
	};
	
	// Counter slots: 0 prizes, 1 collections, 2..7 boxes and keys (see Config). A slot only counts
	// while fewer than this many of its kind are on the table.
	public static readonly int[] COUNTER_NUMBERS = {2, 1, 1, 1, 1, 1, 1, 1};
	
	// Seconds without a falling coin that end a wave.
	public const float CONTINOUSE_TIME = 1.5f;
}
