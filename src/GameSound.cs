/*
 * Each Play call plays one clip chosen at random from variants, then draws the next clip in
 * advance. A call made while the source is already playing is dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class GameSound : MonoBehaviour {

    public List<AudioClip> variants;

    private AudioSource _audio;
    private AudioSource Audio {
        get {
            if (_audio == null) {
                _audio = GetComponent<AudioSource>();
            }
            return _audio;
        }
    }

    void Awake() {
        Audio.clip = ChooseClip();
    }

    public void Play() {
        if (Audio.isPlaying) return;
        Audio.PlayOneShot(Audio.clip);
        Audio.clip = ChooseClip();
    }

    private AudioClip ChooseClip() {
        // With no variants, the chosen clip is null.
        if (variants.Count == 0)
            return null;
        return variants[UnityEngine.Random.Range(0, variants.Count)];
    }
}
