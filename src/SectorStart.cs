/*
 * Spawns the player ship at the scene's GameSector start and sets the player's world coordinates
 * from that sector. After 0.4 s it quick-saves, reloads that save and optionally opens the station
 * screen. When the ship is gone or dead, it schedules one restart that shows the tutorial after 2
 * s and quick-loads the last save.
 */
using System.Collections;
using UnityEngine;

public class SectorStart : MonoBehaviour
{
    public Ship playerShipPrefab;
    public bool openStation;
    private bool loadPending = false;
    private GameSector startingSector;

    // Use this for initialization
    void Start ()
	{
	    Player.PlayerShip = Instantiate(playerShipPrefab);
        Player.PlayerShip.persistentId = "PlayerShip";

	    startingSector = FindObjectOfType<GameSector>();

	    Player.PlayerShip.transform.position = startingSector.playerStart;

	    GameWorld.PlayerCoordinates = startingSector.SuperCoordinates;

	    StartCoroutine(DelayedStart());
	}

    void Update()
    {
        if (Player.PlayerShip == null || !Player.PlayerShip.IsAlive)
        {
            if (!loadPending)
            {
                // Set before the coroutine starts so later frames with the dead ship do not queue
                // more restarts.
                loadPending = true;
                StartCoroutine(DelayedRestart());
            }
        }
    }

    private IEnumerator DelayedStart()
    {
        yield return new WaitForSeconds(0.4f);
        GameManager.QuickSave();

        GameManager.QuickLoad();

        if (openStation)
        {
            Manager<UIManager>.Instance.stationScreen.OpenStation();
        }
    }

    private IEnumerator DelayedRestart()
    {
        yield return new WaitForSeconds(2.0f);
        UIManager.ShowTutorial();
        GameManager.QuickLoad();
        loadPending = false;
    }
}
