/*
 * Plays UI sounds by enum, toggles the Edgedar fader through ShowEdgedar, and runs a tutorial
 * overlay that fades once the player gives input. Everything goes through the static Instance from
 * Manager<UIManager>, so Play and ShowTutorial need this manager in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

public enum UISound
{
    MISSING,
    OPEN_STATION,
    CLOSE_STATION,
    BUTTON_HOVER,
    PANEL_OPEN,
    MISSILE_LOCK,
}

public class UIManager : Manager<UIManager>
{
    public StationUI stationScreen;
    public Edgedar edgedar;
    public CanvasGroup tutorialScreen;

    public bool showTutorial;

    public Dictionary<UISound, AudioClip> uiSounds;

    private AudioSource _audio;

    public static bool ShowEdgedar { set { Instance.edgedar.Fader.Visible = value; } }

    public static void ShowTutorial()
    {
        Instance.tutorialScreen.gameObject.SetActive(true);
        Instance.tutorialScreen.alpha = 1;
        Instance.tutorialTimer = 0;
        Instance.inputDetected = false;
    }

    private float tutorialTimer;
    private bool inputDetected;

    void Awake()
    {
        _audio = GetComponent<AudioSource>();

        if (uiSounds == null)
        {
            uiSounds = new Dictionary<UISound, AudioClip>();
        }

        // Activating the station screen object lets its Awake run, which fetches its Animator
        // before any station call.
        if (stationScreen != null && !stationScreen.gameObject.activeSelf)
        {
            stationScreen.gameObject.SetActive(true);
        }
    }

    void Start()
    {
        if (showTutorial)
        {
            ShowTutorial();
        }
    }

    void Update()
    {
        tutorialTimer += Time.unscaledDeltaTime;

        if (Input.GetMouseButtonDown(0) || Input.anyKey)
        {
            inputDetected = true;
        }

        // The overlay fades only after it has been up over a second and some input came in; alpha
        // drops by 1 per unscaled second, so a full fade takes one second.
        if (tutorialTimer > 1 && inputDetected)
        {
            tutorialScreen.alpha = Mathf.MoveTowards(tutorialScreen.alpha, 0, Time.unscaledDeltaTime);
        }
    }

    public override void Init()
    {
    }

    public static void Play(UISound sound)
    {
        // Unregistered sounds play the clip stored under MISSING instead.
        if (Instance.uiSounds.ContainsKey(sound))
        {
            Instance._audio.PlayOneShot(Instance.uiSounds[sound]);
        }
        else
        {
            Instance._audio.PlayOneShot(Instance.uiSounds[UISound.MISSING]);
        }
    }
}
