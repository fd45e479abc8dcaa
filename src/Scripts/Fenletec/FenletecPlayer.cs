/*
 * Moves the player and fires its bursts on each physics step. The body eases toward
 * targetPosition, which the controller sets. While the controller is Aiming, the aim arrow turns
 * to fireAngle and a circle cast sizes the beam. Fire starts a burst, and fireballs then spawn
 * about every fireInterval until shotsPerBurst have gone. fireAngle is recomputed from the mouse
 * only while no burst is running, so every shot in a burst shares one angle.
 */
using UnityEngine;

namespace Fenletec
{
    public class FenletecPlayer : MonoBehaviour
    {
        public bool isFiring;
        public float fireAngle;
        public Vector3 targetPosition;

        public float fireInterval = .1f;
        public int shotsPerBurst = 8;

        /// <summary>
        /// fireTimer accumulates time between shots, and shotNum counts the shots in the current
        /// burst.
        /// </summary>
        public float fireTimer;
        public int shotNum;

        public Fireball fireballPrefab;

        public FenletecGameController gameController;
        public Camera gameCamera;
        public AudioClip fireSound;
        public PlayAudioEvent fireSoundEvent;

        public AimArrow aimArrow;
        public GameObject beam;
        public SpriteRenderer beamSprite;
        public SpriteRenderer beamTipSprite;
        public GameObject beamLeftEdge;
        public GameObject beamRightEdge;
        public float beamWidth;

        public Animator gunAnimator;

        private float moveSpeed = 5;

        public GameObject mouseMin;
        public Transform playerTarget;

        public Transform GetPlayerTarget() {
            return playerTarget;
        }

        public void Fire()
        {
            isFiring = true;
            shotNum = 0;
            // Starting the timer at fireInterval makes the first fireball spawn on the next
            // physics step.
            fireTimer = fireInterval;
        }

        void Awake()
        {
            // Until the controller sets a target, the player holds its starting position.
            targetPosition = transform.position;
            fireSoundEvent = new PlayAudioEvent(AudioEventTypeEnum.SFX, fireSound, 1f);
        }

        void FixedUpdate()
        {
            //Move toward the target position
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * moveSpeed);

            if(gameController.gameState == GameState.Aiming)
            {
                //Direction mouse is from player
                aimArrow.transform.localEulerAngles = new Vector3(0, 0, (90f - fireAngle * Mathf.Rad2Deg));
                RaycastHit2D hit = Physics2D.CircleCast(aimArrow.transform.position, beamWidth, new Vector2(Mathf.Sin(fireAngle), Mathf.Cos(fireAngle)));
                beamSprite.transform.localScale = new Vector2(hit.distance / beamSprite.size.x * 5, 1);
                beamTipSprite.transform.localPosition = new Vector3(hit.distance, 0, 0);
            }

            if (isFiring)
            {
                fireTimer += Time.deltaTime;
                if (fireTimer > fireInterval)
                {
                    CreateFireball();
                    // Subtracting instead of zeroing keeps the leftover time, so the shot spacing
                    // averages out to fireInterval.
                    fireTimer -= fireInterval;
                    gunAnimator.SetTrigger("Fire");
                }
            }
            else
            {
                Vector3 playerPos = gameCamera.WorldToScreenPoint(transform.position);
                playerPos.z = 0;

                Vector3 mouseTarget = Input.mousePosition;
                Vector3 minPos = gameCamera.WorldToScreenPoint(mouseMin.transform.position);
                minPos.z = 0;

                // Clamps the aim so the mouse is never treated as being left of mouseMin.
                if (mouseTarget.x < minPos.x)
                {
                    mouseTarget.x = minPos.x;
                }
                
                Vector3 v3 = mouseTarget - playerPos;
                // Atan2(x, y) rather than (y, x) measures the angle from the up axis, which
                // matches the (sin, cos) direction used in the circle cast.
                fireAngle = Mathf.Atan2(v3.x, v3.y);
            }
        }

        private void CreateFireball()
        {
            Fireball fireball = Instantiate(fireballPrefab);
            fireball.transform.position = transform.position;

            // The new fireball ignores collisions with the player, with other fireballs and with
            // enemy bullets.
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), fireball.GetComponent<Collider2D>());
            foreach (Fireball otherBullet in FindObjectsOfType<Fireball>())
            {
                Physics2D.IgnoreCollision(otherBullet.GetComponent<Collider2D>(), fireball.GetComponent<Collider2D>());
            }

            foreach (EnemyBullet otherBullet in FindObjectsOfType<EnemyBullet>())
            {
                Physics2D.IgnoreCollision(otherBullet.GetComponent<Collider2D>(), fireball.GetComponent<Collider2D>());
            }

            int upgradeLevel;
            // With shotsPerBurst 8, shots 0 to 3 use the front upgrade level and shots 4 to 7 use
            // the back level. That level selects the damage from config.
            if (shotNum < 4)
            {
                upgradeLevel = gameController.frontUpgradeLevel;
            }
            else
            {
                upgradeLevel = gameController.backUpgradeLevel;
            }
            float damage = gameController.config.fireballDamageValues[upgradeLevel];
            fireball.Fire(fireAngle, damage, upgradeLevel);
            shotNum += 1;

            // Ending the burst re-enables mouse tracking of fireAngle on the next step.
            if (shotNum >= shotsPerBurst)
            {
                isFiring = false;
            }
            
            gameController.PlaySFX(fireSound, 1.2f);
        }
    }
}
