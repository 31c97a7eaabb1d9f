/*
 * Serializable settings for one depth band of a parallax volume: area size, height range, element
 * count, a container for the spawned objects and weighted prefab choices. Init loads the choices
 * into a WeightedSelector and skips null prefabs. ChooseElement builds the selector on first use
 * and returns null when there are no selections.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ParallaxRegion {
	public float width = 1000f;
	public float height = 1000f;
	public float near = 100f;
	public float far = 10f;
	public int maxElements;
	public Transform container;
	public List<PrefabSelection> selections;
	public Transform[] elements;

	WeightedSelector<GameObject> selector;

	public void Init() {
		selector = new WeightedSelector<GameObject>();
		foreach (var p in selections) {
			// A null prefab is logged and skipped, so it can never be chosen.
			if (p.prefab == null) {
				Debug.LogError(p + " prefab was null, not allowed for parallax volumes");
				continue;
			}
			selector[p.prefab] = p.weight;
		}
	}

	public GameObject ChooseElement() {
		if (selector == null) {
			Init();
		}
		if (selections.Count == 0) {
			return null;
		}
		return selector.ChooseElement();
	}
}
