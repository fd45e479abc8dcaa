// Stand-in for Unity's CanvasScaler and GraphicRaycaster (UnityEngine.UI), written for this project from its callers.
// The scaler sets its root canvas' scaleFactor each frame; the raycaster marks a canvas whose graphics take pointer
// events (the EventSystem does the raycasting).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; Handle(); } }
        /// <summary>The canvas scale used in ConstantPixelSize mode.</summary>
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Math.Max(0.01f, value); Handle(); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; Handle(); } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; Handle(); } }

        protected override void OnEnable() { base.OnEnable(); Handle(); }
        protected virtual void Update() { Handle(); }

        /// <summary>ScaleWithScreenSize blends the width and height ratios to the reference resolution in log space, as Unity does.</summary>
        private void Handle()
        {
            Canvas canvas = gameObject == null ? null : GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || !isActiveAndEnabled) return;
            float scale = m_ScaleFactor;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float logWidth = (float)Math.Log(Screen.width / m_ReferenceResolution.x, 2);
                float logHeight = (float)Math.Log(Screen.height / m_ReferenceResolution.y, 2);
                scale = (float)Math.Pow(2, logWidth + (logHeight - logWidth) * m_MatchWidthOrHeight);
            }
            if (canvas.scaleFactor != scale) canvas.scaleFactor = scale;
        }
    }

    public class GraphicRaycaster : UIBehaviour { }
}
