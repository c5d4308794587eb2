using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sprite, level, counter and special-coin tables. load() builds them once from Core.init.
/// </summary>
public class Config {
	[System.Flags]
	public enum SpriteType {
		COIN = 1,
		SPECIAL_COIN = 2,
		PRIZE = 4,
		COLLECTION = 8,
		BOX = 16,			// treasure boxes and keys; keys are the names ending in "_key"
		COMBO = 32,
		TROPHY = 64,		// its spring ring is removed after four seconds
		SC_AND_PRIZE = SPECIAL_COIN | PRIZE
	}
	
	/// <summary>
	/// scene means: stage index for COLLECTION and COMBO, buff index for PRIZE, counter slot for
	/// BOX, randomSC index for SPECIAL_COIN. coin and exp are paid when collected, shake when it
	/// falls off the side.
	/// </summary>
	public class SpriteData {
		public readonly string name;
		public readonly int scene;
		public readonly int coin;
		public readonly int exp;
		public readonly int shake;
		public readonly SpriteType type;
		
		public SpriteData(string name, int scene, int coin, int exp, int shake, SpriteType type){
			this.name = name;
			this.scene = scene;
			this.coin = coin;
			this.exp = exp;
			this.shake = shake;
			this.type = type;
		}
		
		// True when any of the given flags is set.
		public bool isType(SpriteType t){
			return (type & t) != 0;
		}
	}
	
	/// <summary>
	/// exp is the total at which the level ends; bonus is given on reaching the level: a coin
	/// skill number (3..7) or, when negative, a raise of the coin limit.
	/// </summary>
	public class LevelData {
		public readonly int exp;
		public readonly int bonus;
		
		public LevelData(int exp, int bonus){
			this.exp = exp;
			this.bonus = bonus;
		}
	}
	
	// {exp at level end, bonus} for levels 1..40; level 1's bonus is never given.
	private static readonly int[,] LEVELS = {
		{100, 0}, {250, 3}, {450, 4}, {700, -5}, {1000, 5},
		{1350, 6}, {1750, -5}, {2200, 7}, {2700, 3}, {3250, -5},
		{3850, 4}, {4500, 5}, {5200, -5}, {5950, 6}, {6750, 7},
		{7600, -5}, {8500, 3}, {9450, 4}, {10450, -5}, {11500, 5},
		{12600, 6}, {13750, -5}, {14950, 7}, {16200, 3}, {17500, -5},
		{18850, 4}, {20250, 5}, {21700, -5}, {23200, 6}, {24750, 7},
		{26350, -5}, {28000, 3}, {29700, 4}, {31450, -5}, {33250, 5},
		{35100, 6}, {37000, -5}, {38950, 7}, {40950, 3}, {43000, -5}
	};
	
	// {min level, max level, stage (-1 any), then falls needed per counter slot 0..7:
	//  prize, collection, golden_tb, silver_tb, bronze_tb, golden_key, silver_key, bronze_key}
	private static readonly int[][] COUNTERS = {
		new int[] {1, 5, 0,    120, 150, 700, 400, 220, 600, 350, 180},
		new int[] {6, 15, 0,   110, 140, 650, 380, 200, 550, 320, 160},
		new int[] {16, 999, 0, 100, 130, 600, 350, 180, 500, 300, 150},
		new int[] {1, 15, 1,   110, 150, 650, 380, 200, 550, 320, 160},
		new int[] {16, 999, 1, 100, 140, 600, 350, 180, 500, 300, 150},
		new int[] {1, 15, 2,   100, 160, 600, 350, 180, 500, 300, 150},
		new int[] {16, 999, 2,  90, 150, 550, 320, 170, 450, 280, 140},
		new int[] {1, 15, 3,    90, 170, 550, 320, 170, 450, 280, 140},
		new int[] {16, 999, 3,  80, 160, 500, 300, 160, 400, 260, 130}
	};
	
	// {min level, max level, stage (-1 any), then weights of special coin 0..4 (coin3..coin7)}
	private static readonly int[][] SC_WAVE = {
		new int[] {1, 3, -1,   40, 30, 20, 10, 0},
		new int[] {4, 999, -1, 30, 25, 20, 15, 10}
	};
	// Gifts (coin7's skill) never give another coin7.
	private static readonly int[][] SC_GIFT = {
		new int[] {1, 999, -1, 30, 30, 20, 20, 0}
	};
	
	private List<SpriteData> sprites = new List<SpriteData>();
	private Dictionary<string, SpriteData> spriteMap = new Dictionary<string, SpriteData>();
	private List<SpriteData> specialCoins = new List<SpriteData>();
	private List<LevelData> levels = new List<LevelData>();
	
	public Config(){
	}
	
	public List<SpriteData> SpecialCoins{
		get{
			return specialCoins;
		}
	}
	
