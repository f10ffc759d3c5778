using System;
using System.Collections.Generic;
using System.Linq;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components.UI
{
	/// <summary>
	/// Keyframe animation over up to four channels (alpha, scale, position, color), each with its
	/// own sorted key list and interpolation type, that writes into the target's modifier values.
	/// </summary>
	public class UIAnimation
    {
        public enum InterpolationType
        {
            Linear,
            SinusoidHalfPI,
            SinusoidPI,
        }

        const int NumKeyTypes = (int)UIKey.KeyType.NumKeyTypes;

        /// <summary>
        /// Indexed by (int)UIKey.KeyType.
        /// </summary>
        List<UIKey>[] keys = new List<UIKey>[NumKeyTypes];
        InterpolationType[] interpolationTypes = new InterpolationType[NumKeyTypes];

        float time;
        bool isFinished;
        public bool IsFinished { get { return isFinished || forceFinished; } }
        bool forceFinished;
        
        UIElement target;
        public UIElement Target { get { return target; } set { target = value; } }

        /// <summary>
        /// A channel with an override here drives that element instead of Target.
        /// </summary>
        UIElement[] targetOverrides = new UIElement[NumKeyTypes];
        public UIElement[] TargetOverrides { get { return targetOverrides; } }


        bool isLooped;
        public bool IsLooped { get { return isLooped; } set { isLooped = value; } }

        float totalTime;

        int[] currentKeysIndices = new int[NumKeyTypes];

        bool firstKeyIsCurrentValue;
        public bool FirstKeyIsCurrentValue { get { return firstKeyIsCurrentValue; } set { firstKeyIsCurrentValue = value; } }

        /// <summary>
        /// Time, totalTime and the key indices all start at zero.
        /// </summary>
        public UIAnimation()
        {
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = new List<UIKey>();
            }
        }

        /// <summary>
        /// Registers the animation in a named set so PlayAnimationSet can start it along with the
        /// others.
        /// </summary>
        public UIAnimation(UIComponent uiComponent, string animationSetName, UIElement target)
            :this()
        {
            uiComponent.AddAnimationToSet(this, animationSetName);
            this.target = target;
        }

        public void SetInterpolationType(InterpolationType interpolationType)
        {
            for (int i = 0; i < interpolationTypes.Length; i++)
                interpolationTypes[i] = interpolationType;
        }
        public void SetInterpolationType(InterpolationType interpolationType, UIKey.KeyType keyType)
        {
            interpolationTypes[(int)keyType] = interpolationType;
        }

        /// <summary>
        /// Insertion sort by time; a key with the same time as existing ones goes after them. The
        /// length of the animation is the latest key time on any channel.
        /// </summary>
        public void AddKey(UIKey key)
        {
            List<UIKey> list = keys[(int)key.type];

            // Go through the list until we found an index where the new key should be inserted (should be in order)
            int index = 0;
            for (; index < list.Count; index++)
            {
                if (key.time < list[index].time)
                    break;
            }

            list.Insert(index, key);

            totalTime = MathHelper.Max(totalTime, key.time);
        }

        /// <summary>
        /// With looping on, one wrap subtracts the length once. Example: length 2, time 2.5 gives
        /// 0.5 and the key indices go back to the first key.
        /// </summary>
        public void Update(TimeSpan timeSpan)
        {
            time += timeSpan.TotalSecondsF();

            if (time > totalTime && isLooped)
            {
                time -= totalTime;

                for (int k = 0; k < currentKeysIndices.Length; k++)
                    currentKeysIndices[k] = 0;
            }

            // Don't go beyond the last key
            time = MathHelper.Min(time, totalTime);

            // With no keys totalTime is 0, so a non-looped animation finishes on its first update.
            isFinished = time == totalTime && !isLooped; // Is it done? (will reset to not done if isLooped is true)

            Apply();
        }

        /// <summary>
        /// Replaces each channel's first key with the current modifier of the element the channel
        /// drives, so the animation starts from where the element is now. Alpha uses 0 to 1, color
        /// byte values 0 to 255.
        /// </summary>
        private void CopyFirstKeyFromCurrentValue()
        {
            System.Diagnostics.Trace.Assert(Target != null);

            for (int k = 0; k < NumKeyTypes; k++)
            {
                if (keys[k].Count == 0)
                    continue;

                UIKey key = keys[k][0];
                UIElement element = targetOverrides[k] != null ? targetOverrides[k] : Target;

                if (k == (int)UIKey.KeyType.Alpha) // Alpha
                    key.data = new Vector3(element.ColorModifier.A / 255f, 0, 0);

                if (k == (int)UIKey.KeyType.Scale) // Scale
                    key.data = new Vector3(element.ScaleModifier, 0, 0);

                if (k == (int)UIKey.KeyType.Position) // Position
                    key.data = new Vector3(element.PositionModifier.X, element.PositionModifier.Y, 0);

                if (k == (int)UIKey.KeyType.Color) // Color
                    key.data = new Vector3(element.ColorModifier.R, element.ColorModifier.G, element.ColorModifier.B);

                keys[k][0] = key;
            }
        }

        /// <summary>
        /// Must run before Update again, since the key indices only move forward and time only
        /// rewinds here or on a loop.
        /// </summary>
        public void Restart()
        {
            time = 0;
            isFinished = false;
            forceFinished = false;

            for (int i = 0; i < currentKeysIndices.Length; i++)
                currentKeysIndices[i] = 0;

            if (FirstKeyIsCurrentValue)
                CopyFirstKeyFromCurrentValue();

            Apply();
        }

        private void Apply()
        {
            for (int keyType = 0; keyType < NumKeyTypes; keyType++)
            {
                List<UIKey> list = keys[keyType];

                if (list.Count == 0) // Nothing to do
                    continue;

                int currentKeyIndex = currentKeysIndices[keyType];

                // Go to the next key? (Will restart on next update if islooped is enabled)
                while (currentKeyIndex < list.Count - 1) // Don't go beyond the index of the last key
                {
                    // If we found a key that has a greater key time than this current time then that's the
                    // second key we're looking for
                    if (time >= list[currentKeyIndex + 1].time)
                    {
                        currentKeyIndex++; // Go to next key
                    }
                    else // This is the two keys we want (the key pair where first.time <= time && second.time > time)
                        break;
                }
                currentKeysIndices[keyType] = currentKeyIndex;

                // Is this the last key to check?
                if (currentKeyIndex == list.Count - 1)
                    ApplyKeys(list, currentKeyIndex, currentKeyIndex, 0);
                else
                {
                    // Which of the keys did we get so that we can interpolate with it
                    float interpolationValue = (time - list[currentKeyIndex].time) / (list[currentKeyIndex + 1].time - list[currentKeyIndex].time);

                    float interpolated = 0;

                    if (interpolationTypes[keyType] == InterpolationType.Linear)
                        interpolated = interpolationValue;

                    // Eases out: fast at the start, slowing to the end.
                    if (interpolationTypes[keyType] == InterpolationType.SinusoidHalfPI)
                        interpolated = (float)Math.Sin(interpolationValue * MathHelper.PiOver2);

                    // Eases both ways: (sin((t-0.5)·π)+1)/2 goes from 0 to 1 with a flat start and
                    // end, and gives 0.5 at t = 0.5.
                    if (interpolationTypes[keyType] == InterpolationType.SinusoidPI)
                        interpolated = ((float)Math.Sin((interpolationValue - 0.5f) * MathHelper.Pi) + 1) * 0.5f;

                    ApplyKeys(list, currentKeyIndex, currentKeyIndex + 1, interpolated);
                }
            }
        }

        private void ApplyKeys(List<UIKey> list, int firstKey, int secondKey, float interpolationValue)
        {
            UIElement applyTarget = target;

            UIElement alternative = TargetOverrides[(int)list[firstKey].type];
            if (alternative != null)
                applyTarget = alternative;

            switch (list[firstKey].type)
            {
                case UIKey.KeyType.Alpha: // Alpha
                    // Alpha keeps the current RGB; color keys keep the current alpha, so the two
                    // channels don't overwrite each other.
                    applyTarget.ColorModifier = new Color(applyTarget.ColorModifier, MathHelper.Lerp(list[firstKey].data.X, list[secondKey].data.X, interpolationValue));
                    break;
                case UIKey.KeyType.Scale: // Scale
                    applyTarget.ScaleModifier = MathHelper.Lerp(list[firstKey].data.X, list[secondKey].data.X, interpolationValue);
                    break;
                case UIKey.KeyType.Position: // Position
                    applyTarget.PositionModifier = new Vector2(MathHelper.Lerp(list[firstKey].data.X, list[secondKey].data.X, interpolationValue), MathHelper.Lerp(list[firstKey].data.Y, list[secondKey].data.Y, interpolationValue));
                    break;
                case UIKey.KeyType.Color: // Color
                    applyTarget.ColorModifier = new Color((byte)MathHelper.Lerp(list[firstKey].data.X, list[secondKey].data.X, interpolationValue),
                        (byte)MathHelper.Lerp(list[firstKey].data.Y, list[secondKey].data.Y, interpolationValue),
                        (byte)MathHelper.Lerp(list[firstKey].data.Z, list[secondKey].data.Z, interpolationValue),
                        applyTarget.ColorModifier.A);
                    break;
            }
        }

        /// <summary>
        /// Counts as finished without moving the animation to its end values.
        /// </summary>
        public void FinishNow()
        {
            forceFinished = true;
        }
	}
}
