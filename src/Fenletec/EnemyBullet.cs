/*
 * A projectile fired by shooter enemies. Fire pushes it left once, and on the first physics step
 * after it passes x = 0 it hurts the controller's wall, leaves an explosion and destroys itself.
 */
using UnityEngine;

namespace Fenletec
{
    public class EnemyBullet : MonoBehaviour
    {
        public float fireForce = 100;
        public Rigidbody2D body;
        public Collider2D bulletCollider;
        public int damage = 1;
        public GameObject explosionPrefab;

        public void Fire() {
            // One-off push along negative x; physics carries the body from then on.
            Vector2 force = new Vector2(-fireForce, 0);
            body.AddForce(force);
        }

        void FixedUpdate() {
            if (transform.position.x < 0) {
                FenletecGameController controller = FindObjectOfType<FenletecGameController>();
                controller.wall.Hurt(damage);
                
                Instantiate<GameObject>(explosionPrefab).transform.position = transform.position;

                Destroy(gameObject);
            }
        }
    }
}
