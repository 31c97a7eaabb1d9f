using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds the loaded sectors, the registry of persistent objects by id and the ship list; sectors
/// around the player are loaded and the rest deactivated as the player moves.
/// </summary>
public class GameWorld : Manager<GameWorld>
{
    public GameSector defaultSectorPrefab;

    Dictionary<string, PersistentObject> persistentLookup = new Dictionary<string, PersistentObject>();
    public List<Ship> shipList = new List<Ship>();
    Dictionary<string, GameSector> sectorLookup = new Dictionary<string, GameSector>();
    HashSet<string> pendingSectorLoads = new HashSet<string>();

    SuperCoordinates _playerCoordinates = new SuperCoordinates();

    public static SuperCoordinates PlayerCoordinates {
        get
        {
            return Instance._playerCoordinates;
        }
        // Changing the coordinates reloads the sector neighbourhood only when the sector id
        // changes; moving inside one sector does no sector work.
        set
        {
            string previousSectorId = null;
            if (Instance._playerCoordinates != null)
                previousSectorId = Instance._playerCoordinates.GetSectorId();

            Instance._playerCoordinates = value;
            string newSectorId = Instance._playerCoordinates.GetSectorId();

            if(previousSectorId != newSectorId)
            {
                Instance.ActivateRelevantSectors(Instance._playerCoordinates);
            }
        }
    }

    /// <summary>
    /// Throws if the player's sector has not been registered yet, for example while its scene is
    /// still loading.
    /// </summary>
    public static GameSector PlayerSector
    {
        get
        {
            if (Instance._playerCoordinates == null)
                return null;
            return Instance.sectorLookup[Instance._playerCoordinates.GetSectorId()];
        }
    }

    public static List<Ship> Ships {
        get
        {
            return Instance.shipList;
        }
    }

    public static PersistentObject GetPersistent(string id)
    {
        if (Instance.persistentLookup.ContainsKey(id))
        {
            return Instance.persistentLookup[id];
        }
        return null;
    }

    public static PersistentObject LoadPersistent(PersistentData data)
    {
        GameObject instance = PrefabManager.GetInstance(data.prefabName);
        if (instance == null)
        {
            Debug.LogError("Failed to get instance of '" + data.prefabName + "'");
            return null;
        }

        PersistentObject po = instance.GetComponent<PersistentObject>();
        if(po == null)
        {
            Debug.LogWarning("Unable to find prefab '" + data.prefabName + "'");
            return null;
        }

        po.LoadFromData(data);
        if (!po.IsRegistered)
        {
            RegisterPersistent(po);
        }

        return po;
    }

    public static void SaveSectors(GameData gameData)
    {
        foreach(KeyValuePair<string, GameSector> pair in Instance.sectorLookup)
        {
            SectorData sd = pair.Value.GetSaveData();
            gameData.SetSectorData(sd);
        }
    }

    /// <summary>
    /// Each sector is cleared before being destroyed; the player coordinates are set to null so the
    /// next assignment loads a fresh neighbourhood without comparing against the old sector.
    /// </summary>
    public static void ClearWorld()
    {
        foreach (KeyValuePair<string, GameSector> pair in Instance.sectorLookup)
        {
            pair.Value.ClearSector();
            Destroy(pair.Value.gameObject);
        }
        Instance.sectorLookup.Clear();
        Instance.persistentLookup.Clear();
        Instance.shipList.Clear();
        Instance._playerCoordinates = null;
    }

    /// <summary>
    /// Checks each sector child's ids: an id naming another sector is cleared and regenerated, and
    /// a duplicate gets a new id, so every id is unique once this finishes.
    /// </summary>
    public static void ValidateWorld()
    {
        HashSet<string> allIds = new HashSet<string>();

        foreach (Transform t in Instance.transform)
        {
            GameSector gs = t.GetComponent<GameSector>();
            if(gs == null)
            {
                Debug.LogWarning("Expected child of world to be sector");
                continue;
            }

            string sectorId = gs.SectorId;

            foreach(Transform t2 in gs.transform)
            {
                PersistentObject po = t2.GetComponent<PersistentObject>();

                if(po == null)
                {
                    Debug.LogWarning("GameWorld object missing PersistentObject");
                    continue;
                }

                if (po.persistentId.Contains("sector_"))
                {
                    // If we can spot something that looks like a sector id, make sure it's in the sector
                    int sectorIndex = po.persistentId.IndexOf("sector_");
                    // Assumes "::" follows the sector part; without it IndexOf returns -1 and
                    // Substring throws.
                    int separator = po.persistentId.IndexOf("::", sectorIndex);
                    string idSectorId = po.persistentId.Substring(sectorIndex, separator - sectorIndex);

                    if(idSectorId != sectorId)
                    {
                        // Just clear it, we'll autogenerate it for defaults
                        Debug.LogWarning("Persistent ID contains 'sector_' but doesn't match actual sector, clearing: " + po.persistentId);
                        po.persistentId = string.Empty;
                    }
                }

                if (string.IsNullOrEmpty(po.persistentId))
                {
                    po.AutoGenerateId();
                }

                if (allIds.Contains(po.persistentId))
                {
                    Debug.LogWarning("Duplicate persistent id: '" + po.persistentId + "', changing");
                    po.AutoGenerateId();
                }

                allIds.Add(po.persistentId);
            }
        }

        Debug.Log("Done checking ids, " + allIds.Count + " total");
    }

