/*
 * Fires a ship's turret modules in turn, limited by a charge timer and reactor energy. Update
 * recomputes the combined rate from each module's rate times efficacy and builds up charge. While
 * Firing is set, it spends every ready shot at FireTarget; Fire(Vector3) takes one shot at a given
 * point.
 */
using UnityEngine;

public class TurretSystem : ShipSystem<TurretModule>
{
    public bool Firing { get; set; }

    public Vector3 FireTarget { get; set; }

    public float FireRate
    {
        get { return fireRate; }
    }

    public float Damage
    {
        get { return Ship.Stats.GetStatValue(Stat.PLASMA_DAMAGE);  }
    }

    public float Range
    {
        get { return Ship.Stats.GetStatValue(Stat.PLASMA_RANGE);  }
    }

    public const float FIRE_ENERGY = 2f;

	private float fireCharge;
	private int fireIndex;

	private float fireRate;

    public bool IsReadyToFire
    {
        get
        {
            if (FireRate == 0f) return false;
            if (Ship.Reactor.Energy < FIRE_ENERGY) return false;
            // Example: a rate of 4 gives a 0.25 second interval, so the system is ready once the
            // charge passes 0.25 and energy is at least 2.
            return fireCharge > 1 / FireRate;
        }
    }

	void Update ()
    {
        fireRate = 0;
        foreach (var module in modules)
        {
            fireRate += module.fireRate * module.Efficacy;
        }

        if (fireRate <= 0) return;

        // Charge stops growing once it reaches one interval, so idle time does not bank a burst of
        // shots.
        if (fireCharge < 1 / fireRate)
        {
            fireCharge += Time.deltaTime;
        }

        if (Firing)
        {
            while (IsReadyToFire)
            {
                Fire();
            }
        }
    }

    public void Fire(Vector3 targetPos)
    {
        if (IsReadyToFire)
        {
            FireTarget = targetPos;
            Fire();
        }
    }

    private void Fire()
    {
        // Wraps the index, which also covers a module list that shrank since the last shot.
        if (fireIndex >= modules.Count) fireIndex = 0;
        var module = modules[fireIndex];
        ++fireIndex;
        var projectile = module.Fire(FireTarget + Random.insideUnitSphere * 0.5f);
        projectile.damage = Damage;
        projectile.Range = Range;
        // Each shot spends one interval of charge and FIRE_ENERGY of reactor energy.
        fireCharge -= 1 / FireRate;

        Ship.Reactor.DrawEnergy(FIRE_ENERGY);
    }
}
