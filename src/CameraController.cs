/*
 * Moves the game camera between a gameplay height and a map height. IsMapMode stores the height of
 * the mode being left and restores the other, and Zoom scales the current mode's height.
 * OrderedUpdate blends the two stored heights and eases the camera above the player toward the
 * result; it also places the map camera and fades the map canvas. OrderedUpdate is not a Unity
 * message, so it runs only when something calls it, and only in play mode.
 */
#pragma warning disable 0108

using UnityEngine;

[ExecuteInEditMode]
public class CameraController : MonoBehaviour
{
    public float zoomRate;
    public Camera gameCamera;
    public Camera mapCamera;
    public CanvasGroup mapCanvas;
    public float mapFadeInBand = 500;

    public Backdrop gameBackdrop;

    public float startMapHeight;

    public float minGameElevation;
    public float maxGameElevation;
    public float minMapElevation;
    public float maxMapElevation;

    private bool _mapMode;

    public bool IsMapMode
    {
        get { return _mapMode; }
        set
        {
            if (_mapMode != value)
            {
                _mapMode = value;
                UIManager.ShowEdgedar = !value;
                if (value) {
                    gameCamElevation = targetElevation;
                    targetElevation = mapCamElevation;
                }
                else {
                    mapCamElevation = targetElevation;
                    targetElevation = gameCamElevation;
                }
            }
        }
    }

    private RectTransform mapRect;

    private float targetElevation;
    private float gameCamElevation;
    private float mapCamElevation;
    private float zoomSlider;

    public float Elevation
    {
        get { return gameCamera.transform.position.y; }
    }

    private void Start ()
    {
        targetElevation = maxGameElevation;
	    gameCamElevation = targetElevation;
	    mapCamElevation = startMapHeight;
        mapRect = mapCanvas.GetComponent<RectTransform>();
    }

    public void OrderedUpdate ()
    {
        if (!Application.isPlaying) return;

        if (IsMapMode)
        {
            // Moving by Time.deltaTime makes a full switch between modes take one second of scaled
            // time.
            zoomSlider = Mathf.MoveTowards(zoomSlider, 1, Time.deltaTime);
        }
        else
        {
            zoomSlider = Mathf.MoveTowards(zoomSlider, 0, Time.deltaTime);
        }

        Vector3 camPos = Player.PlayerPosition; 
        // This overwrites any value Zoom set, so Zoom's effect lasts only through the stored game
        // or map elevation it also updates.
        targetElevation = Mathf.Lerp(gameCamElevation, mapCamElevation, zoomSlider);
        float elevation = Mathf.Lerp(gameCamera.transform.position.y, targetElevation, Time.deltaTime * 2f);
        camPos.y = elevation;
        gameCamera.transform.position = camPos;

	    float aspect = mapRect.rect.width / mapRect.rect.height;

        Vector3 minimapPos = GameWorld.PlayerCoordinates.MapCoordinates;
        minimapPos.y = gameCamera.transform.position.y * aspect / SuperCoordinates.SECTOR_SIZE;

        mapCamera.transform.position = minimapPos;

        // Opacity is zero up to maxGameElevation + 25 and full at twice that plus mapFadeInBand;
        // with maxGameElevation 100 and a band of 500 it fades in from 125 to 750.
        float mapOpacity = Mathf.Clamp((elevation - (maxGameElevation + 25)) / (maxGameElevation + 25 + mapFadeInBand), 0, 1);
        mapCanvas.alpha = mapOpacity;

        gameBackdrop.Reposition(gameCamera);
    }

    public void Zoom(float amount)
    {
        // Example: zoomRate 0.1 and amount 1 lowers the height by 10%; a negative amount raises
        // it.
        targetElevation *= 1 - zoomRate * amount;

        if (IsMapMode)
        {
            targetElevation = Mathf.Clamp(targetElevation, minMapElevation, maxMapElevation);
            mapCamElevation = targetElevation;
        }
        else
        {
            targetElevation = Mathf.Clamp(targetElevation, minGameElevation, maxGameElevation);
            gameCamElevation = targetElevation;
        }
        
    }
}
