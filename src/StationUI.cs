/*
 * Drives the station screen: opening it shows the panel, switches the game context and parks the
 * player's ship at the shipbuilder, and closing it puts everything back. CurrentArea swaps between
 * the command, research and shipyard screens through a real-time delayed coroutine. The ship's
 * pose and constraints wait on a temporary proxy GameObject, so OpenStation and CloseStation must
 * pair.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class StationUI : MonoBehaviour
{
    public TextMeshProUGUI areaTitle;
    public RectTransform panel;
    public StationScreen defaultArea;
    public StationScreen command;
    public ResearchScreen research;
    public ShipyardScreen shipyard;

    private StationScreen _currentArea;
    public StationScreen CurrentArea
    {
        get
        {
            return _currentArea;
        }
        // Setting the same area does nothing and setting null closes the open area and leaves
        // none; a new area opens 0.4 s after an old one closes, or at once when none was open.
        set
        {
            if (value == _currentArea)
            {
                return;
            }

            areaTitle.text = string.Empty;

            if (_currentArea != null)
            {
                _currentArea.Close();
                _currentArea = value;
                if (_currentArea != null)
                {
                    StartCoroutine(DelayedAreaOpen(_currentArea, 0.4f));
                }
            }
            else
            {
                _currentArea = value;
                if (_currentArea != null)
                {
                    // With zero delay the coroutine finishes inside StartCoroutine, since its wait
                    // loop never yields.
                    StartCoroutine(DelayedAreaOpen(_currentArea, 0f));
                }
            }
        }
    }

    private Animator animator;
    private GameObject playerLastPosition;
    private float playerShipScale;

    void Awake()
    {
        animator = GetComponent<Animator>();
        areaTitle.text = string.Empty;
    }

    public void OpenStation()
    {
        GameManager.Context = GameManager.GameContext.STATION;
        Shipbuilder.IsGridActive = true;
        panel.gameObject.SetActive(true);
        UIManager.Play(UISound.OPEN_STATION);
        animator.SetTrigger("SHOW");

        // Without a ship the panel still opens but no proxy is made, so CloseStation later skips
        // restoring the ship.
        if (Player.PlayerShip == null)
        {
            Debug.LogError("Player has no ship");
            return;
        }

        // The scale is kept for CloseStation and set to 1 while docked.
        playerShipScale = Player.PlayerShip.Scale;
        Player.PlayerShip.Scale = 1;
        
        playerLastPosition = new GameObject();
        playerLastPosition.name = "Player Station Proxy";
        playerLastPosition.transform.position = Player.PlayerShip.transform.position;
        playerLastPosition.transform.rotation = Player.PlayerShip.transform.rotation;

        // The proxy's Rigidbody only holds the ship's constraints; gravity is off so it stays
        // where it was placed.
        Rigidbody rigid = playerLastPosition.AddComponent<Rigidbody>();
        rigid.constraints = Player.PlayerShip.Rigid.constraints;
        rigid.useGravity = false;

        Player.PlayerShip.transform.position = Shipbuilder.Instance.transform.position;
        Player.PlayerShip.transform.rotation = Shipbuilder.Instance.transform.rotation;
        Player.PlayerShip.Rigid.constraints = RigidbodyConstraints.FreezeAll;

        shipyard.Ship = Player.PlayerShip;
    }

    public void CloseStation()
    {
        UIManager.Play(UISound.CLOSE_STATION);
        Shipbuilder.IsGridActive = false;
        animator.SetTrigger("HIDE");

        if (CurrentArea != null)
        {
            CurrentArea = null;
        }

        // Restores scale, pose and constraints from the proxy made by OpenStation before the proxy
        // is destroyed below.
        if (Player.PlayerShip != null && playerLastPosition != null)
        {
            Player.PlayerShip.Scale = playerShipScale;
            Player.PlayerShip.transform.position = playerLastPosition.transform.position;
            Player.PlayerShip.transform.rotation = playerLastPosition.transform.rotation;
            Player.PlayerShip.Rigid.constraints = playerLastPosition.GetComponent<Rigidbody>().constraints;
        }
        
        GameManager.Context = GameManager.GameContext.IN_GAME;
        
        Destroy(playerLastPosition);
    }

    public void OpenCommand()
    {
        CurrentArea = command;
    }

    public void OpenResearch()
    {
        CurrentArea = research;
    }

    public void OpenShipyard()
    {
        CurrentArea = shipyard;
    }

    public void OnCloseComplete()
    {
        panel.gameObject.SetActive(false);
    }

    public void OnOpenComplete()
    {
        if (defaultArea != null)
        {
            CurrentArea = defaultArea;
        }
    }

    IEnumerator DelayedAreaOpen(StationScreen area, float delay)
    {
        area.gameObject.SetActive(true);

        // Waits on realtimeSinceStartup so the delay runs even when Time.timeScale is zero; the
        // area is active during the wait, but its title and Open call come after.
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + delay)
        {
            yield return null;
        }

        areaTitle.text = area.areaName;
        area.Open();
    }
}
