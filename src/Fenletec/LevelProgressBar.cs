/*
 * Shows how much of the current level remains. Every frame it sizes a bar and moves a marker along
 * the bar's 3-unit length, based on the controller's turn count.
 */
using UnityEngine;

namespace Fenletec
{
    public class LevelProgressBar : MonoBehaviour
    {
        public FenletecGameController gameController;
        public GameObject bar;
        public SpriteRenderer marker;

        float _progress;
        float _barWidth = 3.0f;
        SpriteRenderer _barSpriteRenderer;

        private void Awake() {
            _barSpriteRenderer = bar.GetComponent<SpriteRenderer>();
        }

        private void Update() {
            // Skips frames while the config's levels array is still null, as it is in a default
            // FenletecConfig.
            if (gameController.config.levels != null) {
                // Example: turn 3 of 12 waves gives 0.25, inverted to 0.75, so the bar is 2.25
                // units wide and the marker sits at x = 2.25.
                _progress = (float)gameController.turnNum / gameController.config.levels[gameController.levelNum].waves.Length;

                if (_progress > 1) {
                    _progress = 1;
                }
                if (_progress < 0) {
                    _progress = 0;
                }
                _progress = 1 - _progress;
                _barSpriteRenderer.size = new Vector2(_progress * _barWidth, _barSpriteRenderer.size.y);
                marker.transform.localPosition = new Vector2(_progress * _barWidth, 0);
            }
        }
    }
}
