/*
 * Each frame, fits this camera's viewport to the screen rectangle between two world markers seen
 * by a source camera. It scales the orthographic size to the rectangle's height.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Viewport Camera")]
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1.0f;

	private Camera mCam;

	void Start ()
	{
		mCam = camera;
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);
			// Screen y grows upward, so the bottom-right's y gives the rect origin. For example,
			// on a 1000-wide screen, tl.x 200 and br.x 600 give x 0.2 and width 0.4.
			Rect pr = new Rect(tl.x / Screen.width,
							br.y / Screen.height,
							(br.x - tl.x) / Screen.width,
							(tl.y - br.y) / Screen.height);

			// For example, a rect half the screen high with fullSize 1 gives size 0.5.
			float size = fullSize * pr.height;

			if (pr != mCam.rect) mCam.rect = pr;
			if (mCam.orthographicSize != size) mCam.orthographicSize = size;
		}
	}
}
