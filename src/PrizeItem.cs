/*
 * A prize entry that reports clicks to its PrizeList with its index and colour and, while
 * selected, spins its first child about the local up axis at 270 degrees per second.
 */
using UnityEngine;

public class PrizeItem : MonoBehaviour {
    
	public Color org_color;
    
	private PrizeList list;
	private int index = -1;
    private int color = -1;
	
	/// <summary>
	/// The selected. for rotate effect
	/// </summary>
	private bool selected = false;
	private Quaternion org_rotation;
	public Quaternion original_rotation;
	public Vector3 preferred_scale;
	public Color getDarkenColor(){
		// Halves every channel, alpha included.
		return org_color / 2;
	}

    public int Color
    {
        set { color = value;  }
    }

	public int Index {
		set {
			index = value;
		}
	}

    public PrizeList PrizeList {
        get { return list; }
        set { list = value; }
    }

	public bool Selected
	{
		set {
			selected = value;
			
			if (!selected) {
				transform.GetChild(0).localRotation = org_rotation;
			} else {
				// Saves the child's rotation on selection so that deselecting restores it; the
				// spin in Update touches only that child.
				org_rotation = transform.GetChild(0).localRotation;
			}
		}
		
	}

    void OnClick()
    {
        list.OnPrizeClicked(index, color);
    }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (selected) {
			transform.GetChild (0).Rotate (Vector3.up, 270 * Time.deltaTime, Space.Self);
		}
	}
}
