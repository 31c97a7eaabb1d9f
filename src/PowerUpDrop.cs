using UnityEngine;

public class PowerUpDrop : Drop {
	
	public ShipPowerUp powerUpPrefab;

    private float timer;

    public float destroyAfter = 20f;

    private void Update()
    {
        timer += Time.deltaTime;
        // Once the timer passes destroyAfter this branch runs every frame, adding another
        // SmoothRemove each time.
        if(timer >= destroyAfter)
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
