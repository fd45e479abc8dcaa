// Stand-in for GAF Media's GAF Unity plugin (GAF.Core): the baked movie clip and the loader that feeds it from an
// AssetBundle, written for this project from its callers. Nothing is drawn: the clip keeps its sequence, current
// frame and settings, and advances frames over game time at settings.targetFPS.
// No GAF animation data exists in this port, so a sequence's frames are placeholders: every sequence name the game
// asks for gets its own run of PlaceholderSequenceFrames frames after the ones already known ("Default" spans them all).
// on_stop_play fires when stop() is called and each time playback reaches the end of the current sequence (then the
// clip stops in GAFWrapMode.Once and starts the sequence over in GAFWrapMode.Loop); the game relies on that to leave
// a "talk"/"taunt" pass and go back to "idle" (ShopKeeperView, GlumpifyPotion) and checks the frame (MoshlingView).
using System;
using System.Collections.Generic;
using GAFInternal.Core;
using GAFInternal.Data;
using UnityEngine;

namespace GAF.Core
{
    [RequireComponent(typeof(MeshRenderer))]
    public class GAFBakedMovieClip : MonoBehaviour, IGAFMovieClip
    {
        internal const uint PlaceholderSequenceFrames = 30;
        private const string DefaultSequence = "Default";

        [SerializeField] private GAFAnimationPlayerSettings m_Settings = new GAFAnimationPlayerSettings();
        [SerializeField] private List<GAFSequenceData> m_Sequences = new List<GAFSequenceData>();
        [SerializeField] private int m_SequenceIndex;
        [SerializeField] private uint m_CurrentFrame = 1;
        [SerializeField] private string m_AssetName;
        private bool m_IsPlaying;
        private bool m_Started;
        [NonSerialized] private float m_FrameTime;
        [NonSerialized] private MeshRenderer m_Renderer;

        [field: NonSerialized] public event Action<IGAFMovieClip> on_stop_play;

        public GAFAnimationPlayerSettings settings { get { return m_Settings; } }

        public GAFSequenceData currentSequence
        {
            get
            {
                EnsureSequences();
                return m_Sequences[m_SequenceIndex];
            }
        }

        public MeshRenderer cachedRenderer
        {
            get
            {
                if (m_Renderer == null)
                {
                    m_Renderer = GetComponent<MeshRenderer>();
                    if (m_Renderer == null) m_Renderer = gameObject.AddComponent<MeshRenderer>();
                }
                return m_Renderer;
            }
        }

        public uint getCurrentFrameNumber() { return m_CurrentFrame; }

        public void play()
        {
            GAFSequenceData sequence = currentSequence;
            if (m_CurrentFrame >= sequence.endFrame && m_Settings.wrapMode == GAFWrapMode.Once) m_CurrentFrame = sequence.startFrame;
            m_IsPlaying = true;
            m_Started = true;
        }

        public void pause()
        {
            m_IsPlaying = false;
            m_Started = true;
        }

        /// <summary>Stops playing, goes back to the first frame of the current sequence and fires on_stop_play.</summary>
        public void stop()
        {
            m_IsPlaying = false;
            m_Started = true;
            m_FrameTime = 0f;
            m_CurrentFrame = currentSequence.startFrame;
            if (on_stop_play != null) on_stop_play(this);
        }

        public void gotoAndStop(uint frameNumber)
        {
            m_CurrentFrame = ClampToSequence(frameNumber);
            m_FrameTime = 0f;
            m_IsPlaying = false;
            m_Started = true;
        }

        public void gotoAndPlay(uint frameNumber)
        {
            m_CurrentFrame = ClampToSequence(frameNumber);
            m_FrameTime = 0f;
            m_IsPlaying = true;
            m_Started = true;
        }

        /// <summary>Makes the named sequence current, at its first frame; a name the clip doesn't know gets placeholder frames.</summary>
        public void setSequence(string sequenceName, bool playImmediately = false)
        {
            EnsureSequences();
            int index = m_Sequences.FindIndex(s => s.name == sequenceName);
            if (index < 0)
            {
                uint start = m_Sequences[0].endFrame + 1;
                m_Sequences.Add(new GAFSequenceData(sequenceName, start, start + PlaceholderSequenceFrames - 1));
                m_Sequences[0].endFrame = start + PlaceholderSequenceFrames - 1;
                index = m_Sequences.Count - 1;
            }
            m_SequenceIndex = index;
            if (playImmediately) gotoAndPlay(m_Sequences[index].startFrame);
            else gotoAndStop(m_Sequences[index].startFrame);
        }

