/*
 * Pairs a drop prefab with its weight; Dropper reads a null drop as the default frequency.
 */
using UnityEngine;

[System.Serializable]
public class DropEntry {
    public Drop drop;
    public int frequency;
}
