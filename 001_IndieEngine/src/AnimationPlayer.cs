#region File Description
//-----------------------------------------------------------------------------
// AnimationPlayer.cs
//
// This class stores the current animation clip, along with a matrix
// array showing the position for each bone at this time index, and code
// for converting this into a renderable world space matrix array that can
// be passed to the SkinnedEffect.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SkinnedModel;
#endregion

namespace IndieEngine
{
    public class AnimationPlayer 
    {
        #region Fields
        /// <summary>
        /// Compared against the clip passed to StartClip, so restarting the same clip reuses
        /// nextKeyframes instead of rebuilding it.
        /// </summary>
        private SkinnedModel.AnimationClip currentClipValue;


        /// <summary>
        /// Playback position, on the same time scale as the keyframes' Time values, not relative to
        /// the start of the range.
        /// </summary>
        private TimeSpan currentTimeValue;


        /// <summary>
        /// [currentKeyframeBegin, currentKeyframeEnd) is one group of keyframes sharing a single
        /// time stamp: the latest group timed below the current time, or the range's first group.
        /// It only moves forward, except for the reset when time goes backwards.
        /// </summary>
        int currentKeyframeBegin;
        int currentKeyframeEnd;

        bool looped;
        /// <summary>
        /// True until the first StartClip. Set true again when a non-looping range runs past its
        /// last keyframe during a relative update.
        /// </summary>
        bool isFinished = true;

        /// <summary>
        /// subanimationBegin is the first keyframe index played; subanimationEnd is one past the
        /// last, so the range is [begin, end).
        /// </summary>
        int subanimationBegin;
        int subanimationEnd;

        public bool IsFinished
        {
            get { return isFinished; }
            set { isFinished = value; }
        }

        Matrix[] boneTransforms;
        Matrix[] worldTransforms;
        Matrix[] skinTransforms;
        bool[] wasBoneTransformed;
        /// <summary>
        /// nextKeyframes[i] is the index of the next keyframe after i that targets the same bone,
        /// or the keyframe count when there is none.
        /// </summary>
        int[] nextKeyframes;

        SkinningData skinningDataValue;

        #endregion

        /// <summary>
        /// Constructs a new animation player.
        /// </summary>
        public AnimationPlayer(SkinningData skinningData)
        {
            if (skinningData == null)
                throw new ArgumentNullException("skinningData");

            skinningDataValue = skinningData;

            // Every per-bone array is sized from the bind pose bone count and indexed by bone
            // number; nextKeyframes stays null until StartClip builds it.
            boneTransforms = new Matrix[skinningData.BindPose.Count];
            worldTransforms = new Matrix[skinningData.BindPose.Count];
            skinTransforms = new Matrix[skinningData.BindPose.Count];
            wasBoneTransformed = new bool[skinningData.BindPose.Count];
        }

        /// <summary>
        /// Scans forward from each keyframe for the next one on the same bone. Example: bones
        /// 0,1,0,1 give nextKeyframes 2,3,4,4, where 4 (the count) means no successor.
        /// </summary>
        private void buildNextKeyframes(SkinnedModel.AnimationClip clip)
        {
			clip.moveToStructs();
            nextKeyframes = new int[clip.KeyframesStructs.Count];
            for (int i = 0; i < clip.KeyframesStructs.Count; i++)
            {
                KeyframeStruct keyframe = clip.KeyframesStructs[i];
                int nextIndex = i + 1;
                for (; nextIndex < clip.KeyframesStructs.Count; nextIndex++)
                {
                    if (clip.KeyframesStructs[nextIndex].Bone == keyframe.Bone)
                        break;
                }
                nextKeyframes[i] = nextIndex;
            }
        }

        /// <summary>
        /// Returns the first index whose Time is at or after time, or the keyframe count if none
        /// qualifies.
        /// </summary>
        public int findStartKeyframe(SkinnedModel.AnimationClip clip, TimeSpan time)
        {
            clip.moveToStructs();
            int index = 0;
            for (; index < clip.KeyframesStructs.Count; index++)
            {
                if (time <= clip.KeyframesStructs[index].Time)
                    break;
            }
            return index;
        }

        /// <summary>
        /// Returns the first index whose Time is strictly after time. Example: times 0,0,1,1,2 with
        /// time 1 give start 2 and end 4, so the range [2,4) covers both keyframes at 1.
        /// </summary>
        public int findEndKeyframe(SkinnedModel.AnimationClip clip, TimeSpan time)
        {
            clip.moveToStructs();
            int index = 0;
            for (; index < clip.KeyframesStructs.Count; index++)
            {
                if (time < clip.KeyframesStructs[index].Time)
                    break;
            }
            return index;
        }

