using UnityEngine;

public class CollectionList : MonoBehaviour {
	
	/// <summary>
	/// Called by a CollectionItem when its animation ends.
	/// </summary>
	public void OnAniFinished(){
	}
}
