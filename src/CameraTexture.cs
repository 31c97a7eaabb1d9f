/*
 * Maps the mouse over a UI image that shows a camera's render texture into that camera's viewport,
 * so physics raycasts can pick objects in the rendered scene. MousePosition turns the cursor into
 * 0–1 coordinates across the image, and MouseTargets casts a ray through the source camera at that
 * point. Start finds the source camera when none is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CameraTexture : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Camera sourceCamera;
    public LayerMask layerMask = ~0;
    
    public RaycastHit[] MouseTargets
    {
        get
        {
            Ray ray = sourceCamera.ViewportPointToRay(MousePosition);
            // Returns every hit along the ray, unsorted, on the layers in layerMask; the default
            // ~0 includes all layers.
            return Physics.RaycastAll(ray, Mathf.Infinity, layerMask);
        }
    }

    public Vector3 MousePosition
    {
        get
        {
            Canvas canvas = GetComponentInParent<Canvas>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, canvas.worldCamera, out localPoint);

            // Dividing by the rect size and adding 0.5 maps a centred pivot to 0–1: with width
            // 200, a local x of 50 gives 0.75.
            float x = (localPoint.x / rectTransform.rect.width) + 0.5f;
            float y = (localPoint.y / rectTransform.rect.height) + 0.5f;
            return new Vector3(x, y, 0);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isMouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _isMouseOver = false;
    }

    private bool _isMouseOver;

    private Vector2 localPoint;

    private RectTransform rectTransform;

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void Start()
    {
        if (sourceCamera == null)
        {
            RawImage image = GetComponent<RawImage>();
            // Picks the camera that renders into this image's texture; if several match, the last
            // one found wins.
            foreach(Camera cam in Camera.allCameras)
            {
                if (cam.targetTexture == image.texture)
                {
                    sourceCamera = cam;
                }
            }
        }
    }
}
