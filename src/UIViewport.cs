/*
 * Each LateUpdate, also in edit mode, sets this camera's viewport to the screen rectangle spanned
 * by two world-space markers as seen through sourceCamera, and scales its orthographic size by
 * that rectangle's height. The camera is turned off while topLeft is inactive.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
public class UIViewport : MonoBehaviour
{
    public Camera sourceCamera;
    public Transform topLeft;
    public Transform bottomRight;
    public float fullSize = 1f;

    private Camera mCam;

    void Start()
    {
        mCam = GetComponent<Camera>();
        // Falls back to the main camera when none is assigned.
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    void LateUpdate()
    {
        // The transforms are assumed to be in world space, so we convert them to pixels before use
        if (topLeft != null && bottomRight != null)
        {
            if (topLeft.gameObject.activeInHierarchy)
            {
                var topLeftPos = sourceCamera.WorldToScreenPoint(topLeft.position);
                var bottomRightPos = sourceCamera.WorldToScreenPoint(bottomRight.position);
                // Screen Y grows upward, so bottomRight gives the rect's Y. On a 1000x800 screen,
                // markers at (100,600) and (500,200) give (0.1, 0.25, 0.4, 0.5).
                var rect = new Rect(topLeftPos.x / Screen.width,
                                    bottomRightPos.y / Screen.height,
                                    (bottomRightPos.x - topLeftPos.x) / Screen.width,
                                    (topLeftPos.y - bottomRightPos.y) / Screen.height);
                // With fullSize 1 and height 0.5, size becomes 0.5.
                var size = fullSize * rect.height;

                if (rect != mCam.rect)
                {
                    mCam.rect = rect;
                }
                if (mCam.orthographicSize != size)
                {
                    mCam.orthographicSize = size;
                }
                mCam.enabled = true;
            }
            else
            {
                mCam.enabled = false;
            }
        }
    }
}