        /// <summary>
        /// subanimationEndKeyframe is exclusive, and subanimationStartKeyframe must be a valid
        /// keyframe index because its Time is read directly.
        /// </summary>
        public void StartClip(SkinnedModel.AnimationClip clip, int subanimationStartKeyframe, int subanimationEndKeyframe, bool looped)
        {
            if (clip == null)
                throw new ArgumentNullException("clip");

            subanimationBegin = subanimationStartKeyframe;
            subanimationEnd = subanimationEndKeyframe;

            if (currentClipValue != clip)
            {
                buildNextKeyframes(clip);
            }

            currentClipValue = clip;

            // Playback starts at the time of the range's first keyframe, not at zero.
            currentTimeValue = clip.KeyframesStructs[subanimationBegin].Time;

            currentKeyframeBegin = subanimationBegin;
            // An empty window; the first UpdateBoneTransforms grows it over the first time group.
            currentKeyframeEnd = currentKeyframeBegin;

            // Resets every bone to the bind pose, so bones with no keyframes in the range show
            // their bind pose instead of a pose left by the previous clip.
            skinningDataValue.BindPose.CopyTo(boneTransforms, 0);
            this.looped = looped;
            isFinished = false;
        }


        /// <summary>
        /// Advances the current animation position.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime,
                                  Matrix rootTransform)
        {
            // World transforms read boneTransforms and skin transforms read worldTransforms, so
            // this order is required.
            UpdateBoneTransforms(time, relativeToCurrentTime);
            UpdateWorldTransforms(rootTransform);
            UpdateSkinTransforms();
        }


        /// <summary>
        /// Helper used by the Update method to refresh the BoneTransforms data.
        /// </summary>
        public void UpdateBoneTransforms(TimeSpan time, bool relativeToCurrentTime)
        {
            if (currentClipValue == null)
                throw new InvalidOperationException(
                            "AnimationPlayer.Update was called before StartClip");

            IList<KeyframeStruct> keyframes = currentClipValue.KeyframesStructs;

            // Length spans the range's first and last keyframes. Example: keys at 0.5s and 2.5s
            // give a length of 2s.
            KeyframeStruct last = keyframes[subanimationEnd - 1];
            TimeSpan length = last.Time - keyframes[subanimationBegin].Time;

            // A range whose keys all share one time stamp shows the bind pose; currentTimeValue
            // and the transformed flags stay as they were.
            if (length == TimeSpan.Zero)
            {
                skinningDataValue.BindPose.CopyTo(boneTransforms, 0);
                return;
            }

            // Update the animation position.
            if (relativeToCurrentTime)
            {
                // In relative mode time is a delta added to the current position; in absolute mode
                // it is used as given, with no wrapping.
                time += currentTimeValue;

                // if end of clip reached, loop or stop
                while (time >= keyframes[subanimationEnd-1].Time && length > TimeSpan.Zero)
                {
                    if (looped)
                        time -= length;
                    else
                    {
                        isFinished = true;
                        break;
                    }
                }
            }

            // Once a non-looping position reaches the whole clip's Duration, the method returns
            // before changing anything, so the last pose and currentTimeValue stay in place.
            if (time >= currentClipValue.Duration && !looped)
                return;

            // If the position moved backwards, reset the keyframe index.
            if (time < currentTimeValue)
            {
                currentKeyframeBegin = subanimationBegin;
                currentKeyframeEnd = currentKeyframeBegin;
                skinningDataValue.BindPose.CopyTo(boneTransforms, 0);
            }

            // Cleared each call so the flags report only bones written during this update.
            resetWasBoneTransformed();

            currentTimeValue = time;

            findKeyframeEnd(keyframes);

            // Advances group by group while the next group's time is below the position. Example:
            // groups at 0s, 1s and 2s with position 1.5s leave Begin on the 1s group and End at
            // the 2s group.
            while (currentKeyframeEnd < subanimationEnd && currentTimeValue > keyframes[currentKeyframeEnd].Time)
            {
                currentKeyframeBegin = currentKeyframeEnd;
                findKeyframeEnd(keyframes);
            }

            // The blend factor is computed once, from the group's first keyframe and its same-bone
            // successor, and then reused for every keyframe in the group. If that first keyframe
            // has no successor in range, the factor stays 0.
            float previousPercent = 0;
            // Read keyframe matrices.
            for (int i = currentKeyframeBegin; i < currentKeyframeEnd; i++)
            {
                KeyframeStruct keyframe = keyframes[i];
                int index = nextKeyframes[i];
                if (index < subanimationEnd)
                {
                    if (i == currentKeyframeBegin)
                    {
                        TimeSpan timeBetween = currentTimeValue - keyframe.Time;
                        // Example: key at 1s, successor at 2s, position 1.5s gives 0.5. The clamp
                        // keeps the factor within [0,1].
                        previousPercent = (float)(timeBetween.TotalSeconds / (keyframes[index].Time - keyframe.Time).TotalSeconds);
                        previousPercent = MathHelper.Clamp(previousPercent, 0, 1);
                    }
                    // Lerp blends the two matrices element by element.
                    boneTransforms[keyframe.Bone] = Matrix.Lerp(keyframe.Transform, keyframes[index].Transform, previousPercent);
                    wasBoneTransformed[keyframe.Bone] = true;
                }
                else
                {
                    // With no later keyframe for this bone inside the range, the bone holds this
                    // keyframe's transform.
                    boneTransforms[keyframe.Bone] = keyframe.Transform;
                    wasBoneTransformed[keyframe.Bone] = true;
                }
            }
        }

