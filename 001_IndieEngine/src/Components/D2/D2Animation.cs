/*
 * Plays keyframe animations on 2D elements. Keys are added per channel and kept sorted by time,
 * and each Update advances one shared clock, then wraps or clamps it against the latest key time
 * of any channel. Apply then finds each channel's current key pair, eases between the two keys and
 * writes the result into the target's modifiers, or into that channel's override element. Restart
 * resets the clock and cursors; when FirstKeyIsCurrentValue is set it also copies the elements'
 * current modifiers into each first key, so it must run before the updates for that to take
 * effect. SaveToXMLElement and LoadFromXMLElement round-trip keys, interpolation, looping and
 * targets by element name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

using Microsoft.Xna.Framework;

namespace IndieEngine.Components.D2
{
    /// <summary>
    /// Keyframe animation over up to five channels (position, color, scale, alpha, rotation), each
    /// with its own sorted key list and interpolation type, that writes into the target's modifier
    /// values.
    /// </summary>
    public class D2Animation
    {
        /// <summary>
        /// Chooses how the 0..1 progress between two keys is reshaped before the two keys are
        /// blended; Apply holds the formulas.
        /// </summary>
        public enum InterpolationType
        {
            Linear,
            SinusoidHalfPI,
            SinusoidPI,
        }

        /// <summary>
        /// Channel count; every per-channel array below has this length and is indexed by a
        /// D2Key.KeyType cast to int.
        /// </summary>
        const int NumKeyTypes = (int)D2Key.KeyType.NumKeyTypes;

        /// <summary>
        /// Indexed by (int)D2Key.KeyType.
        /// </summary>
        List<D2Key>[] keys = new List<D2Key>[NumKeyTypes];
        /// <summary>
        /// Per-channel easing, which stays Linear (the enum's zero value) until
        /// SetInterpolationType is called.
        /// </summary>
        InterpolationType[] interpolationTypes = new InterpolationType[NumKeyTypes];

        /// <summary>
        /// Seconds since Restart or the last wrap, held within 0..totalTime by Update.
        /// </summary>
        float time;
        bool isFinished;
        /// <summary>
        /// True once a non-looped animation reaches its end in Update, or after FinishNow; only
        /// Restart clears the forced flag.
        /// </summary>
        public bool IsFinished { get { return isFinished || forceFinished; } }
        bool forceFinished;

        public string Name { get; set; }

        D2Element target;
        public D2Element Target { get { return target; } set { target = value; } }

        /// <summary>
        /// When an entry is not null, that channel's values go to it instead of Target; the array
        /// is exposed so callers fill it in place.
        /// </summary>
        D2Element[] targetOverrides = new D2Element[NumKeyTypes];
        public D2Element[] TargetOverrides { get { return targetOverrides; } }

        bool isLooped;
        public bool IsLooped { get { return isLooped; } set { isLooped = value; } }

        /// <summary>
        /// Latest key time over all channels. It only grows as keys are added, so a channel whose
        /// last key comes earlier holds that key's value until the end.
        /// </summary>
        float totalTime;

        /// <summary>
        /// Per-channel cursor to the key at or before time. Apply only moves it forward, so
        /// anything that moves time back must reset it to 0.
        /// </summary>
        int[] currentKeysIndices = new int[NumKeyTypes];

        bool firstKeyIsCurrentValue;
        public bool FirstKeyIsCurrentValue { get { return firstKeyIsCurrentValue; } set { firstKeyIsCurrentValue = value; } }

        public D2Animation()
        {
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i] = new List<D2Key>();
            }
        }

        /// <summary>
        /// Registers the new animation in the component's named set, then sets the default target
        /// for all channels.
        /// </summary>
        public D2Animation(D2Component component, string animationSetName, D2Element target)
            : this()
        {
            component.AddAnimationToSet(this, animationSetName);
            this.target = target;
        }

        public void SetInterpolationType(InterpolationType interpolationType)
        {
            for (int i = 0; i < interpolationTypes.Length; i++)
                interpolationTypes[i] = interpolationType;
        }
        /// <summary>
        /// Sets easing for one channel only and leaves the others unchanged.
        /// </summary>
        public void SetInterpolationType(InterpolationType interpolationType, D2Key.KeyType keyType)
        {
            interpolationTypes[(int)keyType] = interpolationType;
        }

        public void AddKey(D2Key key)
        {
            List<D2Key> list = keys[(int)key.type];

            int index = 0;
            // Scans for the first key that is strictly later, so a key with an existing time goes
            // after the keys that share it; for example, times [0, 0.5, 2] and a new key at 0.5
            // insert at index 2.
            for (; index < list.Count; index++)
            {
                if (key.time < list[index].time)
                    break;
            }

            list.Insert(index, key);

            // Adding keys never shortens the animation.
            totalTime = MathHelper.Max(totalTime, key.time);
        }

        /// <summary>
        /// With looping on, one wrap subtracts the length once and the key indices go back to the
        /// first key.
        /// </summary>
        public void Update(TimeSpan timeSpan)
        {
            time += timeSpan.TotalSecondsF();

            // Only a strict overshoot wraps, so landing exactly on totalTime shows the final keys
            // for one frame. Example: totalTime 0.5 and time 0.45 plus 0.1 gives 0.55, which wraps
            // to 0.05.
            if (time > totalTime && isLooped)
            {
                time -= totalTime;

                for (int k = 0; k < currentKeysIndices.Length; k++)
                    currentKeysIndices[k] = 0;
            }

            // Clamps a non-looped overshoot, and also a step so long that subtracting totalTime
            // once was not enough.
            time = MathHelper.Min(time, totalTime);

            // Recomputed on every update, so setting IsLooped on a finished animation clears the
            // flag on the next Update.
            isFinished = time == totalTime && !isLooped;

            Apply();
        }

        /// <summary>
        /// Replaces each channel's first key with the target's current modifier, so the animation
        /// starts from where the element is now. Alpha keys go from 0 to 1, color keys from 0 to 255.
        /// </summary>
        private void CopyFirstKeyFromCurrentValue()
        {
            // Checks Target even when every channel that has keys uses its own override.
            System.Diagnostics.Trace.Assert(Target != null);

            for (int k = 0; k < NumKeyTypes; k++)
            {
                if (keys[k].Count == 0)
                    continue;

                D2Key key = keys[k][0];
                D2Element element = GetTarget(k);

                switch ((D2Key.KeyType)k)
                {
                    case D2Key.KeyType.Alpha:
                        // Stored as 0..1 to match the alpha that ApplyKeys passes to Color; for
                        // example, an A of 128 becomes about 0.502.
                        key.data = new Vector3(element.ColorModifier.A / 255f, 0, 0);
                        break;
                    case D2Key.KeyType.Scale:
                        key.data = new Vector3(element.ScaleModifier, 0, 0);
                        break;
                    case D2Key.KeyType.Position:
                        key.data = new Vector3(element.PositionModifier.X, element.PositionModifier.Y, 0);
                        break;
                    case D2Key.KeyType.Color:
                        // Color keys use 0..255 per component, the units that ApplyKeys casts back
                        // to byte.
                        key.data = new Vector3(element.ColorModifier.R, element.ColorModifier.G, element.ColorModifier.B);
                        break;
                    case D2Key.KeyType.Rotation:
                        key.data = new Vector3(element.RotationModifier, 0, 0);
                        break;
                }

                // Writes the changed key back into the list, which keeps the new data whether
                // D2Key is held by value or by reference.
                keys[k][0] = key;
            }
        }

        public void Restart()
        {
            time = 0;
            isFinished = false;
            forceFinished = false;

            for (int i = 0; i < currentKeysIndices.Length; i++)
                currentKeysIndices[i] = 0;

            // Runs after the cursor reset and before Apply, so the first frame blends from the
            // element's present state.
            if (FirstKeyIsCurrentValue)
                CopyFirstKeyFromCurrentValue();

            // Applied at once so the targets show the time-0 values before the next Update.
            Apply();
        }

        private D2Element GetTarget(int keyType)
        {
            return targetOverrides[keyType] != null ? targetOverrides[keyType] : target;
        }

        private void Apply()
        {
            for (int keyType = 0; keyType < NumKeyTypes; keyType++)
            {
                List<D2Key> list = keys[keyType];

                if (list.Count == 0)
                    continue;

                int currentKeyIndex = currentKeysIndices[keyType];

                // Moves on to the key pair where first.time <= time < second.time.
                while (currentKeyIndex < list.Count - 1)
                {
                    if (time >= list[currentKeyIndex + 1].time)
                        currentKeyIndex++;
                    else
                        break;
                }
                // Saving the cursor lets the next frame resume the search here instead of starting
                // from the first key.
                currentKeysIndices[keyType] = currentKeyIndex;

                // Once time is past this channel's last key, that key's data is written unchanged.
                if (currentKeyIndex == list.Count - 1)
                    ApplyKeys(list, currentKeyIndex, currentKeyIndex, 0);
                else
                {
                    // Progress within the pair, from 0 at the first key towards 1 at the second.
                    // Example: keys at 0.1 and 0.2 with time 0.15 give 0.5.
                    float interpolationValue = (time - list[currentKeyIndex].time) / (list[currentKeyIndex + 1].time - list[currentKeyIndex].time);

                    float interpolated = 0;

                    if (interpolationTypes[keyType] == InterpolationType.Linear)
                        interpolated = interpolationValue;

                    // Eases out, fast at first and slowing into the second key; an input of 0.5
                    // gives about 0.707.
                    if (interpolationTypes[keyType] == InterpolationType.SinusoidHalfPI)
                        interpolated = (float)Math.Sin(interpolationValue * MathHelper.PiOver2);

                    // Eases both ways, with a flat start and end.
                    if (interpolationTypes[keyType] == InterpolationType.SinusoidPI)
                        interpolated = ((float)Math.Sin((interpolationValue - 0.5f) * MathHelper.Pi) + 1) * 0.5f;

                    // For SinusoidPI an input of 0.25 gives about 0.146 and 0.5 gives 0.5.
                    ApplyKeys(list, currentKeyIndex, currentKeyIndex + 1, interpolated);
                }
            }
        }

        private void ApplyKeys(List<D2Key> list, int firstKey, int secondKey, float interpolationValue)
        {
            D2Element applyTarget = GetTarget((int)list[firstKey].type);
            // Channels that use fewer components ignore the rest of the blend, so Y and Z only
            // matter for Position and Color.
            Vector3 value = Vector3.Lerp(list[firstKey].data, list[secondKey].data, interpolationValue);

            switch (list[firstKey].type)
            {
                case D2Key.KeyType.Alpha:
                    // Alpha keeps the current RGB; color keys keep the current alpha.
                    applyTarget.ColorModifier = new Color(applyTarget.ColorModifier, value.X);
                    break;
                case D2Key.KeyType.Scale:
                    applyTarget.ScaleModifier = value.X;
                    break;
                case D2Key.KeyType.Position:
                    applyTarget.PositionModifier = new Vector2(value.X, value.Y);
                    break;
                case D2Key.KeyType.Color:
                    // The byte casts drop the fraction, so 127.9 becomes 127.
                    applyTarget.ColorModifier = new Color((byte)value.X, (byte)value.Y, (byte)value.Z, applyTarget.ColorModifier.A);
                    break;
                case D2Key.KeyType.Rotation:
                    applyTarget.RotationModifier = value.X;
                    break;
            }
        }

        public void FinishNow()
        {
            // Only marks the animation finished; time, cursors and the target's modifiers stay as
            // they are, and a later Update still applies keys.
            forceFinished = true;
        }

        /// <summary>
        /// Writes the animation as a D2Animation element under the given parent. Targets are
        /// stored by element name.
        /// </summary>
        public void SaveToXMLElement(XElement parent)
        {
            XElement element = new XElement("D2Animation");
            parent.Add(element);
            element.SetAttributeValue("name", Name);
            // Without a target no attribute is written, and loading then leaves Target null.
            if (target != null)
                element.SetAttributeValue("target", target.Name);
            element.SetAttributeValue("isLooped", isLooped);
            element.SetAttributeValue("firstKeyIsCurrentValue", firstKeyIsCurrentValue);

            // Every channel is written, even one with no keys, so its interpolation and override
            // survive a reload.
            for (int k = 0; k < NumKeyTypes; k++)
            {
                XElement channel = new XElement("Channel");
                element.Add(channel);
                channel.SetAttributeValue("type", ((D2Key.KeyType)k).ToString());
                channel.SetAttributeValue("interpolation", interpolationTypes[k].ToString());
                if (targetOverrides[k] != null)
                    channel.SetAttributeValue("target", targetOverrides[k].Name);

                foreach (D2Key key in keys[k])
                {
                    XElement keyElement = new XElement("Key");
                    channel.Add(keyElement);
                    // Invariant culture keeps '.' as the decimal mark, so the file parses the same
                    // under any locale.
                    keyElement.SetAttributeValue("time", key.time.ToString(CultureInfo.InvariantCulture.NumberFormat));
                    keyElement.SetAttributeValue("x", key.data.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
                    keyElement.SetAttributeValue("y", key.data.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
                    keyElement.SetAttributeValue("z", key.data.Z.ToString(CultureInfo.InvariantCulture.NumberFormat));
                }
            }
        }

        /// <summary>
        /// Reads an animation written by SaveToXMLElement, finding its targets by name in the
        /// component's elements.
        /// </summary>
        public static D2Animation LoadFromXMLElement(XElement element, D2Component component)
        {
            D2Animation animation = new D2Animation();
            animation.Name = (string)element.Attribute("name");
            string targetName = (string)element.Attribute("target");
            if (targetName != null)
                animation.target = component.Root.FindElement(targetName);
            // The explicit bool conversion throws when the attribute is missing, so both flags
            // must be present.
            animation.isLooped = (bool)element.Attribute("isLooped");
            animation.firstKeyIsCurrentValue = (bool)element.Attribute("firstKeyIsCurrentValue");

            foreach (XElement channel in element.Elements("Channel"))
            {
                // Enum.Parse throws on a channel type or interpolation name it does not know.
                D2Key.KeyType type = (D2Key.KeyType)Enum.Parse(typeof(D2Key.KeyType), (string)channel.Attribute("type"));
                animation.interpolationTypes[(int)type] = (InterpolationType)Enum.Parse(typeof(InterpolationType), (string)channel.Attribute("interpolation"));
                string overrideName = (string)channel.Attribute("target");
                if (overrideName != null)
                    animation.targetOverrides[(int)type] = component.Root.FindElement(overrideName);

                foreach (XElement keyElement in channel.Elements("Key"))
                {
                    D2Key key = new D2Key();
                    key.type = type;
                    key.time = float.Parse((string)keyElement.Attribute("time"), CultureInfo.InvariantCulture.NumberFormat);
                    key.data = new Vector3(float.Parse((string)keyElement.Attribute("x"), CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse((string)keyElement.Attribute("y"), CultureInfo.InvariantCulture.NumberFormat),
                        float.Parse((string)keyElement.Attribute("z"), CultureInfo.InvariantCulture.NumberFormat));
                    // Going through AddKey sorts the keys again and rebuilds totalTime, so key
                    // order in the file does not matter.
                    animation.AddKey(key);
                }
            }
            return animation;
        }
    }
}
