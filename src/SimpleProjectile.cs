/*
 * Projectile whose tint alpha fades out over its last fadeTime seconds; reuse restores the tint.
 */
using UnityEngine;

public class SimpleProjectile : Projectile {

	public Renderer visual;
	public Light _light;

	public float fadeTime = 0.1f;

	private Color _normalColor;

	protected override void Awake() {
		base.Awake();
		_normalColor = visual.material.GetColor("_TintColor");
	}

	protected override void Update() {
		base.Update();

		if (Age > maxLife - fadeTime) {
			// Goes from 1 to 0; 0.05 s left with fadeTime 0.1 halves the alpha.
			var factor = (maxLife-Age)/fadeTime;
			var color = _normalColor;
			color.a *= factor;
			visual.material.SetColor("_TintColor", color);
		}
	}

	public override void Recommission() {
		base.Recommission();

		visual.material.SetColor("_TintColor", _normalColor);
	}
}