        /// <summary>Rebuilds the clip from its settings: the renderer takes the sprite layer and order again.</summary>
        public void reload()
        {
            cachedRenderer.sortingLayerName = m_Settings.spriteLayerName;
            cachedRenderer.sortingOrder = m_Settings.spriteLayerValue;
        }

        /// <summary>Sets the colour multiplier and offset the GAF shader applies, on the clip's materials.</summary>
        public void setColorAndOffset(Color colorMultiplier, Vector4 colorOffset)
        {
            foreach (Material material in getSharedMaterials().Values)
            {
                material.SetColor("_CustomColorMultiplier", colorMultiplier);
                material.SetColor("_CustomColorOffset", new Color(colorOffset.x, colorOffset.y, colorOffset.z, colorOffset.w));
            }
        }

        /// <summary>The materials the clip draws with, by atlas name (one shared material per clip here).</summary>
        public Dictionary<string, Material> getSharedMaterials()
        {
            Material material = cachedRenderer.sharedMaterial;
            return new Dictionary<string, Material> { { AtlasName(), material } };
        }

        internal void LoadFromBundle(AssetBundle bundle, string assetName)
        {
            m_AssetName = assetName;
            Material material = cachedRenderer.sharedMaterial;
            if (material != null && string.IsNullOrEmpty(material.name)) material.name = AtlasName();
            reload();
        }

        private string AtlasName() { return (string.IsNullOrEmpty(m_AssetName) ? name.Replace("(Clone)", "") : m_AssetName) + "_atlas"; }

        private void EnsureSequences()
        {
            if (m_Sequences.Count == 0) m_Sequences.Add(new GAFSequenceData(DefaultSequence, 1, PlaceholderSequenceFrames));
            if (m_SequenceIndex >= m_Sequences.Count) m_SequenceIndex = 0;
        }

        private uint ClampToSequence(uint frameNumber)
        {
            GAFSequenceData sequence = currentSequence;
            return Math.Clamp(frameNumber, sequence.startFrame, sequence.endFrame);
        }

        private void Start()
        {
            if (!m_Started && m_Settings.playAutomatically) play();
        }

        private void Update()
        {
            if (!m_IsPlaying || m_Settings.targetFPS == 0) return;
            float frameDuration = 1f / m_Settings.targetFPS;
            m_FrameTime += Time.deltaTime;
            while (m_IsPlaying && m_Settings.targetFPS > 0 && m_FrameTime >= frameDuration)
            {
                m_FrameTime -= frameDuration;
                frameDuration = 1f / m_Settings.targetFPS;
                GAFSequenceData sequence = currentSequence;
                if (m_CurrentFrame < sequence.endFrame) m_CurrentFrame++;
                else if (m_Settings.wrapMode == GAFWrapMode.Loop) m_CurrentFrame = sequence.startFrame;
                if (m_CurrentFrame < sequence.endFrame) continue;
                // The pass of the sequence is over: the end frame is showing.
                if (m_Settings.wrapMode == GAFWrapMode.Once) m_IsPlaying = false;
                if (on_stop_play != null) on_stop_play(this);
            }
        }
    }

    /// <summary>Sets the GAFBakedMovieClip of its object up from the animation of that name in an AssetBundle.</summary>
    public class GAFAssetBundleLoader : MonoBehaviour
    {
        [SerializeField] private AssetBundle m_Bundle;
        [SerializeField] private string m_AssetName;

        public GAFBakedMovieClip Setup(AssetBundle bundle, string assetName)
        {
            m_Bundle = bundle;
            m_AssetName = assetName;
            GAFBakedMovieClip clip = GetComponent<GAFBakedMovieClip>();
            if (clip == null) clip = gameObject.AddComponent<GAFBakedMovieClip>();
            clip.LoadFromBundle(m_Bundle, m_AssetName);
            return clip;
        }
    }
}
