/*
 * Draws a health bar by setting the sprite's width to a fraction of 0.8 units and tinting it red
 * at a quarter or less.
 */
using UnityEngine;

namespace Fenletec
{
    public class HealthBar : MonoBehaviour
    {
        public GameObject bar;
        public Sprite lowSprite;
        public SpriteRenderer barSpriteRenderer;

        float barWidth = 0.8f;

        public bool scretchBasedOnValue = false;

        public void UpdateBar(float fraction)
        {
            // fraction is clamped to 0..1, so 0.5 gives a width of 0.4 while the height stays
            // 0.25. The red tint applies once fraction is 0.25 or lower.
            if (fraction > 1) {
                fraction = 1;
            }
            if (fraction < 0) {
                fraction = 0;
            }
            barSpriteRenderer.size = new Vector2(fraction * barWidth, 0.25f);

            if (fraction <= 0.25f) {
                barSpriteRenderer.color = new Color(1,0,0);
            }
        }
    }
}
