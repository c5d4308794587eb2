/*
 * Holds the owning PrizeList and this row's index, both set by PrizeList.Start.
 */
using UnityEngine;

public class PrizeListItem : MonoBehaviour {
	private PrizeList list;
	private int index = -1;
	
	public int Index{
		set{
			index = value;
		}
	}
	
	public PrizeList PrizeList{
		get{
			return list;
		}
		set{
			list = value;
		}
	}
}
