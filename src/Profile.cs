/*
 * Holds the player's saved state: currencies, level, settings, item inventory, per-stage table
 * sprites, purchase records and offer times. Save writes it as one ordered stream and Load reads
 * it back. Load accepts older streams by checking the stored version before each field added
 * later, keeping defaults otherwise, so both must handle the same fields in the same order. Each
 * returns a trail of letters showing how far it got, and catches exceptions into that trail
 * instead of throwing. Coins, cash, experience, level and the ad flag sit in SafeInt wrappers,
 * which store each value XORed with a random mask.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

public class Profile {
	/// <summary>
	/// Written first by Save; Load compares the stored number against thresholds to decide which
	/// fields are present.
	/// </summary>
	public static int version = 14;
	
	public bool isNewGame = true;

	public int buys = 0;
	
	public string rating = string.Empty;
	public bool firstTBox = true;
	public bool firstKey = true;
	public bool enableVibration = true;
	public bool enableSound = true;
	public bool enableNotification = true;
	public int coinLimit = 50;
	
	public HashSet<string> orderIds = new HashSet<string>();
	private string userId2 = string.Empty;
	
	public int scene = 0;
	public int inScene = 0;
	public float shakePoint = 30.0f;
	public float comboPoint = 500.0f;
	public int maxCombo = 0;
	
	private SafeInt removeAdd = new SafeInt(0);
	private SafeInt coins = new SafeInt(100);
	private SafeInt cash = new SafeInt(10);
	private SafeInt exp = new SafeInt(0);
	private SafeInt level = new SafeInt(1);
	/// <summary>
	/// Its length sets how many ints Save writes and Load reads at this point in the stream.
	/// </summary>
	public int[] counters = new int[8];
	private Dictionary<string, int> inventory = new Dictionary<string, int>();
	
	public StageInfo[] stages;
	
	public Dictionary<string, long> offerTimes = new Dictionary<string, long>();
	
	public long saveTime = 0;
	
	public Profile(){
		stages = new StageInfo[Const.LEVEL_COUNT];
		for (int i=0; i<stages.Length; i++){
			stages[i] = new StageInfo();
		}
		// A new profile starts with only the first stage unlocked and one of each key.
		stages[0].unlocked = true;
		
		inventory["golden_key"] = 1;
		inventory["silver_key"] = 1;
		inventory["bronze_key"] = 1;
	}
	
	public string UserId{
		get{
			// The id is created on first read and then kept, so Save always writes a non-empty id.
			if (userId2.Length == 0){
				userId2 = Core.CreateUUID();
			}
			return userId2;
		}
	}
	
	public int RemoveAdd{
		get{
			return removeAdd.get();
		}
		set{
			removeAdd.set(value);
		}
	}
	
	public int Coins{
		get{
			return coins.get();
		}
		set{
			coins.set(value);
		}
	}
	
	public int Cash{
		get{
			return cash.get();
		}
		set{
			cash.set(value);
		}
	}
	
	public int Exp{
		get{
			return exp.get();
		}
		set{
			exp.set(value);
		}
	}
	
	public int Level{
		get{
			return level.get();
		}
		set{
			level.set(value);
		}
	}
	
	/// <summary>
	/// Colour variants use "name-color" keys; for example ("p_pearl", 2) gives "p_pearl-2", while
	/// -1 leaves the bare name.
	/// </summary>
	private static string getItemKey(string name, int colorIndex = -1){
		if (colorIndex != -1){
			name = name +"-"+colorIndex;
		}
		return name;
	}
	
	public int getItemCount(string key, int colorIndex = -1){
		key = getItemKey(key, colorIndex);
		int count = 0;
		// A missing key counts as 0.
		if (inventory.TryGetValue(key, out count)){
			return count;
		}
		return 0;
	}
	
	public void addItem(Config.SpriteData item, int colorIndex = -1, int n = 1){
		addItem(item.name, colorIndex, n);
	}
	
	public void addItem(string item_name, int colorIndex = -1, int n = 1){
		string key = getItemKey(item_name, colorIndex);
		// The key is already built, so getItemCount is called without a colour to avoid appending
		// it twice.
		int count = getItemCount(key);
		inventory[key] = count + n;
	}
	
	public void removeItem(string name, int colorIndex = -1, int n = 1){
		name = getItemKey(name, colorIndex);
		int count = getItemCount(name);
		inventory[name] = count - n;
	}
	
	////////////////io operation//////////////
	
	public class SpriteInfo{
		public string name;
		public Vector3 position;
		public Quaternion rotation;
		public int colorIndex;
		public bool isOnTable;
		
		public void Load(IOUtil.LoadStream ls, int version){
			name = ls.readString();
			
			position = ls.readVector3();
			
			// Rotation is stored in x, y, w, z order, and Save writes the same order, so the two
			// must change together.
			rotation.x = ls.readFloat();
			rotation.y = ls.readFloat();
			rotation.w = ls.readFloat();
			rotation.z = ls.readFloat();
			
			colorIndex = ls.readInt();
			
			// Saves older than 8 have no isOnTable field.
			if (version >= 8){
				// Any value other than 1 reads as false.
				isOnTable = ls.readInt() == 1;
			}
			
			if (version <= 10){//transfer from old game
				// Positions from saves of version 10 or earlier are multiplied by 4 on load.
				position = position * 4;	
			}
		}
		
		public void Save(IOUtil.SaveStream ss){
			ss.writeString(name);
			ss.writeVector3(position);
			
			ss.writeFloat(rotation.x);
			ss.writeFloat(rotation.y);
			ss.writeFloat(rotation.w);
			ss.writeFloat(rotation.z);
			
			ss.writeInt(colorIndex);
			
			ss.writeInt(isOnTable ? 1: 0);
		}
	}
	public class StageInfo{
		public List<SpriteInfo> sprites;
		public bool unlocked = false;
		
		public void Save(IOUtil.SaveStream ss){
			//unlocked
			ss.writeInt(unlocked ? 1: 0);
			
			//sprites
			if (sprites == null){
				// -1 marks a stage with no sprite list, kept distinct from an empty list, which is
				// written as 0.
				ss.writeInt(-1);
			}
			else{
				// Null entries are neither counted nor written, so the count matches the records
				// that follow.
				int n = 0;
				foreach (SpriteInfo si in sprites){
					if (si != null){
						n++;
					}
				}
				ss.writeInt(n);
				
				foreach (SpriteInfo si in sprites){
					if (si != null){
						si.Save(ss);
					}
				}
			}
		}
		
		public void Load(IOUtil.LoadStream ls, int version){
			//unlocked
			unlocked = ls.readInt() == 0 ? false : true;
			
			//sprites
			int n = ls.readInt();
			// A negative count leaves sprites as it was.
			if (n >= 0){
				sprites = new List<SpriteInfo>();
				while (n -- > 0){
					SpriteInfo si = new SpriteInfo();
					si.Load(ls, version);
					sprites.Add(si);
				}
			}
		}
	}
	
	public string Save(IOUtil.SaveStream ss){
		// Each letter marks a finished group of writes, so the returned string shows where a
		// failure happened.
		string message = "A";
		try{
			ss.writeInt(version);
			message += "B";
			
			ss.writeInt(coinLimit);
			ss.writeInt(coins.get());
			ss.writeInt(cash.get());
			ss.writeInt(exp.get());
			ss.writeInt(level.get());
			message += "C";
			
			ss.writeInt(scene);
			ss.writeInt(inScene);
			message += "D";
			
			ss.writeFloat(shakePoint);
			ss.writeFloat(comboPoint);
			ss.writeInt(maxCombo);
			message += "E";
			
			for (int i=0; i<counters.Length; i++){
				ss.writeInt(counters[i]);
			}
			message += "F";
			
			ss.writeInt(inventory.Count);
			foreach (KeyValuePair<string, int> pair in inventory){
				ss.writeString(pair.Key);
				ss.writeInt(pair.Value);
			}
			message += "G("+inventory.Count +")";
			
			ss.writeInt(stages.Length);
			int index = 0;
			foreach (StageInfo si in stages){
				if (si == null){
					message += "*(" + index +")";	
				}
				si.Save(ss);
				index ++;
			}
			message += "H";
			
			// saveTime never moves backwards, even if the clock reads earlier than the last save.
			saveTime = System.Math.Max((long)Core.getTimeSeconds(), saveTime);
			ss.writeLong(saveTime);
			message += "I";
			
			ss.writeInt(removeAdd.get());
			ss.writeInt(buys);
			ss.writeInt(enableSound ? 1: 0);
			ss.writeInt(enableNotification ? 1 : 0);
			message += "J";
			
			ss.writeString(rating);
			ss.writeInt(firstTBox ? 1: 0);
			ss.writeInt(firstKey ? 1: 0);
			ss.writeInt(enableVibration ? 1: 0);
			message += "K";
			
			ss.writeInt(orderIds.Count);
			foreach (string orderId in orderIds){
				ss.writeString(orderId);
			}
			message += "L";
			
			ss.writeString(UserId);
			message += "M";
			
			ss.writeInt(offerTimes.Count);
			foreach (KeyValuePair<string, long> pair in offerTimes){
				ss.writeString(pair.Key);
				ss.writeLong(pair.Value);
			}
			message += "N";
			
			Dictionary<string, Core.SKUDetail> dict = Core.Instance.SkuDetails;
			ss.writeInt(dict.Count);
			foreach (KeyValuePair<string, Core.SKUDetail> pair in dict){
				ss.writeString(pair.Key);
				ss.writeInt(pair.Value.Coins);
				ss.writeInt(pair.Value.Cash);
			}
			message += "O";
		}catch (System.Exception e){
			// The exception is not rethrown; the caller sees it only in the returned text, which
			// ends with Q either way.
			message += "P(" + e.StackTrace + ")";
		}
		message += "Q";
		
		return message;
	}
	
	public string Load(IOUtil.LoadStream ls){
		string message = "[";
		try{
			int version = ls.readInt();
			message += "A" + version;
			// For version 1 or lower every field keeps its default, and isNewGame stays true.
			if (version <= 1){
				return message + "]";
			}
				
			coinLimit = ls.readInt();
			if (version < 14){
				// Saves older than version 14 get 10 added to the coin limit.
				coinLimit += 10;
			}
			message += "B";
			
			coins.set(ls.readInt());
			cash.set(ls.readInt());
			exp.set(ls.readInt());
			level.set(ls.readInt());
			message += "C";
			
			scene = ls.readInt();
			inScene = ls.readInt();
			message += "D";
			
			shakePoint = ls.readFloat();
			comboPoint = ls.readFloat();
			maxCombo = ls.readInt();
			message += "E";
			
			for (int i=0; i<counters.Length; i++){
				counters[i] = ls.readInt();
			}
			message += "F" + counters.Length;
			
			inventory.Clear();
			int n = ls.readInt();
			while (n -- > 0){
				// Inventory is replaced, not merged; a duplicate key in the stream makes Add
				// throw, which ends the load.
				inventory.Add(ls.readString(), ls.readInt());
			}
			message += "G" + n;
			
			n = ls.readInt();
			for (int i=0; i<n; i++){
				stages[i].Load(ls, (int)version);
			}
			message += "H" + n;
			
			// Stages beyond the stored count are reset to fresh, locked stages.
			for (int i=n; i<Const.LEVEL_COUNT; i++){
				stages[i] = new StageInfo();
			}
			message += "I";
			
			saveTime = ls.readLong();
			message += "J";
			
			//new variable
			int userId = 0;
			if (version >= 3){
				// Versions 3 to 10 store a numeric user id before the ad flag; it is turned into a
				// string further down.
				if (version < 11){
					userId = ls.readInt();
				}
				removeAdd.set(ls.readInt());
			}
			message += "K";
			
			if (version >= 4){
				buys = ls.readInt();
			}
			message += "L";
			
			if (version >= 5){
				enableSound = ls.readInt() == 1;
				enableNotification = ls.readInt() == 1;
			}
			message += "M";
			
			if (version >= 6){
				rating = ls.readString();
			}
			message += "N";
			
			if (version >= 7){
				firstTBox = ls.readInt() == 1;
				firstKey = ls.readInt() == 1;
			}
			message += "O";
			
			if (version >= 9){
				enableVibration = ls.readInt() == 1;
			}
			message += "P";
			
			if (version >= 10){
				int n2 = ls.readInt();
				orderIds.Clear();
				for (int i=0; i<n2; i++){
					orderIds.Add(ls.readString());
				}
			}
			message += "Q";
			
			if (version >= 11){
				userId2 = ls.readString();
			}else{
				userId2 = string.Empty + userId;
			}
			message += "R(" + userId2 + ")";
			
			if (version >= 12){
				offerTimes.Clear();
				int n2 = ls.readInt();
				for (int i=0; i<n2; i++){
					string key = ls.readString();
					long time = ls.readLong();
					offerTimes[key] = time;
				}
			}
			message += "S";
			
			if (version >= 13){
				int n3 = ls.readInt();
				for (int i=0; i<n3; i++){
					string key = ls.readString();
					int skuCoins = ls.readInt();
					int skuCash = ls.readInt();
					Core.updateSKUDetail(key, skuCoins, skuCash);
				}
				
			}
			message += "T";
			
			// Only a load that reaches this point clears isNewGame. A failed read keeps the fields
			// read so far and leaves later ones as they were.
			isNewGame = false;

		
		}catch (System.Exception e){
			message += "U(" + e.StackTrace + ")";
		}
		message += "V]";
		return message;
	}
	
	/////saftfy int
	private class SafeInt{
		public static System.Random random;
		static SafeInt(){
			// All SafeInt instances share this generator, seeded from the current second.
			random = new System.Random((int)System.DateTime.Now.Second);
		}
		private int mask;
		private byte[] data = new byte[10];
		public SafeInt(int i){
			// Each instance draws its own mask from the shared generator.
			mask = (int)(random.Next() % 0x87654321L + 0x12345678L); 
			
			this.set(i);
		}
	
		public void set(int i){
			// The masked value is split over bytes 9, 5, 2 and 7, and the other bytes get new
			// random filler on every set. get reassembles those four bytes and XORs with the mask
			// again.
			i ^= mask;
			data[9] = (byte)((i >> 24) & 0xFF);
			data[5] = (byte)((i >> 16) & 0xFF);
			data[2] = (byte)((i >> 8 ) & 0xFF);
			data[7] = (byte)((i      ) & 0xFF);
			
			int j = random.Next();
			data[0] = (byte)((j >> 24) & 0xFF);
			data[4] = (byte)((j >> 16) & 0xFF);
			data[3] = (byte)((j >> 12) & 0xFF);
			data[1] = (byte)((j >> 8 ) & 0xFF);
			data[6] = (byte)((j >> 20) & 0xFF);
			data[8] = (byte)((j >> 4 ) & 0xFF);
		}
		public int get(){
			int k = data[7];
			k |= (data[2] << 8);
			k |= (data[5] << 16);
			k |= (data[9] << 24);
			return k ^ mask;
		}
	}

}
