// Stand-in for the SgMotion skinned animation library, part of the renderer, which is not available
// here. A skinned model holds only the names of its bones and clips; a controller plays clips by
// their length and keeps every bone at its rest pose. Its content reader loads the placeholders.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SgMotion
{
    public class SkinnedModelBone
    {
        public SkinnedModelBone(string name, int index)
        {
            Name = name;
            Index = index;
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
    }

    public class SkinnedModelBoneCollection : Dictionary<string, SkinnedModelBone>
    {
    }

    public class AnimationClip
    {
        public AnimationClip(string name, TimeSpan duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; private set; }
        public TimeSpan Duration { get; private set; }
    }

    public class SkinnedModel
    {
        public SkinnedModelBoneCollection SkeletonBones { get; } = new SkinnedModelBoneCollection();
        public Dictionary<string, AnimationClip> AnimationClips { get; } = new Dictionary<string, AnimationClip>();
    }

    /// <summary>
    /// Reads the bone names, then the clip names with their lengths in seconds.
    /// </summary>
    public class SkinnedModelReader : ContentTypeReader<SkinnedModel>
    {
        protected override SkinnedModel Read(ContentReader input, SkinnedModel existingInstance)
        {
            SkinnedModel model = new SkinnedModel();
            int bones = input.ReadInt32();
            for (int i = 0; i < bones; i++)
            {
                string name = input.ReadString();
                model.SkeletonBones.Add(name, new SkinnedModelBone(name, i));
            }
            int clips = input.ReadInt32();
            for (int i = 0; i < clips; i++)
            {
                string name = input.ReadString();
                model.AnimationClips.Add(name, new AnimationClip(name, TimeSpan.FromSeconds(input.ReadSingle())));
            }
            return model;
        }
    }
}

namespace SgMotion.Controllers
{
    public enum InterpolationMode { None, Linear, Cubic, Spherical, Short }

    public class AnimationController
    {
        private AnimationClip clip;
        private TimeSpan time;

        public AnimationController(SkinnedModelBoneCollection skeletonBones)
        {
            SkinnedBoneTransforms = new Matrix[skeletonBones.Count];
            for (int i = 0; i < SkinnedBoneTransforms.Length; i++)
                SkinnedBoneTransforms[i] = Matrix.Identity;
            Speed = 1;
        }

        public float Speed { get; set; }
        public InterpolationMode OrientationInterpolation { get; set; }
        public bool LoopEnabled { get; set; }
        public Matrix[] SkinnedBoneTransforms { get; private set; }
        public AnimationClip CurrentClip { get { return clip; } }

        /// <summary>
        /// True while a clip runs: always when it loops, else until its length has passed.
        /// </summary>
        public bool IsPlaying { get { return clip != null && (LoopEnabled || time < clip.Duration); } }

        // Every bone stays at rest, so which bones a controller drives, and whose pose it
        // follows, changes nothing here.
        public void AddControlledBone(string boneName)
        {
        }

        public void RemoveFromControlledBonesList(string boneName)
        {
        }

        public void StartClip(AnimationClip animationClip)
        {
            clip = animationClip;
            time = TimeSpan.Zero;
        }

        public void CrossFade(AnimationClip animationClip, TimeSpan fadeTime)
        {
            StartClip(animationClip);
        }

        public Matrix[] GetHalfSkinnedBoneTransforms()
        {
            return SkinnedBoneTransforms;
        }

        public void SetParentControllerHalfSkinnedBoneTransforms(Matrix[] transforms)
        {
        }

        public void Update(TimeSpan elapsedTime, Matrix parent)
        {
            if (clip == null)
                return;
            time += TimeSpan.FromTicks((long)(elapsedTime.Ticks * Speed));
            if (LoopEnabled && clip.Duration > TimeSpan.Zero)
                time = TimeSpan.FromTicks(time.Ticks % clip.Duration.Ticks);
        }
    }
}
