using UnityEngine;

public class PowerUpDrop : Drop {
	
	public ShipPowerUp powerUpPrefab;

    private float timer;

    public float destroyAfter = 20f;

    private void Update()
    {
        timer += Time.deltaTime;
        // The collider is off once the fade is added, so it is added once.
        if(timer >= destroyAfter && Collider.enabled)
        {
            Collider.enabled = false;
            var fade = gameObject.AddComponent<SmoothRemove>();
            fade.OnRemoveComplete = OnRemoveComplete;
        }
    }

    public override void PickedUp (Ship ship){
		base.PickedUp(ship);
		var power = Instantiate(powerUpPrefab);
		power.AddToShip(ship);
	}

    void OnRemoveComplete()
    {
        Destroy(gameObject);
    }
}
