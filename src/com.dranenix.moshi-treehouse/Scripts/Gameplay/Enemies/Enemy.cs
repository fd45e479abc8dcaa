using UnityEngine;

// Something in the treehouse that is tapped away: each hit takes one point of health, and it dies at none.
public abstract class Enemy : MonoBehaviour {

    protected float health;

    /// <summary>
    /// One hit; dies when no health is left.
    /// </summary>
    public void Damage() {
        if (health <= 0) {
            return;
        }
        health -= 1;
        if (health <= 0) {
            Die();
        }
    }

    /// <summary>
    /// Removes the enemy.
    /// </summary>
    public virtual void Die() {
        Destroy(gameObject);
    }
}
