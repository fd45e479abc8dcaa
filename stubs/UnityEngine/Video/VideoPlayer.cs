// Stand-in for Unity's video player (UnityEngine.Video), written for this project from its callers. Nothing is
// decoded or shown: the player keeps its source, url, audio routing and play state; Prepare completes on the next
// frame (or reports an error for a missing local file or an empty source), and a playing video's time runs with the
// real-time clock (Unity's default DSP time) until its length has passed, when loopPointReached fires. There is no
// video data, so every video is taken to last PlaceholderLength seconds.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }

    /// <summary>A Behaviour in Unity; a MonoBehaviour here so that the frame loop runs its Update.</summary>
    public sealed class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        internal const double PlaceholderLength = 1.0;
        private const int PlaceholderWidth = 16, PlaceholderHeight = 9;

        public bool playOnAwake = true;
        public bool isLooping;
        public VideoSource source = VideoSource.VideoClip;
        public string url = "";
        public VideoAudioOutputMode audioOutputMode = VideoAudioOutputMode.AudioSource;

        private readonly Dictionary<ushort, bool> _audioTracks = new Dictionary<ushort, bool>();
        private readonly Dictionary<ushort, AudioSource> _audioSources = new Dictionary<ushort, AudioSource>();
        private bool _preparing, _prepared, _playWhenPrepared, _playing;
        private double _time;
        private Texture _texture;

        [field: NonSerialized] public event EventHandler prepareCompleted;
        [field: NonSerialized] public event EventHandler loopPointReached;
        [field: NonSerialized] public event ErrorEventHandler errorReceived;

        public bool isPlaying { get { return _playing; } }

        /// <summary>The frame the player renders to; exists once the video is prepared.</summary>
        public Texture texture { get { return _texture; } }

        public void EnableAudioTrack(ushort trackIndex, bool enabled) { _audioTracks[trackIndex] = enabled; }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { _audioSources[trackIndex] = source; }

        public void Prepare()
        {
            if (!_prepared) _preparing = true;
        }

        public void Play()
        {
            if (_prepared) _playing = true;
            else
            {
                _preparing = true;
                _playWhenPrepared = true;
            }
        }

        public void Pause()
        {
            _playing = false;
            _playWhenPrepared = false;
        }

        /// <summary>Stops the video, rewinds it and lets go of the prepared content.</summary>
        public void Stop()
        {
            _playing = _preparing = _prepared = _playWhenPrepared = false;
            _time = 0;
            _texture = null;
        }

        private void Start()
        {
            if (playOnAwake && !_preparing && !_prepared && HasContent()) Play();
        }

        private void Update()
        {
            if (_preparing)
            {
                FinishPreparing();
                return;
            }
            if (!_playing) return;
            _time += Time.unscaledDeltaTime;
            if (_time < PlaceholderLength) return;
            if (isLooping) _time -= PlaceholderLength;
            else
            {
                _time = PlaceholderLength;
                _playing = false;
            }
            if (loopPointReached != null) loopPointReached(this);
        }

        private void FinishPreparing()
        {
            _preparing = false;
            string error = SourceError();
            if (error != null)
            {
                _playWhenPrepared = false;
                if (errorReceived != null) errorReceived(this, error);
                return;
            }
            _prepared = true;
            _time = 0;
            _texture = new RenderTexture(PlaceholderWidth, PlaceholderHeight, 0) { name = "VideoPlayer" };
            if (_playWhenPrepared)
            {
                _playWhenPrepared = false;
                _playing = true;
            }
            if (prepareCompleted != null) prepareCompleted(this);
        }

        private bool HasContent() { return source == VideoSource.Url && !string.IsNullOrEmpty(url); }

        private string SourceError()
        {
            if (source != VideoSource.Url) return "No video clip to play.";
            if (string.IsNullOrEmpty(url)) return "No url to play.";
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring("file://".Length)
                : url.Contains("://") ? null : url;
            if (path != null && !File.Exists(path)) return "Cannot read file: " + url;
            return null;
        }
    }
}
