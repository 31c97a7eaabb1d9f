/*
 * Singleton that owns pause state, time scale, save data and the current transition. Setting
 * Context to IN_GAME unpauses and any other context pauses; Update then eases Time.timeScale
 * toward 0 or toward unpausedTimeScale using unscaled time, so easing still advances while time is
 * frozen. LateUpdate fixes the order of the world and camera updates, and QuickSave and QuickLoad
 * write and rebuild from the held GameData.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Sirenix.OdinInspector;
using Newtonsoft.Json;

public class GameManager : Manager<GameManager>, ISaveable<GameData>{

	public enum GameContext {IN_GAME, STATION}

	static public float unpausedTimeScale = 1;

	public Transform transitories;
	
	[SerializeField]
	private GameData _gameData;

	public static GameData GameData { get {
			return Instance._gameData;
		} }
	
	private static GameContext _context;

	public static GameContext Context { get {
			return _context;
		} set {
			_context = value;
			if (_context == GameContext.IN_GAME) {
				IsPaused = false;
			} else {
				IsPaused = true;
			}
		} }

	private static bool _paused;

	public static bool IsPaused { get {
			return _paused;
		} set {
			// Pausing keeps unpausedTimeScale, the scale that time eases back to, so a pause while
			// time is still slowed or easing back does not store a partly slowed scale.
			if(_paused != value) {
				_paused = value;
			}
		} }
	
	public static GameData QuickSave() {
		Instance._gameData = Instance.GetSaveData();

		return GameData;
	}

	public static void QuickLoad() {
		Instance.LoadFromData(Instance._gameData);
	}

	private GameTransition _transition;

	public static GameTransition Transition { get { return Instance._transition; } }

	void Awake () {
		// Duplicate managers disable themselves, so only the Instance runs Init and drives time.
		if (this != Instance) {
			gameObject.SetActive(false);
			return;
		}
		Init();
		// The scale at startup becomes the one unpaused play eases back to.
		unpausedTimeScale = Time.timeScale;
	}

	void Update() {
		// Mess with time

		if (IsPaused) {
			// Rate 2 per unscaled second: from 1, the scale reaches 0.1 after about 0.45 s and is
			// then snapped to 0.
			Time.timeScale = Mathf.MoveTowards(Time.timeScale, 0, Time.unscaledDeltaTime*2);
			if(Time.timeScale < 0.1f) {
				Time.timeScale = 0;
			}
		} else {
			Time.timeScale = Mathf.MoveTowards(Time.timeScale, unpausedTimeScale, Time.unscaledDeltaTime*2);
		}
	}

	void LateUpdate() {
		// The world is updated before the camera in every frame.
		GameWorld.Instance.OrderedUpdate();

		// Update the camera
		Player.Instance.cameraController.OrderedUpdate();
	}

	public static GameTransition StartTransition(GameTransition transitionPrefab) {
		// One transition at a time: callers get null while one is active, until ClearTransition is
		// called.
		if(Instance._transition != null) {
			Debug.LogError("Transition already in progress");
			return null;
		}
		Instance._transition = Instantiate(transitionPrefab);
		return Transition;
	}


	public static void ClearTransition() {
		Instance._transition = null;
	}
	
	public override void Init () {
		GameWorld.Instance.Init();
		TechnologyManager.Instance.Init();
		TeamManager.Instance.Init();
		PrefabManager.Instance.Init();
		MapManager.Instance.Init();
		SoundManager.Instance.Init();
	}


	public GameData GetSaveData() {
		GameData data = new GameData();
		// GetSaveData also replaces the held _gameData, so QuickSave stores and returns this same
		// object.
		data.SetTimestamp();
		data.saved = true;

		data.playerData = Player.Instance.GetSaveData();

		GameWorld.SaveSectors(data);
	
		_gameData = data;

		return data;
	}

	public void LoadFromData(GameData data) {
		_gameData = data;

		GameWorld.ClearWorld();

		MapManager.Reset();

		// Player ship must be removed manually
		if (Player.PlayerShip != null) {
			Destroy(Player.PlayerShip.gameObject);
			Player.PlayerShip = null;
		}

		Player.Instance.LoadFromData(data.playerData);

		PrefabManager.Reset();

		// Remove transitories
		foreach(Transform transitory in Instance.transitories) {
			// Destroy is deferred to the end of the frame, so the child list does not change
			// during this loop.
			Destroy(transitory.gameObject);
		}
	}
}


[Serializable]
public class GameData {

	public string saveName;

	public string gameVersion;

	public long saveTimestamp;

	public bool saved;

	public PlayerData playerData;

	public List<SectorData> sectors = new List<SectorData>();

	public void SetTimestamp() {
		// Local time in .NET ticks of 100 ns.
		saveTimestamp = DateTime.Now.Ticks;
	}

	public void SetSectorData(SectorData sectorData) {
		// Replaces the entry with the same sectorId or appends; with duplicates, the last match is
		// replaced and a warning logged.
		int index = -1;
		for(int i = 0; i < sectors.Count; i++) {
			var data = sectors[i];
			if(data.sectorId == sectorData.sectorId) {
				if(index >= 0) {
					Debug.LogWarning("Duplicate sector scenes found.");
				}
				index = i;
			}
		}
		if(index >= 0) {
			sectors[index] = sectorData;
		} else {
			sectors.Add(sectorData);
		}
	}

	/// <summary>
	/// Linear search returning the first match, or null.
	/// </summary>
	public SectorData GetSectorData(string sectorId) {
		foreach(var sector in sectors) {
			if(sector.sectorId == sectorId) {
				return sector;
			}
		}
		return null;
	}

}
