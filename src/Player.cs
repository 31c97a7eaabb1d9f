/*
 * Keeps track of which ship the player controls and a player position that continues to move after
 * that ship is gone. Assigning PlayerShip gives the old ship back to AI control under the player
 * sector, turns off AI on the new ship and reparents it under this object. Update samples the
 * ship's world center of mass each frame; without a rigidbody it coasts the last position along a
 * decaying velocity. Save data holds the ship's data and the player's coordinates.
 */
using UnityEngine;

public class Player : Manager<Player>, ISaveable<PlayerData>
{
  [SerializeField] public CameraController cameraController;

  private Ship _playerShip;

  /// <summary>
  /// Both the getter and the setter go through Instance, so the manager must exist before either is
  /// used.
  /// </summary>
  public static Ship PlayerShip {
    get {
      return Instance._playerShip;
    }
    set {
      if (Instance._playerShip != null) {
        Debug.LogWarning ("Replacing existing player ship");
        // Return ship to AI control
        Instance._playerShip.AI.enabled = true;
        if (GameWorld.PlayerSector != null) {
          Instance._playerShip.transform.parent = GameWorld.PlayerSector.transform;
        }
      }

      Instance._playerShip = value;

      if (Instance._playerShip != null) {
        Instance._playerShip.AI.enabled = false;
        Instance._playerShip.transform.parent = Instance.transform;
        // The cached rigidbody selects the sampling branch in Update; a null value here switches
        // Update to coasting.
        Instance._playerRigid = Instance._playerShip.GetComponent<Rigidbody> ();
      } else {
        Instance._playerRigid = null;
      }
    }
  }

  private Rigidbody _playerRigid;
  private Vector3 playerVelocity;
  private Vector3 lastPlayerPosition;

  /// <summary>
  /// This returns the last value computed in Update, not a fresh reading from the ship.
  /// </summary>
  public static Vector3 PlayerPosition {
    get {
      return Instance.lastPlayerPosition;
    }
  }

  private void Update ()
  {
    if (Instance._playerRigid != null) {
      // centerOfMass is in the rigidbody's local space, so TransformPoint converts it to world
      // space.
      lastPlayerPosition = Instance._playerShip.transform.TransformPoint (Instance._playerRigid.centerOfMass);
      playerVelocity = Instance._playerRigid.velocity;
    } else {
      lastPlayerPosition += playerVelocity * Time.deltaTime;
      // Velocity decays 1% per frame. Example: 10 units/s drops to about 3.7 after 100 frames, so
      // the coasting depends on frame rate.
      playerVelocity *= 0.99f;
    }
  }

  /// <summary>
  /// Do child-class specific initialization tasks
  /// </summary>
  public override void Init ()
  {

  }

  #region Saving

  public PlayerData GetSaveData()
  {
    PlayerData data = new PlayerData ();
    if (_playerShip != null) {
      data.playerShipData = _playerShip.GetSaveData ();
    }
    data.playerCoordinates = GameWorld.PlayerCoordinates;
    return data;
  }

  public void LoadFromData (PlayerData data)
  {
    // GetSaveData leaves playerShipData empty when there was no player ship: none is loaded.
    if (data.playerShipData != null) {
      PersistentObject playerObject = GameWorld.LoadPersistent (data.playerShipData);
      Ship playerShip = playerObject.GetComponent<Ship> ();
      // Assigning through the property applies the AI hand-off, the reparenting and the rigidbody
      // caching.
      PlayerShip = playerShip;  
    }
    GameWorld.PlayerCoordinates = data.playerCoordinates;
  }

  #endregion

}

[System.Serializable]
public class PlayerData
{
  public SuperCoordinates playerCoordinates;
  public PersistentData playerShipData;
}