    /// <summary>
    /// Registering an id that already exists replaces the old entry; ships are also added to the
    /// ship list, so registering one ship twice lists it twice.
    /// </summary>
    static void RegisterPersistent(PersistentObject po)
    {
        if (string.IsNullOrEmpty(po.persistentId))
        {
            po.AutoGenerateId();
        }

        if (Instance.persistentLookup.ContainsKey(po.persistentId)
            && Instance.persistentLookup[po.persistentId] != po)
        {
            Debug.Log("Replacing PersistentObject with another of same id: " + po.persistentId);
        }

        if(po is Ship)
        {
            Instance.shipList.Add((Ship)po);
        }

        Instance.persistentLookup[po.persistentId] = po;
        po.IsRegistered = true;
    }

    void LateUpdate()
    {
    }

    /// <summary>
    /// Sectors already under the world at startup are registered so their objects are in the lookup
    /// before any sector load.
    /// </summary>
    public override void Init()
    {
        // Subscribe early to make sure we catch all scenes
        SceneManager.sceneLoaded += OnSceneLoaded;

        // Find any sectors that are here at startup
        foreach (Transform t in transform)
        {
            GameSector gs = t.GetComponent<GameSector>();
            if(gs == null)
            {
                Debug.LogWarning("Child of GameWorld expected to have GameSector");
                continue;
            }

            RegisterSector(gs);
        }
    }

    /// <summary>
    /// Only runs in game (IN_GAME). Once the player leaves the current sector, coordinates are
    /// normalized into the new sector and the ship is moved to the matching local position.
    /// </summary>
    public void OrderedUpdate()
    {
        if (GameManager.Context != GameManager.GameContext.IN_GAME)
            return;

        if (_playerCoordinates != null)
        {
            SuperCoordinates sc = new SuperCoordinates(_playerCoordinates);

            // Update based on ship position
            Vector3 pos = Player.PlayerPosition;
            sc.localX = pos.x;
            sc.localZ = pos.z;

            if (sc.OutOfSector)
            {
                sc = SuperCoordinates.Normalized(sc);
                Player.PlayerShip.transform.position =
                    new Vector3(sc.localX, 0, sc.localZ);
            }

            // Assigning through the property is what triggers sector loading when the sector id
            // changes.
            PlayerCoordinates = sc;
            PositionSectorsRelative(sc);
        }

        // Make sure to clean up any notion of a dead ship
        shipList.RemoveAll(item => item == null || item.gameObject == null);
    }

