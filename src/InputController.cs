/*
 * Reads the player's input each frame and turns it into commands for the player's ship: thrust,
 * turning, turbo, turret aim and fire, missile launch and lock, plus camera zoom and map mode.
 * Update first requires a player ship and the IN_GAME context. It then keeps the current device
 * until the other one shows activity, and sends the frame to either the keyboard path or the
 * gamepad path. Both paths handle camera input first and return before ship controls while a
 * transition blocks controls. The locked ship is shared state: changing it updates the edgedar
 * display and zeroes lockTimer, which CycleMissileLock uses to ignore cycles that come less than
 * 0.2 s after a change.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputController : MonoBehaviour
{
  public enum InputDevice
  {
    MouseKeyboard,
    Gamepad
  };

  /// <summary>
  /// Starts as MouseKeyboard because that is the enum's first value, so the keyboard path runs
  /// until some gamepad activity is seen.
  /// </summary>
  InputDevice _input;

  /// <summary>
  /// ScreenToWorldPoint treats z as the depth in front of the camera. Using the camera's height as
  /// that depth puts the point on the world plane y = 0 when the camera looks straight down, which
  /// is the height where missiles and projectiles are spawned.
  /// </summary>
  Vector3 MousePosition {
    get {
      Vector3 mousePos = Input.mousePosition;
      mousePos.z = Camera.main.transform.position.y;
      mousePos = Camera.main.ScreenToWorldPoint (mousePos);
      return mousePos;
    }
  }

  /// <summary>
  /// Refreshed from Player.PlayerShip at the start of every Update, so a replaced ship is picked up
  /// on the next frame.
  /// </summary>
  Ship _playerShip;

  #region Weapon Systems
  Ship _missileLock;
  public Ship MissileLock {
    get {
      return _missileLock;
    }
    set {
      // Only a real change acts here; assigning the ship that is already locked neither replays
      // the sound nor restarts lockTimer.
      if (_missileLock != value) {
        _missileLock = value;
        if (_missileLock != null) {
          Manager<UIManager>.Instance.edgedar.MissileLock = _missileLock;
        } else {
          Manager<UIManager>.Instance.edgedar.MissileLock = null;
        }
        // The lock sound plays only when a ship becomes locked, not when the lock is cleared to
        // null.
        if (_missileLock != null) {
          UIManager.Play (UISound.MISSILE_LOCK);
        }
        // Zeroing the timer starts the 0.2 s window in which CycleMissileLock does nothing, so a
        // held trigger steps through targets at most once per window.
        lockTimer = 0f;
      }
    }
  }

  /// <summary>
  /// Missiles are aimed at the locked ship's bridge health; null is passed to Fire when nothing is
  /// locked.
  /// </summary>
  Health MissileLockTarget {
    get {
      if (_missileLock != null) {
        return _missileLock.Bridge.Health;
      } else {
        return null;
      }
    }
  }

  #endregion

  /// <summary>
  /// Nothing is read until there is a player ship and the game context is IN_GAME.
  /// </summary>
  void Update ()
  {
    _playerShip = Player.PlayerShip;
    if (_playerShip == null) {
      return;
    }

    if (GameManager.Context != GameManager.GameContext.IN_GAME) {
      return;
    }

    // Determine input mode
    if (_input == InputDevice.MouseKeyboard) {
      // Switching is sticky: a frame with no input on either device leaves the mode unchanged, so
      // idle frames never flip it back and forth.
      if (IsControllerActive ()) {
        _input = InputDevice.Gamepad;
      }
    } else {
      if (IsMouseKeyboardActive ()) {
        _input = InputDevice.MouseKeyboard;
      }
    }

    // Handle different device input
    if (_input == InputDevice.MouseKeyboard) {
      KeyboardControl ();
    } else {
      GamepadControl ();
    }

    // This counts up every frame in game and is zeroed whenever the lock changes.
    lockTimer += Time.deltaTime;
  }

  #region Mouse/Keyboard Control

  void KeyboardControl ()
  {
    // Quitting is checked before the ship check and before any transition check, so Escape works
    // at all times on this path.
    if (Input.GetKeyDown (KeyCode.Escape)) {
      Application.Quit ();
    }

    if (_playerShip != null) {
      if (Input.GetAxis ("Mouse ScrollWheel") != 0) {
        Manager<Player>.Instance.cameraController.Zoom (Input.GetAxis ("Mouse ScrollWheel"));
      }
      if (Input.GetMouseButtonDown (2)) {
        Manager<Player>.Instance.cameraController.IsMapMode = !Manager<Player>.Instance.cameraController.IsMapMode;
      }

      // Zoom and the map toggle above stay available during a blocking transition; movement and
      // weapons below do not.
      if (GameManager.Transition != null && GameManager.Transition.BlocksControls) {
        return;
      }

      // The axes range from -1 to 1 and are passed straight through as forward thrust and turn
      // rate, with no heading logic as on the gamepad path.
      _playerShip.Engines.ThrustImpulse = Input.GetAxis ("Vertical");
      _playerShip.Engines.TurnImpulse = Input.GetAxis ("Horizontal");
      // The turrets aim at the cursor every frame, whether or not they are firing.
      _playerShip.Turrets.FireTarget = MousePosition;

      if (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift)) {
        Player.PlayerShip.Engines.TurboOn = true;
      } else {
        Player.PlayerShip.Engines.TurboOn = false;
      }

      // Tab only cycles when the ship carries missile modules.
      if (Player.PlayerShip.Missiles.HasModules && Input.GetKeyDown (KeyCode.Tab)) {
        CycleMissileLock ();
      }

      // Holding Space fires on each frame the launcher reports it is ready, so the launcher's
      // readiness limits the rate of fire.
      if (Player.PlayerShip.Missiles.IsReadyToFire && Input.GetKey (KeyCode.Space)) {
        Player.PlayerShip.Missiles.Fire (MissileLockTarget);
      }

      // Firing follows the held button, while the warm-up sound plays only on the frame the button
      // goes down.
      _playerShip.Turrets.Firing = Input.GetMouseButton (0);
      if (Input.GetMouseButtonDown (0)) {
        SoundManager.PlaySound (SoundManager.GameSound.TURRET_WARMUP, Player.PlayerPosition, 0.15f);
      }

      if (Input.GetMouseButtonDown (1)) {
        // A right click locks the ship under the cursor, or clears the lock when there is none.
        RightClickLock ();
      }
    }
  }

  #endregion

  #region Gamepad Control

  void GamepadControl ()
  {
    // The bumpers zoom by a fixed 0.01 on every frame they are held, so the zoom speed depends on
    // frame rate.
    if (Input.GetKey (KeyCode.Joystick1Button5)) {
      Manager<Player>.Instance.cameraController.Zoom (-0.01f);
    }
    if (Input.GetKey (KeyCode.Joystick1Button4)) {
      Manager<Player>.Instance.cameraController.Zoom (0.01f);
    }

    if (Input.GetKeyDown (KeyCode.Joystick1Button3)) {
      Manager<Player>.Instance.cameraController.IsMapMode = !Manager<Player>.Instance.cameraController.IsMapMode;
    }

    // GetKey is used here, so quitting triggers on any frame the button is held, not only on the
    // frame it is pressed.
    if (Input.GetKey (KeyCode.Joystick1Button6)) {
      Application.Quit ();
    }

    if (GameManager.Transition != null && GameManager.Transition.BlocksControls) {
      return;
    }

    GamepadMovement ();
    GamepadWeapons ();
  }

  /// <summary>
  /// The left stick gives a desired heading on the XZ plane. The ship can only push forward and
  /// turn, so the code thrusts by how closely the ship already faces that heading and turns toward
  /// it.
  /// </summary>
  void GamepadMovement ()
  {
    float verticalAxis = Input.GetAxis ("Vertical");
    float horizontalAxis = Input.GetAxis ("Horizontal");
    Vector3 stickInput = new Vector3 (horizontalAxis, 0, verticalAxis);

    // dir > 0 if target is in front
    // target is in FRONT if dot product is 1, and aligned
    // ship can only go forward and turn
    float dir = Vector3.Dot (stickInput.normalized, _playerShip.transform.forward);

    // Determine # of YAW degrees to apply to turn towards target
    Vector3 rotAxis = Vector3.Cross (Vector3.up, _playerShip.transform.forward);
    // Cross(up, forward) points to the ship's right in Unity's left-handed axes, so s is +1 when
    // the stick points to the right of the ship and -1 to the left. Mathf.Sign returns +1 for
    // zero.
    float s = Mathf.Sign (Vector3.Dot (stickInput, rotAxis));
    // Vector3.Angle is unsigned, from 0 to 180 degrees; s supplies the side.
    float ang = Vector3.Angle (stickInput, _playerShip.transform.forward);

    Vector3 currentVelocity = _playerShip.Rigid.velocity;
    // Example: a full stick 60 degrees off the ship's nose gives a magnitude of 1 and a dir of
    // 0.5, so thrust is 0.5. A stick pointing behind gives a negative dir, which sets thrust to 0
    // instead of reverse thrust.
    if (stickInput.magnitude * dir > 0) {
      _playerShip.Engines.ThrustImpulse = stickInput.magnitude * dir;
    } else {
      _playerShip.Engines.ThrustImpulse = 0;
    }

    // The turn is the angle divided by 60 with its side's sign: 30 degrees to the right gives 0.5,
    // and straight behind gives 3. This code does not clamp the value.
    if (stickInput.magnitude > 0 && Mathf.Abs (ang) > 0.01f) {
      if (s < 0) {
        _playerShip.Engines.TurnImpulse = -ang / 60;
      } else {
        _playerShip.Engines.TurnImpulse = ang / 60;
      }
    } else {
      _playerShip.Engines.TurnImpulse = 0;
    }

    // Turbo is on only while button 8 is held.
    _playerShip.Engines.TurboOn = Input.GetKey (KeyCode.Joystick1Button8);
  }

  void GamepadWeapons ()
  {
    if (_playerShip == null) {
      return;
    }

    // The aim point lies up to twice the turret range from the ship. The Y axis is subtracted, so
    // its sign is flipped relative to world z. Example: with a range of 10, a full right stick
    // aims 20 units along +x.
    float horizontalAxis = Input.GetAxis ("Right Stick X Axis");
    float verticalAxis = Input.GetAxis ("Right Stick Y Axis");
    if (horizontalAxis != 0 || verticalAxis != 0) {
      Vector3 target = _playerShip.Position;
      target.x += horizontalAxis * _playerShip.Turrets.Range * 2;
      target.z -= verticalAxis * _playerShip.Turrets.Range * 2;
      _playerShip.Turrets.FireTarget = target;
      // On this path the turrets fire whenever the right stick is off center; aiming and firing
      // are one action.
      _playerShip.Turrets.Firing = true;
    } else {
      _playerShip.Turrets.Firing = false;
    }

    // Right trigger, missiles
    if (Input.GetAxis ("Right Trigger") != 0) {
      // Missiles.Fire is called on every frame the trigger reads nonzero, at the locked bridge or
      // at null.
      _playerShip.Missiles.Fire (MissileLockTarget);
    }

    // Left trigger, missile lock cycle
    if (Player.PlayerShip.Missiles.HasModules && Input.GetAxis ("Left Trigger") != 0) {
      // A held left trigger calls this every frame, but the 0.2 s lockTimer gate limits it to one
      // step per window.
      CycleMissileLock ();
    }
  }

  #endregion

  bool IsMouseKeyboardActive ()
  {
    // If a keyboard key is pressed, and there's no gamepad input
    if (Input.anyKeyDown && !IsControllerActive ()) {
      return true;
    }

    // If the mouse is moved
    if (Input.GetAxis ("Mouse X") != 0 || Input.GetAxis ("Mouse Y") != 0) {
      return true;
    }

    return false;
  }

  bool IsControllerActive ()
  {
    // If the thumbsticks are moved
    if (Input.GetAxis ("Left Stick X Axis") != 0 || Input.GetAxis ("Left Stick Y Axis") != 0 || Input.GetAxis ("Right Stick X Axis") != 0 || Input.GetAxis ("Right Stick Y Axis") != 0) {
      return true;
    }

    // If a gamepad button is pressed
    if (Input.GetKey (KeyCode.Joystick1Button0) || Input.GetKey (KeyCode.Joystick1Button1) || Input.GetKey (KeyCode.Joystick1Button2) || Input.GetKey (KeyCode.Joystick1Button3) || Input.GetKey (KeyCode.Joystick1Button4) || Input.GetKey (KeyCode.Joystick1Button5) || Input.GetKey (KeyCode.Joystick1Button6) || Input.GetKey (KeyCode.Joystick1Button7) || Input.GetKey (KeyCode.Joystick1Button8) || Input.GetKey (KeyCode.Joystick1Button9) || Input.GetKey (KeyCode.Joystick1Button10) || Input.GetKey (KeyCode.Joystick1Button11) || Input.GetKey (KeyCode.Joystick1Button12) || Input.GetKey (KeyCode.Joystick1Button13) || Input.GetKey (KeyCode.Joystick1Button14) || Input.GetKey (KeyCode.Joystick1Button15) || Input.GetKey (KeyCode.Joystick1Button16) || Input.GetKey (KeyCode.Joystick1Button17) || Input.GetKey (KeyCode.Joystick1Button18) || Input.GetKey (KeyCode.Joystick1Button19)) {
      return true;
    }

    return false;
  }

  #region Weapon Systems

  /// <summary>
  /// The default forward value is the one used by the callers in this file.
  /// </summary>
  void CycleMissileLock (bool forward = true)
  {
    if (_playerShip == null) {
      return;
    }

    // This ignores calls that come within 0.2 s of the last lock change; see the MissileLock
    // setter.
    if (lockTimer < 0.2f) {
      return;
    }

    // Find all valid targets
    List<Ship> targetList = new List<Ship> ();
    foreach (Ship ship in GameWorld.Ships) {
      if (ValidMissileLock (ship)) {
        targetList.Add (ship);
      }
    }

    // Sort targets in order of distance
    targetList.Sort (DistanceCompare);

    if (_missileLock == null) {
      if (targetList.Count > 0) {
        MissileLock = targetList [0];
      }
    } else {
      // With no valid targets the current lock is kept, even if it has gone out of range.
      if (targetList.Count == 0) {
        return;
      } else if (targetList.Count == 1) {
        MissileLock = targetList [0];
        return;
      } else {
        // IndexOf returns -1 when the current lock is no longer valid, so a forward step gives 0,
        // the nearest target. Example: with 3 targets and the lock at index 2, the step gives 3,
        // which wraps to 0.
        int index = targetList.IndexOf (_missileLock);
        if (forward) {
          index++;
        } else {
          index--;
        }
        if (index >= targetList.Count) {
          index = 0;
        }
        if (index < 0) {
          index = targetList.Count - 1;
        }
        MissileLock = targetList [index];
      }
    }
  }

  /// <summary>
  /// Counts the seconds since the lock last changed; Update adds Time.deltaTime to it every in-game
  /// frame.
  /// </summary>
  private float lockTimer;

  /// <summary>
  /// Squared lengths give the same order as true distances without a square root. The distances are
  /// measured from the tracked player position, not from _playerShip.Position.
  /// </summary>
  int DistanceCompare (Ship ship1, Ship ship2)
  {
    float distance1 = (ship1.Position - Player.PlayerPosition).sqrMagnitude;
    float distance2 = (ship2.Position - Player.PlayerPosition).sqrMagnitude;
    if (distance1 < distance2) {
      return -1;
    }
    if (distance1 > distance2) {
      return 1;
    }
    else {
      return 0;
    }
  }

  /// <summary>
  /// A valid candidate is alive, has an owner that is an enemy of the player's owner, and lies
  /// within missile range of the player ship. The caller must make sure _playerShip is not null.
  /// </summary>
  bool ValidMissileLock (Ship candidate)
  {
    if (candidate == null || !candidate.IsAlive) {
      return false;
    }
    if (!_playerShip.Owner.IsEnemy (candidate.Owner)) {
      return false;
    }
    float distance = Vector3.Distance (_playerShip.Position, candidate.Position);
    if (distance > _playerShip.Missiles.Range) {
      return false;
    }
    return true;
  }

  /// <summary>
  /// This picks the ship whose center is closest to the click point, counting only ships within
  /// their Radius + 2 of it. No alive, team or range check is made. If no ship qualifies, target
  /// stays null and the lock is cleared.
  /// </summary>
  void RightClickLock ()
  {
    Vector3 clickPoint = MousePosition;

    float closestDist = float.MaxValue;
    Ship target = null;

    foreach (Ship ship in GameWorld.Ships) {
      float dist = Vector3.Distance (clickPoint, ship.Position);
      if (dist < closestDist && dist < ship.Radius + 2) {
        target = ship;
        closestDist = dist;
      }
    }
    MissileLock = target;
  }

  #endregion
}