	public void load(){
		sprites.Clear();
		spriteMap.Clear();
		levels.Clear();
		
		const SpriteType SC = SpriteType.SPECIAL_COIN;
		const SpriteType PT = SpriteType.PRIZE | SpriteType.TROPHY;
		const SpriteType BT = SpriteType.BOX | SpriteType.TROPHY;
		
		// normal coins; coin2 is the platinum coin a coin1 may turn into
		add("coin1", 0, 1, 1, 1, SpriteType.COIN);
		add("coin2", 0, 3, 2, 2, SpriteType.COIN);
		
		// special coins: coin3 double, coin4 shower, coin5 walls, coin6 rush, coin7 gift coins
		add("coin3", 0, 5, 5, 3, SC);
		add("coin4", 1, 5, 5, 3, SC);
		add("coin5", 2, 5, 5, 3, SC);
		add("coin6", 3, 5, 5, 3, SC);
		add("coin7", 4, 5, 5, 3, SC);
		
		// combo pieces, one a stage
		for (int i=0; i<Const.LEVEL_COUNT; i++){
			add("combo"+(i+1), i, 30, 20, 10, SpriteType.COMBO);
		}
		
		// prizes, scene = buff index, in PrizeList's description order
		string[] prizes = {
			"p_coffee",		// 0 coin regenerates faster
			"p_pearl",		// 1 coin regeneration limit
			"p_crystal",	// 2 platinum coin more often
			"p_helmet",		// 3 walls stay up longer
			"p_mirror",		// 4 double coin time
			"p_umbrella",	// 5 shower gives more coins
			"p_phone",		// 6 shake bar fills faster
			"p_guitar",		// 7 combo bar fills faster
			"p_rocket",		// 8 rush coin time
			"p_aladdin",	// 9 special coins more often
			"p_piggy",		// 10 special coins give more coins
			"p_book",		// 11 more XP
			"p_clover"		// 12 prize chance after combo
		};
		for (int i=0; i<prizes.Length; i++){
			add(prizes[i], i, 0, 10, 5, PT);
		}
		
		// boxes and keys, scene = counter slot
		add("golden_tb", 2, 0, 10, 8, BT);
		add("silver_tb", 3, 0, 8, 6, BT);
		add("bronze_tb", 4, 0, 6, 5, BT);
		add("golden_key", 5, 0, 5, 4, BT);
		add("silver_key", 6, 0, 4, 3, BT);
		add("bronze_key", 7, 0, 3, 2, BT);
		
		// collection pieces, ten a stage, scene = stage
		string[] prefixes = {"lv", "cn", "eg", "jp"};
		for (int s=0; s<Const.LEVEL_COUNT; s++){
			for (int i=1; i<=10; i++){
				add(prefixes[s]+"_col"+i, s, 0, 15, 5, SpriteType.COLLECTION);
			}
		}
		
		specialCoins = getSpritesByType(SpriteType.SPECIAL_COIN);
		
		for (int i=0; i<LEVELS.GetLength(0); i++){
			levels.Add(new LevelData(LEVELS[i, 0], LEVELS[i, 1]));
		}
	}
	
	private void add(string name, int scene, int coin, int exp, int shake, SpriteType type){
		SpriteData sd = new SpriteData(name, scene, coin, exp, shake, type);
		sprites.Add(sd);
		spriteMap[name] = sd;
	}
	
	/// <summary>
	/// Sprites having any of the given flags, in table order.
	/// </summary>
	public List<SpriteData> getSpritesByType(SpriteType type){
		List<SpriteData> ret = new List<SpriteData>();
		foreach (SpriteData sd in sprites){
			if (sd.isType(type)){
				ret.Add(sd);
			}
		}
		return ret;
	}
	
	// null for an unknown name
	public SpriteData getSprite(string name){
		SpriteData sd = null;
		spriteMap.TryGetValue(name, out sd);
		return sd;
	}
	
	public int getMaxLevel(){
		return levels.Count;
	}
	
	// level is 1-based
	public LevelData getLevel(int level){
		level = Mathf.Clamp(level, 1, levels.Count);
		return levels[level - 1];
	}
	
	/// <summary>
	/// The level for an exp total: the first level whose end is above it, at most the max level.
	/// </summary>
	public int calcLevel(int exp){
		for (int i=0; i<levels.Count; i++){
			if (exp < levels[i].exp){
				return i + 1;
			}
		}
		return levels.Count;
	}
	
	private static int[] findRow(int[][] rows, int level, int scene){
		foreach (int[] row in rows){
			if (level >= row[0] && level <= row[1] && (row[2] == -1 || row[2] == scene)){
				return row;
			}
		}
		return rows[rows.Length - 1];
	}
	
	/// <summary>
	/// The counter row for a level and stage; Core reads slot i at index i+3.
	/// </summary>
	public int[] getCounters(int level, int scene){
		return findRow(COUNTERS, level, scene);
	}
	
	/// <summary>
	/// Weighted pick of a special coin's scene index, from the gift table when gift is true
	/// (coin7's skill) and from the wave table otherwise.
	/// </summary>
	public int randomSC(int level, int sceneId, bool gift){
		int[] row = findRow(gift ? SC_GIFT : SC_WAVE, level, sceneId);
		int total = 0;
		for (int i=3; i<row.Length; i++){
			total += row[i];
		}
		int r = UnityEngine.Random.Range(0, total);
		for (int i=3; i<row.Length; i++){
			r -= row[i];
			if (r < 0){
				return i - 3;
			}
		}
		return 0;
	}
}
