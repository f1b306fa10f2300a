// Stand-in for UnityEngine's Animation and AnimationClip: which clip plays, and for how long.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
    }

    /// <summary>The host makes one with its name and length.</summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();
        private string _playing;
        private float _startTime;

        public WrapMode wrapMode { get; set; }

        public void AddClip(AnimationClip clip, string newName)
        {
            _clips[newName] = clip;
        }

        public void CrossFade(string animation)
        {
            if (!_clips.ContainsKey(animation))
            {
                Debug.LogError("The animation state " + animation + " could not be played because it couldn't be found!");
                return;
            }
            _playing = animation;
            _startTime = Time.time;
        }

        /// <summary>A clip played Once stops after its length.</summary>
        public bool isPlaying
        {
            get { return _playing != null && (wrapMode != WrapMode.Once || Time.time - _startTime < _clips[_playing].length); }
        }

        public bool IsPlaying(string name)
        {
            return isPlaying && _playing == name;
        }

        public void Stop()
        {
            _playing = null;
        }
    }
}
