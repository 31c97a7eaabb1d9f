using System;
using UnityEngine;

[RequireComponent(typeof(Owner))]
public class Health : MonoBehaviour, IPoolableComponent
{
    public event Action<Health> OnKilled;

    public float current;
    public float maxHealth;
    public int armorRating;

    Rigidbody _rigid;
    Owner _owner;

    /// <summary>
    /// Returns 0 when max is below 1, which avoids a divide by zero; a current value above max is
    /// clamped as a side effect.
    /// </summary>
    public float HealthPercent
    {
        get
        {
            if(maxHealth < 1)
            {
                return 0;
            }

            if(current > maxHealth)
            {
                Debug.LogError("Current greater than max");
                current = maxHealth;
                return 1;
            }

            return current / maxHealth;
        }
    }

    public bool IsAlive
    {
        get
        {
            if(this == null || gameObject == null)
            {
                return false;
            }

            if (!gameObject.activeSelf)
            {
                return false;
            }

            return current > 0;
        }

        // True restores full health; false sets health to zero without raising OnKilled.
        set
        {
            current = value ? maxHealth : 0;
        }
    }

    public Rigidbody Rigidbody
    {
        get
        {
            if(_rigid == null)
            {
                _rigid = GetComponentInParent<Rigidbody>();
            }
            return _rigid;
        }
    }

    public Owner Owner {
        get
        {
            if(_owner == null)
            {
                _owner = GetComponentInParent<Owner>();
            }
            return _owner;
        }
    }

    private void OnEnable()
    {
        VisibilityManager.RegisterHealth(this);
    }

    public void Kill()
    {
        current = 0;
        Die();
    }

    /// <summary>
    /// Returns the damage actually applied after armour, capped at current health. Die fires on
    /// the hit that takes health to zero, not again on hits on an already dead target.
    /// </summary>
    public float TakeDamage(float amount)
    {
        var armorProtected = ArmorProtection(amount, armorRating);
        amount -= armorProtected;
        if(amount > current)
        {
            amount = current;
        }
        current -= amount;

        if(amount > 0 && current <= 0)
        {
            Die();
        }

        return amount;
    }

    public void Repair(float amount)
    {
        current += amount;
        if (current > maxHealth)
            current = maxHealth;
    }

    public virtual void Die()
    {
        if (OnKilled != null)
        {
            OnKilled(this);
        }
    }

    public void Recommission()
    {
        current = maxHealth;
    }

    /// <summary>
    /// Log-mean of two bounds: an upper bound of rating% of the damage, and the lower bound
    /// (1-0.95^bonus)*damage. With rating 50 and damage 100 the bounds are 50 and about 2.5, giving
    /// about 15.9 absorbed. The result is capped at 99% of the damage, so some damage always gets
    /// through.
    /// </summary>
    private float ArmorProtection(float damage, int armorRating)
    {
        if(armorRating < 1 || damage <= 0)
        {
            return 0;
        }

        float bonus = armorRating * 0.01f;

        float upperThreshold = bonus * damage;
        if(upperThreshold > damage)
        {
            upperThreshold = damage;
        }

        float assumedThreshold = (1 - Mathf.Pow(0.95f, bonus)) * damage;

        // A rating of exactly 100 makes both bounds' logs related so the result stays defined;
        // zero damage returns above, since both logs would be negative infinity.
        float actualThreshold = (upperThreshold - assumedThreshold) / (Mathf.Log(upperThreshold) - Mathf.Log(assumedThreshold));

        if(actualThreshold > damage * 0.99f)
        {
            actualThreshold = damage * 0.99f;
        }
        return actualThreshold;
    }
}
