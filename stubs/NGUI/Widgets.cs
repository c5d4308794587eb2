// Stand-in for the NGUI library: the widgets and panels, which only keep their state.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public int depth;
	public float alpha = 1f;
	public int width, height;

	public Vector2 localSize { get { return new Vector2(width, height); } }
}

public class UILabel : UIWidget
{
	public string text;
	public UIFont bitmapFont;
}

public class UISprite : UIWidget
{
	public string spriteName;

	public void MakePixelPerfect () { }
	public void Update () { }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;
}

public class UIFont : Object
{
	public UIFont () { }
}

public class UIButton : MonoBehaviour { }
