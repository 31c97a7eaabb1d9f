#pragma warning disable 0108

using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Camera control that blends the game camera between game and map elevations and drives the
/// minimap camera and map fade. OrderedUpdate returns early outside play mode.
/// </summary>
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
            // Each mode keeps its own remembered elevation. Switching stores the current target
            // for the mode being left and restores the other's, so each zoom level survives a
            // round trip.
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
            // zoomSlider runs from 0 (game) to 1 (map) over one second, and the target elevation
            // is interpolated between the two remembered heights.
            zoomSlider = Mathf.MoveTowards(zoomSlider, 1, Time.deltaTime);
        }
        else
        {
            zoomSlider = Mathf.MoveTowards(zoomSlider, 0, Time.deltaTime);
        }

        Vector3 camPos = Player.PlayerPosition; 
        targetElevation = Mathf.Lerp(gameCamElevation, mapCamElevation, zoomSlider);
        // Exponential easing toward the target. Each frame closes about 2*deltaTime of the
        // remaining gap, so the camera never lands exactly on the target.
        float elevation = Mathf.Lerp(gameCamera.transform.position.y, targetElevation, Time.deltaTime * 2f);
        camPos.y = elevation;
        gameCamera.transform.position = camPos;

	    float aspect = mapRect.rect.width / mapRect.rect.height;

        Vector3 minimapPos = GameWorld.PlayerCoordinates.MapCoordinates;
        // Minimap height scales with game camera height and canvas aspect. For example, an
        // elevation of 2000 with aspect 2 gives 2000*2/4000 = 1.
        minimapPos.y = gameCamera.transform.position.y * aspect / 4000f;

        mapCamera.transform.position = minimapPos;

        // The map fades in once the elevation passes maxGameElevation+25. For example, with max
        // 100 and band 500, opacity is (elevation-125)/625, reaching 1 at 750.
        float mapOpacity = Mathf.Clamp((elevation - (maxGameElevation + 25)) / (maxGameElevation + 25 + mapFadeInBand), 0, 1);
        mapCanvas.alpha = mapOpacity;

        gameBackdrop.Reposition(gameCamera);
    }

    public void Zoom(float amount)
    {
        // Zoom is multiplicative, so a positive amount lowers the camera. An amount of 1/zoomRate
        // would drive it to zero before clamping.
        targetElevation *= 1 - zoomRate * amount;

        // Only the active mode's remembered elevation is updated, which keeps the other mode's
        // height unchanged.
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


/// <summary>
/// Demo cell that shows its axial and cubic coordinates, tints its neighbours on hover and its
/// whole connected region while pressed.
/// </summary>
public class ExampleCell : MonoBehaviour, IHexCell
{
    public Text coordinateText;

    private Renderer _renderer;
    private ExampleGrid _grid;

    public HexCoordinates Coordinates { get; set; }

    public Color Color
    {
        // The getter and setter go through Renderer.material, which gives this cell its own
        // material instance so tints do not spread to other cells.
        get { return _renderer.material.GetColor("_TintColor"); }
        set { _renderer.material.SetColor("_TintColor", value); }
    }

    public ExampleGrid ExampleGrid
    {
        get
        {
            // The parent grid is looked up lazily and cached on first access.
            if (_grid == null)
            {
                _grid = GetComponentInParent<ExampleGrid>();
            }

            return _grid;
        }
    }

    void Start()
    {
        _renderer = GetComponentInChildren<Renderer>();
        coordinateText.text = Coordinates.axialX + "," + Coordinates.axialY + "\n" + Coordinates.cubicX + "," + Coordinates.cubicY + "," + Coordinates.cubicZ;
    }

    private void OnMouseEnter()
    {
        Debug.Log(Coordinates);
        var neighbors = ExampleGrid.GetNeighbors(Coordinates);
        foreach (var nc in neighbors)
        {
            // _grid is filled by the ExampleGrid access just above, and GetNeighbors only returns
            // coordinates that hold a cell.
            var n = _grid.GetCell(nc);
            n.Color = ExampleGrid.hoverColor;
        }
    }

    private void OnMouseExit()
    {
        var neighbors = ExampleGrid.GetNeighbors(Coordinates);
        foreach (var nc in neighbors)
        {
            var n = _grid.GetCell(nc);
            n.Color = ExampleGrid.normalColor;
        }
    }

    private void OnMouseDown()
    {
        var set = new HashSet<HexCoordinates>();

        // A null test means every connected cell is included.
        ExampleGrid.FloodFill(Coordinates, set, null);

        foreach (var c in set)
        {
            var n = _grid.GetCell(c);
            n.Color = ExampleGrid.hoverColor;
        }
    }

    private void OnMouseUp()
    {
        var set = new HashSet<HexCoordinates>();

        ExampleGrid.FloodFill(Coordinates, set, null);

        foreach (var c in set)
        {
            var n = _grid.GetCell(c);
            n.Color = ExampleGrid.normalColor;
        }
    }
}
