/*
 * Shows a running frame rate averaged over the last ten unscaled frame times on every build. Debug
 * builds also map developer keys to game actions: pausing, scaling the unpaused time scale,
 * cycling the player through the world's ships, quick save and load with the save logged as
 * indented JSON, killing the player ship's origin module and opening the station screen.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class DevUtil : MonoBehaviour
{
    public Text fpsDisplay;

    private float[] fpsSamples;
    private int fpsIndex;

    private GameData quickSave;

    private void Start() {
        fpsSamples = new float[10];
    }

    private void Update() {
        FpsSample();

        if (!Debug.isDebugBuild)
            return;

        //Pause

        if (Input.GetKeyDown(KeyCode.Escape)) {
            GameManager.IsPaused = !GameManager.IsPaused;
        }

        //Timescale

        if (Input.GetKeyDown(KeyCode.KeypadMinus)) {
            GameManager.unpausedTimeScale *= 0.75f;

            // 0.75 and 1.333 nearly undo each other, so snapping within 0.1 of 1 lets a minus then
            // a plus return to exactly 1: 0.75 × 1.333 = 0.99975 becomes 1.
            if (Mathf.Abs(GameManager.unpausedTimeScale - 1) < 0.1f) {
                GameManager.unpausedTimeScale = 1;
            }
        }

        if (Input.GetKeyDown(KeyCode.KeypadPlus)) {
            GameManager.unpausedTimeScale *= 1.333f;
            

            if (Mathf.Abs(GameManager.unpausedTimeScale - 1) < 0.1f) {
                GameManager.unpausedTimeScale = 1;
            }

            Debug.Log(GameManager.unpausedTimeScale);
        }

        //Keypad enter to change ship

        if (Input.GetKeyDown(KeyCode.KeypadEnter) && Player.PlayerShip != null) {
            var ships = GameWorld.Ships;
            int index = ships.IndexOf(Player.PlayerShip);

            // A player ship missing from GameWorld.Ships leaves the selection unchanged; after the
            // last ship it wraps to the first.
            if (index >= 0) {
                index++;
                if (index >= ships.Count) {
                    index = 0;
                }

                Player.PlayerShip = ships[index];
            }
        }
        
        //Save/load

        if (Input.GetKeyDown(KeyCode.F6)) {
            quickSave = GameManager.QuickSave();

            var savedJson = JsonConvert.SerializeObject(quickSave, Formatting.Indented);

            Debug.Log(savedJson);
        }

        if (Input.GetKeyDown(KeyCode.F7)) {
            GameManager.QuickLoad();
        }

        if (Input.GetKeyDown(KeyCode.F9) && Player.PlayerShip != null) {
            Player.PlayerShip.GetModuleAt(HexCoordinates.Origin).Health.Kill();
        }

        if (Input.GetKeyDown(KeyCode.F10)) {
            Manager<UIManager>.Instance.stationScreen.OpenStation();
        }
    }

    private void FpsSample() {
        if (fpsIndex >= fpsSamples.Length) {
            fpsIndex = 0;
        }

        fpsSamples[fpsIndex] = Time.unscaledDeltaTime;

        float total = 0;
        for (int i = 0; i < fpsSamples.Length; i++) {
            total += fpsSamples[i];
        }

        // Example: ten samples of 0.02 s total 0.2, giving 10 / 0.2 = 50 FPS.
        int finalFps = (int)(fpsSamples.Length / total);

        fpsIndex++;

        if (fpsDisplay != null) {
            fpsDisplay.text = "FPS: " + finalFps;
        }
    }
}
