/*
 * Plays game sounds from a fixed pool of AudioSources created in Init. PlaySound looks up the
 * entry for the requested sound and takes the first idle source in the pool. It picks one of the
 * entry's clips at random and plays it at the given world position. The listener follows the
 * player, raised by micElevation. Init must run before PlaySound, because the lookup and the pool
 * are created there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : Manager<SoundManager> {
    public enum GameSound {
        TURRET_WARMUP = 100,
        TURRET_FIRE = 101,
        MISSILE_LAUNCH = 201,
        MISSILE_BLAST = 205,
        PROJECTILE_IMPACT = 500,
        SHIP_COLLISION = 501,
        MODULE_BREAK = 601,
        MODULE_SHATTER = 602,
        MODULE_DEATH = 610,
        WARP_OUT = 1001,
        WARP_IN = 1002,
        PICKUP_DEFAULT = 2001
    }

    public List<SoundEntry> gameSounds;
    public AudioSource audioPrefab;
    public float micElevation = 0;
    public AudioListener microphone;
    public bool gameSoundsEnabled = true;

    // Upper bound on how many audio sources to have
    public int maxAudioSources =10;
    /// <summary>
    /// These are static, so they are shared by all instances and rebuilt by every Init call.
    /// </summary>
    private static Dictionary<GameSound, SoundEntry> soundLookup;
    private static List<AudioSource> audioSources;

    /// <summary>
    /// When every pooled source is busy, the sound is dropped with a warning instead of adding a
    /// new source.
    /// </summary>
    public static void PlaySound(GameSound sound, Vector3 position, float volume = 0.5f) {
        if (!Instance.gameSoundsEnabled) {
            return;
        }
        AudioSource audioSource = GetAudioSource();
        if (audioSource == null) {
            Debug.LogWarning("Out of audio sources");
            return;
        }
        SoundEntry entry;
        // A missing key leaves entry null, and the check below then logs that there are no sound
        // entries.
        soundLookup.TryGetValue(sound, out entry);
        if (entry != null && entry.sounds != null && entry.sounds.Count > 0) {
            AudioClip clip;
            if (entry.sounds.Count == 1) {
                clip = entry.sounds[0];
            } else {
                int choice = UnityEngine.Random.Range(0, entry.sounds.Count);
                clip = entry.sounds[choice];
            }
            audioSource.clip = clip;
            audioSource.volume = volume;
            audioSource.transform.position = position;
            audioSource.Play();
        } else {
            Debug.Log("No sound entries for " + sound);
        }
    }

    private static AudioSource GetAudioSource() {
        foreach (AudioSource audioSource in audioSources) {
            if (!audioSource.isPlaying)
                return audioSource;
        }
        return null;
    }

    public override void Init() {
        base.Init();
        soundLookup = new Dictionary<GameSound, SoundEntry>();
        foreach (SoundEntry entry in gameSounds) {
            // Indexer assignment means a later entry for the same sound replaces an earlier one.
            soundLookup[entry.gameSound] = entry;
        }

        audioSources = new List<AudioSource>();
        // maxAudioSources caps how many sounds can play at once. With 0, every PlaySound call
        // finds no free source.
        for (int i = 0; i < maxAudioSources; i++) {
            AudioSource audio = Instantiate(audioPrefab);
            audio.transform.parent = transform;
            audioSources.Add(audio);
        }
    }
    void Update() {
        microphone.transform.position = Player.PlayerPosition + Vector3.up * micElevation;
    }
}

[System.Serializable]
public class SoundEntry {
    public SoundManager.GameSound gameSound;
    public List<AudioClip> sounds;
}
