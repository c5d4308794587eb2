// The host's part for the collection screen: the "collection" scene, with an item for every stage's pieces.
using UnityEngine;

public static partial class Host
{
	/// <summary>
	/// One grid item is made for each collection piece. Each item is named after its sprite, which
	/// is the name CollectionList looks up for the newly collected piece.
	/// </summary>
	static void BuildCollection()
	{
		string root = "Collection UI Root (2D)", list = root + "/collection", grid = list + "/panel/grid";
		string spec = root + "/Camera:Camera\n" + list + ":CollectionList\n" + list + "/panel:UIPanel,UIDraggablePanel\n" + grid + ":UIGrid\n"
			+ root + "/CollectionStretch\n" + root + "/CollectionStretch/CollectionView!\n" + root + "/back:BoxCollider,UIButtonMessage\n";
		foreach (Config.SpriteData sd in config.getSpritesByType(Config.SpriteType.COLLECTION))
			spec += grid + "/" + sd.name + ":CollectionItem,BoxCollider,Animation\n";
		Make(spec);
		foreach (Transform item in Get(grid).transform) {
			Animation ani = item.GetComponent<Animation>();
			// Each item animation lasts 1.5 s and ends with "OnAniFinished".
			ani.length = 1.5f;
			ani.endMessage = "OnAniFinished";
		}
		// The grid is repositioned only after every item exists.
		Get<UIGrid>(grid).Reposition();
		Message(root + "/back", "OnClose", list);
	}

	static partial void RegisterCollection()
	{
		Engine.RegisterScene("collection", BuildCollection);
	}
}
