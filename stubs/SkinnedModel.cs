// Small working replacement for the runtime types of the XNA skinning sample (SkinnedModel), with
// this project's additions: keyframes copied into a list of structs for faster playback.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }
        /// <summary>Bind pose of each bone, relative to its parent.</summary>
        public List<Matrix> BindPose { get; private set; }
        /// <summary>Inverse of each bone's bind pose in model space.</summary>
        public List<Matrix> InverseBindPose { get; private set; }
        /// <summary>Index of each bone's parent, -1 for the root.</summary>
        public List<int> SkeletonHierarchy { get; private set; }
    }

    public class AnimationClip
    {
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        public TimeSpan Duration { get; private set; }
        /// <summary>Keyframes of all bones, sorted by time.</summary>
        public List<Keyframe> Keyframes { get; private set; }
        public List<KeyframeStruct> KeyframesStructs { get; private set; }

        /// <summary>
        /// Copies the keyframes into KeyframesStructs the first time it is called.
        /// </summary>
        public void moveToStructs()
        {
            if (KeyframesStructs != null)
                return;
            KeyframesStructs = new List<KeyframeStruct>(Keyframes.Count);
            foreach (Keyframe keyframe in Keyframes)
                KeyframesStructs.Add(new KeyframeStruct(keyframe));
        }
    }

    public class Keyframe
    {
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }
        public Matrix Transform { get; private set; }
    }

    public struct KeyframeStruct
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;

        public KeyframeStruct(Keyframe keyframe)
        {
            Bone = keyframe.Bone;
            Time = keyframe.Time;
            Transform = keyframe.Transform;
        }
    }
}
