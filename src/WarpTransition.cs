/*
 * Runs the player's warp as a three-stage state machine. Start records the ship's scale, spawns a
 * flash and aims at a point that lies overshoot world units past the destination along the
 * direction of travel. Update then steers the ship toward that point, shrinks it to shipScale,
 * moves it at a speed that falls with distance, and finally grows it back and ends once it
 * arrives. Controls stay blocked until the warp-in stage begins.
 */
using UnityEngine;

public class WarpTransition : GameTransition {

    public override bool BlocksControls {
        get {
            // Controls are released during WARP_IN, while the ship is still decelerating.
            if (state == WarpState.WARP_OUT || state == WarpState.MOVE) {
                return true;
            }
            return false;
        }
    }

    [System.NonSerialized]
    public SuperCoordinates destination;

    public GameObject warpFlashPrefab;
    public float topSpeed = 300;
    public float overshoot = 80;
    public Vector3 shipScale;

    private GameObject flashInstance;
    private WarpState state;
    private Vector3 normalScale;

    public Vector3 adjustedMapDest;

    void Start () {
        state = WarpState.WARP_OUT;
        // Kept so EndTransition can restore the ship's exact original scale instead of the
        // Vector3.one used while warping in.
        normalScale = Player.PlayerShip.transform.localScale;

        flashInstance = Instantiate(warpFlashPrefab);
        flashInstance.transform.position = Player.PlayerPosition;

        adjustedMapDest = destination.MapCoordinates;

        Vector3 normMapDist = (destination.MapCoordinates - GameWorld.PlayerCoordinates.MapCoordinates).normalized;
        
        // SECTOR_SIZE converts world units to map units; the overshoot of 80
        // world units shifts the target 0.02 map units past the destination.
        adjustedMapDest += normMapDist / SuperCoordinates.SECTOR_SIZE * overshoot;
        SoundManager.PlaySound(SoundManager.GameSound.WARP_OUT, Player.PlayerPosition, 0.5f);
    }

    void Update () {
        Vector3 mapDist = adjustedMapDest - GameWorld.PlayerCoordinates.MapCoordinates;
        // A maxRadiansDelta of Time.deltaTime turns the nose at up to one radian per second toward
        // the target point.
        Vector3 newDir = Vector3.RotateTowards(Player.PlayerShip.transform.forward, mapDist, Time.deltaTime, 0);
        Player.PlayerShip.transform.rotation = Quaternion.LookRotation(newDir);
        float worldDist = mapDist.magnitude * SuperCoordinates.SECTOR_SIZE;

        switch (state) {
            case WarpState.WARP_OUT:
                Player.PlayerShip.transform.localScale = Vector3.MoveTowards(Player.PlayerShip.transform.localScale, shipScale, Time.deltaTime * 4);
                // At 4 units per second the shrink is treated as done once it is within 0.01 of
                // shipScale, and then MOVE starts.
                float remaining = (Player.PlayerShip.transform.localScale - shipScale).magnitude;
                if (remaining < 0.01f) {
                    state = WarpState.MOVE;
                }
                flashInstance.transform.position = Player.PlayerPosition;
                break;
            case WarpState.MOVE:
                // Speed is half of distance plus overshoot, capped at topSpeed: with overshoot 80,
                // 600 units gives 340, clamped to 300, and 200 units gives 140.
                Player.PlayerShip.Rigid.velocity = Vector3.ClampMagnitude( mapDist.normalized * ((worldDist + overshoot) / 2 ), topSpeed);
                // The aim point lies overshoot past the destination, so reaching that distance
                // means the ship is about at the destination; warp-in starts there with a second
                // flash and sound.
                if (worldDist <= overshoot) {
                    state = WarpState.WARP_IN;
                    flashInstance = Instantiate(warpFlashPrefab);
                    flashInstance.transform.position = Player.PlayerPosition;
                    SoundManager.PlaySound(SoundManager.GameSound.WARP_IN, Player.PlayerPosition, 0.5f);
                }
                break;
            case WarpState.WARP_IN:
                // The same speed rule applies, so the ship slows from about 80 toward 40 as it
                // closes the last stretch.
                Player.PlayerShip.Rigid.velocity = Vector3.ClampMagnitude(mapDist.normalized * ((worldDist + overshoot) / 2), topSpeed);
                Player.PlayerShip.transform.localScale = Vector3.MoveTowards(Player.PlayerShip.transform.localScale, Vector3.one, Time.deltaTime * 4);
                if (flashInstance != null) {
                    flashInstance.transform.position = Player.PlayerPosition;
                }
                // Vector3.one has a magnitude of about 1.73, so the 0.95 threshold is met well
                // before full size, and EndTransition then snaps the ship to normalScale.
                if (Player.PlayerShip.transform.localScale.magnitude > 0.95f && worldDist < 1) {
                    EndTransition();
                }
                break;
        }
    }

    private void EndTransition () {
        Player.PlayerShip.transform.localScale = normalScale;
        // The transition is cleared before this object is destroyed.
        GameManager.ClearTransition();
        Destroy(this.gameObject);
    }

    private enum WarpState {
        WARP_OUT,
        MOVE,
        WARP_IN
    }
}