        /// <summary>
        /// Moves currentKeyframeEnd past every keyframe whose time equals currentKeyframeBegin's,
        /// stopping at subanimationEnd.
        /// </summary>
        private void findKeyframeEnd(IList<KeyframeStruct> keyframes)
        {
            while (currentKeyframeEnd < subanimationEnd)
            {
                // if reached end of bone modifiers stack
                KeyframeStruct keyframe = keyframes[currentKeyframeEnd];
                if (keyframe.Time != keyframes[currentKeyframeBegin].Time)
                    break;
                currentKeyframeEnd++;
            }
        }

        /// <summary>
        /// Helper used by the Update method to refresh the WorldTransforms data.
        /// </summary>
        public void UpdateWorldTransforms(Matrix rootTransform)
        {
            // Root bone.
            worldTransforms[0] = boneTransforms[0] * rootTransform * new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, -1, 0, 0, 0, 0, 1);

            // Child bones.
            for (int bone = 1; bone < worldTransforms.Length; bone++)
            {
                // The root (bone 0) above is multiplied by rootTransform and then by a matrix that
                // negates Z. Each child uses its parent's world matrix, so every parent index must
                // be lower than its child's so the parent is computed first.
                int parentBone = skinningDataValue.SkeletonHierarchy[bone];

                worldTransforms[bone] = boneTransforms[bone] * worldTransforms[parentBone];
            }
        }


        /// <summary>
        /// Helper used by the Update method to refresh the SkinTransforms data.
        /// </summary>
        public void UpdateSkinTransforms()
        {
            for (int bone = 0; bone < skinTransforms.Length; bone++)
            {
                // The inverse bind pose moves a vertex from bind-pose model space into bone space
                // before the current world pose is applied.
                skinTransforms[bone] = skinningDataValue.InverseBindPose[bone] *worldTransforms[bone];
            }
        }


        /// <summary>
        /// Gets the current bone transform matrices, relative to their parent bones.
        /// </summary>
        public Matrix[] GetBoneTransforms()
        {
            // These getters return the player's own arrays, which the next update overwrites in
            // place.
            return boneTransforms;
        }


        /// <summary>
        /// Gets the current bone transform matrices, in absolute format.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return worldTransforms;
        }


        /// <summary>
        /// Gets the current bone transform matrices,
        /// relative to the skinning bind pose.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return skinTransforms;
        }

        public Boolean[] WasBoneTransformed()
        {
            // Index is the bone number; true only for bones written by the most recent
            // UpdateBoneTransforms that got past its early returns.
            return wasBoneTransformed;
        }

        public void resetWasBoneTransformed()
        {
            for (int i = 0; i < wasBoneTransformed.Length; i++)
                wasBoneTransformed[i] = false;
        }


        /// <summary>
        /// Gets the clip currently being decoded.
        /// </summary>
        public SkinnedModel.AnimationClip CurrentClip
        {
            get { return currentClipValue; }
        }


        /// <summary>
        /// Gets the current play position.
        /// </summary>
        public TimeSpan CurrentTime
        {
            get { return currentTimeValue; }
        }
    }
}
