/*
 * The wall's health drives its bar every frame, and the first time Hurt takes health to zero or
 * below, the game ends.
 */
using UnityEngine;

namespace Fenletec
{
    public class Wall : MonoBehaviour
    {
        public int health = 5;
        public int startHealth = 5;
        public HealthBar healthBar;

        private FenletecGameController gameController;

        void Awake()
        {
            gameController = FindObjectOfType<FenletecGameController>();
        }

        void Update()
        {
            // For example, health 3 out of 5 fills the bar to 0.6.
            healthBar.UpdateBar((float)health / (float)startHealth);
        }

        public void Hurt(int damage)
        {
            // Once health is at zero or below, further hits are ignored, so Hurt triggers GameOver
            // only once.
            if (health <= 0) {
                return;
            }
            health -= damage;

            if (health <= 0) {
                gameController.GameOver();
            }
        }
    }
}
