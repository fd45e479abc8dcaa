// Stand-in for GAF Media's GAF Unity plugin, internal part (GAFInternal.Core, GAFInternal.Data), written for this
// project from its callers: the movie-clip interface the clip events pass, sequence data and the clip settings.
using System;
using UnityEngine;

namespace GAFInternal.Core
{
    public interface IGAFMovieClip
    {
        uint getCurrentFrameNumber();
    }
}

namespace GAFInternal.Data
{
    public enum GAFWrapMode
    {
        Once,
        Loop
    }

    /// <summary>A named run of frames of a clip; frames are numbered from 1 and both ends are included.</summary>
    [Serializable]
    public class GAFSequenceData
    {
        private GAFSequenceData() { }

        public GAFSequenceData(string name, uint startFrame, uint endFrame)
        {
            this.name = name;
            this.startFrame = startFrame;
            this.endFrame = endFrame;
        }

        public string name { get; private set; }
        public uint startFrame { get; private set; }
        public uint endFrame { get; internal set; }
    }

    [Serializable]
    public class GAFAnimationPlayerSettings
    {
        public bool playAutomatically = true;
        public uint targetFPS = 30;
        public GAFWrapMode wrapMode = GAFWrapMode.Loop;
        public Vector2 pivotOffset = Vector2.zero;
        public string spriteLayerName = "Default";
        public int spriteLayerValue;
    }
}
