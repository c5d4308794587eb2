/*
 * When a collection entry is clicked and its scene is unlocked, builds that collection's sprite
 * and shows it spinning in the collection view, loading the scene's collections once if the first
 * build fails; animation-end events go to the CollectionList three parents up.
 */
using UnityEngine;

public class CollectionItem : MonoBehaviour {

	void OnAniFinished ()
	{
		// Depends on the CollectionList sitting exactly three levels above this item in the
		// hierarchy.
		CollectionList list = transform.parent.parent.parent.gameObject.GetComponent<CollectionList>();
		list.OnAniFinished();
	}

	void OnClick(){
		Core core = Core.Instance;
        int scendid = core.getScendIdByCollectionName(gameObject.name);

		Profile.StageInfo stageInfo = core.Profile.stages [scendid];
		if(!stageInfo.unlocked)
			return;
		
        // The game object's name serves as the collection key; a null result triggers one retry
        // after loading that scene's collections.
        GameObject sprite = core.createSprite(gameObject.name, -1, true);
        if (sprite == null)
        {
            core.loadCollections(core.getScendIdByCollectionName(gameObject.name));
            sprite = core.createSprite(gameObject.name, -1, true);
        }
		
        if (sprite == null)
		{
            Core.logError("collection not found: " + gameObject.name);
			return;
		}

		// Physics is switched off so the display copy stays in place under the view instead of
		// falling.
		sprite.GetComponent<Rigidbody> ().useGravity = false;
		sprite.GetComponent<Rigidbody>().isKinematic = true;
		sprite.GetComponent<MySprite> ().OnTable = false;

		Transform tNode = GameObject.Find ("CollectionStretch").transform.FindChild ("CollectionView");
		tNode.gameObject.SetActive(true);
		sprite.transform.parent = tNode;
		sprite.name = "collection";
			
		float scale = 600;
		sprite.transform.localScale = new Vector3 (scale, scale, scale);
		sprite.transform.localPosition = new Vector3 (0, 0, -500);
		sprite.layer = LayerMask.NameToLayer("2D");
		sprite.AddComponent<RotatingCollection> ();
	}
}
