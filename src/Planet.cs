/*
 * Base for planet types. Each frame it finds a Star among its parent's children, passes that
 * star's position to the atmosphere material's _SunPos, and spins the visual about axis. Seed,
 * visual scale and rotation period are saved through PlanetData. Setting Seed to a new value calls
 * GenerateFromSeed, which is virtual and empty here.
 */
using UnityEngine;

public abstract class Planet : PersistentObject {
	public Color mapTint = Color.white;
	public Transform visual;
	public Renderer atmosphereRenderer;

	public Vector3 axis;
	public float rotationPeriod;

	int _seed;
	Star star;

	public int Seed {
		get {
			return _seed;
		}
		set {
			// Only a changed value regenerates. A fresh planet's seed starts at 0, so loading seed
			// 0 never calls GenerateFromSeed.
			if (_seed != value) {
				_seed = value;
				GenerateFromSeed(_seed);
			}
		}
	}

	public float Scale { 
		get {
			return visual.transform.localScale.x;
		}
	}

	void Update () {
		// The search repeats every frame until a sibling Star is found.
		if (star == null) {
			FindStar();
		}
		if (star != null && atmosphereRenderer != null) {
			var sunp = Shader.PropertyToID("_SunPos");
			atmosphereRenderer.material.SetVector(sunp, star.Position);
		}
		if (rotationPeriod > 0f) {
			// One full turn a rotation period, in seconds.
			visual.Rotate(axis.normalized * (360f / rotationPeriod * Time.deltaTime));
		}
	}

	public virtual void GenerateFromSeed(int seed) {
		
	}

	public override PersistentData GetSaveData() {
		var data = new PlanetData();
		PopulateDefaultSave(data);
		
		data.seed = Seed;
		// Only the x scale is saved; loading applies it to all three axes.
		data.scale = visual.transform.localScale.x;
		data.rotationPeriod = rotationPeriod;
		return data;
	}

	public override void LoadFromData (PersistentData data) {
		base.LoadFromData(data);
		var planetData = (PlanetData)data;
		visual.transform.localScale = new Vector3(planetData.scale, planetData.scale, planetData.scale);
		rotationPeriod = planetData.rotationPeriod;
		// Seed is assigned last, so any GenerateFromSeed call it triggers sees the restored scale
		// and period.
		Seed = planetData.seed;
	}

	protected void FindStar() {
		// Each child overwrites star, so it ends null when no sibling has a Star.
		foreach (Transform t in transform.parent) {
			star = t.GetComponent<Star>();
			if (star != null) {
				break;
			}
		}
	}
}

[System.Serializable]
public class PlanetData : PersistentData {
	public int seed;
	public float scale;
	public float rotationPeriod;
}
