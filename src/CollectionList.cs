using UnityEngine;

/// <summary>
/// The collection screen: plays the newly collected piece's animation, hands the next stage to
/// stage select once enough pieces are owned, and closes back to where it was opened from.
/// </summary>
public class CollectionList : MonoBehaviour {
	
	void Start () {
		Core core = Core.Instance;
		if (core.newCollection != string.Empty) {
			GameObject item = GameObject.Find (core.newCollection);
			core.newCollection = string.Empty;
			item.GetComponent<Animation> ().Play ();
		}
	}
	
	/// <summary>
	/// Called by a CollectionItem when its animation ends.
	/// </summary>
	public void OnAniFinished(){
		Core core = Core.Instance;
		for (int i = 0; i < Const.LEVEL_COUNT; i++) {
			if (!core.Profile.stages [i].unlocked) {
				// SceneListDrag's unlock count; stage select unlocks it on start.
				if (core.GotCollectionCount >= i * 10) {
					core.newUnlockScene = i;
					core.replaceScene ("scenelist", string.Empty, "" + i);
				}
				return;
			}
		}
	}
	
	public void OnClose(){
		Transform view = GameObject.Find ("CollectionStretch").transform.FindChild ("CollectionView");
		if (view.gameObject.activeSelf) {
			Destroy (view.FindChild ("collection").gameObject);
			view.gameObject.SetActive (false);
		} else {
			Core core = Core.Instance;
			core.replaceScene (core.PrevScene, "collection", core.sceneMessage);
		}
	}
}
