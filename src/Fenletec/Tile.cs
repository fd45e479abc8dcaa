/*
 * An enemy block that moves left one unit per Advance call, reads its health and damage from the
 * controller's config on Awake, and hurts the controller's wall once it crosses x = -0.5. Type
 * flags choose its health and special behaviour. Shooters fire an EnemyBullet on each advance,
 * exploders damage nearby tiles and possibly the wall when killed, and a boss's death calls
 * TryShowWin. Every hit on a live tile raises the controller's combo.
 */
using System;
using UnityEngine;

namespace Fenletec
{
    public class Tile : MonoBehaviour
    {
        public Vector3 targetPosition;
        public float health = 5;
        public float startHealth = 5;
        public bool isBoss = false;
        public int attackDamage = 1;
        public int explodeDamage = 2;
        public int explodeWallDamage = 3;
        public bool isShooter = false;
        public bool isExploder = false;
        public bool isTough = false;
        public HealthBar healthBar;
        public EnemyBullet bulletPrefab;
        public GameObject explosionPrefab;
        public Animator animator;
        public AudioClip hitSound;
        public AudioClip crashSound;
        public AudioClip explodeSound;
        public AudioClip[] shootSounds;
        public PlayAudioEvent hitSoundEvent;

        private float moveSpeed = 5;

        private FenletecGameController gameController;

        void Awake()
        {
            // Config values are read here, so tiles must be created after the controller's config
            // has been loaded.
            gameController = FindObjectOfType<FenletecGameController>();
            
            // Flags are checked in a fixed order, so a tile with several set takes the first
            // match: exploder, shooter, tough, boss, then normal. Boss health comes from the
            // current level rather than the enemy table.
            if (isExploder) {
                startHealth = gameController.config.enemyHealth.exploder;
            } else if (isShooter) {
                startHealth = gameController.config.enemyHealth.shooter;
            } else if (isTough) {
                startHealth = gameController.config.enemyHealth.tough;
            } else if (isBoss) {
                startHealth = gameController.config.levels[gameController.levelNum].bossHealth;
            } else {
                startHealth = gameController.config.enemyHealth.normal;
            }

            health = startHealth;

            explodeDamage = gameController.config.enemyDamage.explode;
            attackDamage = gameController.config.enemyDamage.wall;
            explodeWallDamage = gameController.config.enemyDamage.explodeWall;

            // Runs after the config values are read, so a boss reaching the wall deals 99999
            // instead of the configured amount.
            if (isBoss) {
                attackDamage = 99999;
            }

            UpdateHealthBar();

            hitSoundEvent = new PlayAudioEvent(AudioEventTypeEnum.SFX, hitSound, 1.0f);
        }

        void UpdateHealthBar()
        {
            // The fraction is floored at 0.1 so a damaged tile still shows a sliver of bar: 1
            // health of 20 gives 0.05, shown as 0.1.
            float healthPercentage = (float)health / (float)startHealth;
            if (healthPercentage < 0.1f) {
                healthPercentage = 0.1f;
            }
            healthBar.UpdateBar(healthPercentage);
        }

        public void Hit(float damage)
        {
            // A tile at zero health ignores further hits. Destroy only takes effect at the end of
            // the frame, so a chain of explosions can reach a dead tile again; this guard stops it
            // scoring combo, dying or exploding a second time.
            if (health <= 0) {
                return;
            }
            gameController.PlaySFX(hitSound, 0.6f);
            gameController.ComboIncrease();
            
            health -= damage;
            UpdateHealthBar();

            animator.SetTrigger("Hit");

            if (health <= 0) {
                if (isBoss) {
                    gameController.TryShowWin();
                } else if (isExploder) {
                    //Hit other tiles
                    Tile[] tiles = FindObjectsOfType<Tile>();
                    foreach (Tile t in tiles)
                    {
                        if (t == this) {
                            continue;
                        }
                        float dst = (transform.position - t.transform.position).magnitude;
                        bool inDamageRange = false;
                        // The 0.9 to 1.9 band catches the eight surrounding grid cells, at
                        // distance 1 or about 1.41, and excludes tiles two cells away at distance
                        // 2. A neighbouring exploder killed here explodes in turn through the same
                        // Hit call.
                        if (dst > 0.9f && dst < 1.9f) {
                            inDamageRange = true;
                        }
                        if (inDamageRange) {
                            t.Hit(explodeDamage);
                        }
                    }
                    // Only an exploder in the column touching the wall, below x = 0.1, also hurts
                    // the wall.
                    if (transform.position.x < 0.1f) {
                        gameController.wall.Hurt(explodeWallDamage);
                    }
                    
                    // Spawns nine explosion effects covering the 3 by 3 cells centred on the tile.
                    for (int x=-1; x <= 1; x++) {
                        for (int y=-1; y <= 1; y++) {
                            Instantiate<GameObject>(explosionPrefab).transform.position = transform.position + new Vector3(x, y, 0);
                        }
                    }
                    gameController.PlaySFX(explodeSound, 0.6f);
                }
                Destroy(gameObject);
            }
        }

        void FixedUpdate()
        {
            // Each step eases the tile a fraction of the remaining distance toward targetPosition,
            // so movement slows as it arrives.
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * moveSpeed);
            // Crossing x = -0.5 counts as reaching the wall. The wall takes attackDamage and the
            // tile is removed without a Hit, so no combo is added.
            if (transform.position.x <= -0.5f) {
                Debug.Log(attackDamage);
                gameController.wall.Hurt(attackDamage);
                Instantiate<GameObject>(explosionPrefab).transform.position = transform.position;
                gameController.PlaySFX(crashSound, 0.6f);
                Destroy(gameObject);
            }
        }

        public void Advance()
        {
            // The target moves even when the tile is already past the wall line; the early return
            // only skips shooting.
            targetPosition += new Vector3(-1, 0, 0);
            if (transform.position.x <= -0.5f)
            {
                return;
            }

            if (isShooter) {
                EnemyBullet b = GameObject.Instantiate<EnemyBullet>(bulletPrefab);
                b.transform.position = transform.position + new Vector3(-1, 0, 0);
                b.Fire();
                // The new bullet ignores collisions with this tile and with every bullet, tile and
                // fireball present at this moment, so it passes through them on its way to x = 0.
                Physics2D.IgnoreCollision(GetComponent<Collider2D>(), b.GetComponent<Collider2D>());

                //Make sure you bullet doesnt hit other enemys
                foreach (EnemyBullet bullet in FindObjectsOfType<EnemyBullet>()) {
                    Physics2D.IgnoreCollision(bullet.GetComponent<Collider2D>(), b.GetComponent<Collider2D>());
                }
                foreach (Tile tile in FindObjectsOfType<Tile>()) {
                    Physics2D.IgnoreCollision(tile.GetComponent<Collider2D>(), b.GetComponent<Collider2D>());
                }
                foreach (Fireball fireball in FindObjectsOfType<Fireball>()) {
                    Physics2D.IgnoreCollision(fireball.GetComponent<Collider2D>(), b.GetComponent<Collider2D>());
                }

                // Random.Range with int bounds excludes the upper bound, so any result is a valid
                // index; shootSounds must not be empty.
                gameController.PlaySFX(shootSounds[UnityEngine.Random.Range(0, shootSounds.Length)], 0.6f);
            }
        }
    }
}
