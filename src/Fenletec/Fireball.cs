/*
 * A player shot that moves under physics and damages any Tile it collides with. Fire sets its
 * direction, damage and sprite. Each collision first checks for a Tile, then keeps horizontal
 * speed from dropping too low. FixedUpdate grows the shot in from zero scale, turns it to face its
 * motion, and removes it once it has almost stopped.
 */
using UnityEngine;

namespace Fenletec
{
    public class Fireball : MonoBehaviour
    {
        public float fireForce = 100;
        public float damage = 1;
        [SerializeField]
        Rigidbody2D body;
        [SerializeField]
        Collider2D fireballCollider;
        [SerializeField]
        GameObject MissPrefab;
        [SerializeField]
        GameObject HitPrefab;
        [SerializeField]
        AudioClip impactSound;
        [SerializeField]
        FenletecGameController gameController;
        [SerializeField]
        SpriteRenderer _renderer;
        [SerializeField]
        Sprite[] _levelSprites;
        /// <summary>
        /// fireAngle is in radians, measured from straight up toward +x: 0 fires along +y and π/2
        /// fires along +x. upgradeLevel indexes _levelSprites and must lie within it.
        /// </summary>
        public void Fire(float fireAngle, float damage, int upgradeLevel) {
            Vector2 force = new Vector2(Mathf.Sin(fireAngle), Mathf.Cos(fireAngle)) * fireForce;
            body.AddForce(force);
            transform.localScale = new Vector3(0, 0, 0);
            this.damage = damage;
            _renderer.sprite = _levelSprites[upgradeLevel];
        }

        private void Awake() {
            // Any serialized reference is replaced by the scene's controller found at wake-up.
            gameController = FindObjectOfType<FenletecGameController>();
        }

        void OnCollisionEnter2D(Collision2D collision) {
            Tile tile = collision.gameObject.GetComponent<Tile>();
            if (tile != null) {
                Instantiate<GameObject>(HitPrefab).transform.position = transform.position;
                tile.Hit(damage);
            } else {
                Instantiate<GameObject>(MissPrefab).transform.position = transform.position;
                gameController.PlaySFX(impactSound, 1.2f);
            }

            // Raises a slow horizontal speed to 3 while keeping overall speed, so the shot cannot
            // stall moving vertically. For velocity (1, 4), speed is √17, x becomes 3 and y
            // becomes √(17 − 9) ≈ 2.83. Below speed 3 the root of a negative gives NaN, so y
            // becomes 0. An x of exactly 0 counts as positive.
            float minVelocity = 3.0f;
            if (Mathf.Abs(body.velocity.x) < minVelocity) {
                float mul = body.velocity.x >= 0 ? 1f: -1f;
                float velocity = body.velocity.magnitude;
                if (velocity == 0) {
                    velocity = 0.1f;
                }
                Vector2 velVector = body.velocity;
                velVector.x = mul * minVelocity;
                velVector.y = (body.velocity.y < 0 ? -1f : 1f) * Mathf.Sqrt(velocity * velocity - velVector.x * velVector.x);
                if (float.IsNaN(velVector.y)) {
                    velVector.y = 0;
                }
                body.velocity = velVector;
            }
        }
        void FixedUpdate() {
            // Time.deltaTime inside FixedUpdate returns the fixed step, so growth and turning
            // rates follow the physics rate.
            transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(1, 1, 1), Time.deltaTime * 5);
            float angle = Mathf.Atan2(body.velocity.y, body.velocity.x) * Mathf.Rad2Deg;
            float angleOld = transform.localEulerAngles.z;

            transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(angleOld, angle, Time.deltaTime * 40));
            if (body.velocity.magnitude < 0.01f) {
                Destroy(gameObject);
            }
        }
    }
}