    /// <summary>
    /// Keeps the 3x3 block of sectors around the center active. While any scene load is pending
    /// this returns without doing anything, and it runs again when the last pending load is in.
    /// </summary>
    void ActivateRelevantSectors(SuperCoordinates center)
    {
        if (pendingSectorLoads.Count > 0)
        {
            Debug.LogWarning("Sector loads still pending!");
            return;
        }

        // Sectors that this function concludes are needed
        HashSet<string> requiredSectors = new HashSet<string>();

        // We always want to have all the sectors that surround us
        for (int uZ = center.uZ-1; uZ <= center.uZ+1; uZ++)
        {
            for(int uX = center.uX-1; uX <= center.uX + 1; uX++)
            {
                // The id format "sector_<universe>_<x>_<z>" must match the scene names and
                // SuperCoordinates.FromSectorId.
                string sectorId = "sector_" + center.universe + "_" + uX + "_" + uZ;
                requiredSectors.Add(sectorId);

                if (!sectorLookup.ContainsKey(sectorId))
                {
                    LoadSector(sectorId);
                }
                else
                {
                    // Make sure it's active
                    sectorLookup[sectorId].gameObject.SetActive(true);
                }
            }
        }

        // Disable any sectors that are no longer in the square
        foreach(KeyValuePair<string, GameSector> pair in sectorLookup)
        {
            if (!requiredSectors.Contains(pair.Key))
            {
                pair.Value.gameObject.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Saved data has priority over an authored scene, and an empty default sector is used when
    /// neither exists. Only the scene path is asynchronous and is tracked as pending.
    /// </summary>
    void LoadSector(string sectorId)
    {
        if (pendingSectorLoads.Contains(sectorId))
        {
            Debug.LogWarning("Already waiting on load of '" + sectorId + "'");
            return;
        }

        // Try to find the data in the game data
        SectorData sd = GameManager.GameData.GetSectorData(sectorId);

        // If we have saved data, spawn a sector and build it from that
        if (sd != null)
        {
            GameSector gs = Instantiate(defaultSectorPrefab);
            gs.gameObject.name = sectorId;

            // Build and initialize the children
            gs.LoadFromData(sd);
            RegisterSector(gs);
        }
        else if (Application.CanStreamedLevelBeLoaded(sectorId))
        {
            // Try to find a default scene if no data exists
            SceneManager.LoadSceneAsync(sectorId, LoadSceneMode.Additive);
            pendingSectorLoads.Add(sectorId);
        }
        else
        {
            // Otherwise, use one of the default, empty sectors
            GameSector gs = Instantiate(defaultSectorPrefab);
            gs.gameObject.name = sectorId;
            RegisterSector(gs);
        }
    }

    /// <summary>
    /// The player's sector sits at the origin and its neighbours are offset by 4000 units per
    /// sector step; for example uX one greater gives x = 4000.
    /// </summary>
    void PositionSectorsRelative(SuperCoordinates coord)
    {
        foreach(KeyValuePair<string, GameSector> pair in sectorLookup)
        {
            var gs = pair.Value;

            if (!gs.gameObject.activeSelf)
                continue;

            int xDist = gs.SuperCoordinates.uX - coord.uX;
            int zDist = gs.SuperCoordinates.uZ - coord.uZ;

            Vector3 pos = Vector3.zero;
            pos.x += xDist * SuperCoordinates.SECTOR_SIZE;
            pos.z += zDist * SuperCoordinates.SECTOR_SIZE;

            pair.Value.gameObject.transform.position = pos;
        }
    }

    /// <summary>
    /// Handling waits until the end of the frame so the new scene's objects have finished their
    /// Awake before sectors are registered.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        StartCoroutine(OnSceneLoadedForReals(scene));
    }

    System.Collections.IEnumerator OnSceneLoadedForReals(Scene scene)
    {
        yield return new WaitForEndOfFrame();
        Debug.Log(scene.name + " was loaded for realz on frame " + Time.frameCount);

        // When a sector is found, its saved data is applied after registration, so scene objects
        // become registered under their authored ids first.
        if (pendingSectorLoads.Contains(scene.name))
        {
            // This is a sector load we were expecting
            var foundSector = false;
            foreach (GameObject go in scene.GetRootGameObjects())
            {
                GameSector gs = go.GetComponentInChildren<GameSector>(true);
                if (gs != null)
                {
                    RegisterSector(gs);

                    // See if we have save data to load
                    SectorData sd = GameManager.GameData.GetSectorData(gs.SectorId);
                    if (sd != null)
                        gs.LoadFromData(sd);

                    foundSector = true;
                }
            }

            // The wrapper scene is unloaded only after registration has reparented the sector
            // under the world; otherwise the sector would be unloaded with the scene.
            if (foundSector)
            {
                // Sector is loaded and managed, remove the wrapper scene
                pendingSectorLoads.Remove(scene.name);
                SceneManager.UnloadSceneAsync(scene);
            }
            else
            {
                Debug.LogWarning("Scene did not have GameSector");
                pendingSectorLoads.Remove(scene.name);
                SceneManager.UnloadSceneAsync(scene);
            }

            // The neighbourhood asked for while loads were pending is activated once the last is in
            if (pendingSectorLoads.Count == 0 && _playerCoordinates != null)
            {
                ActivateRelevantSectors(_playerCoordinates);
            }
        }
        else
        {
            Debug.Log("Unexpected scene load, ignoring: " + scene.name);
        }
    }

    /// <summary>
    /// Registers child objects not yet registered, then parents the sector under the world and
    /// activates it. An existing entry with the same sector id is overwritten.
    /// </summary>
    void RegisterSector(GameSector sector)
    {
        if(sector == null)
        {
            Debug.LogWarning("Can't register null sector");
            return;
        }

        // Register things that are loaded directly into the scene
        foreach(Transform t in sector.transform)
        {
            PersistentObject po = t.GetComponent<PersistentObject>();
            if(po == null)
            {
                Debug.LogWarning("Starting GameWorld objects are expected to have PersistentObject");
            }
            else
            {
                if(po.IsRegistered == false)
                {
                    RegisterPersistent(po);
                }
                // else we already registered due to existing save data
            }
        }

        sectorLookup[sector.SectorId] = sector;
        sector.transform.parent = transform;
        sector.gameObject.SetActive(true);
    }

}
