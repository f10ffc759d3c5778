/*
 * Plays one-shot sound effects and keeps continuous SoundEffectInstances playing only while
 * callers keep requesting them, scaling every volume by the user volume times the game volume.
 * playContinuousSound must be called every frame a sound should continue: it starts unknown
 * instances and records the loudest volume requested since the last update. update then stops and
 * forgets each instance whose recorded volume is still 0 and resets the rest to 0, so a sound
 * survives an update only if it was requested after the previous one. The latest constructed
 * instance is reachable through the static Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;


namespace IndieEngine
{
    public class SoundModule
    {
        private static SoundModule instance;
        /// <summary>
        /// Maps each continuous instance to the highest volume requested since the last update; 0
        /// means not requested.
        /// </summary>
        private Dictionary<SoundEffectInstance, float> playedInstances =
            new Dictionary<SoundEffectInstance, float>();
        /// <summary>
        /// Reused key buffer that lets update remove entries while walking a snapshot of the keys;
        /// it only grows.
        /// </summary>
        private SoundEffectInstance[] playedInstancesKeys = new SoundEffectInstance[1];

        private float userSoundVolume = 0.6f;
        private float gameSoundVolume = 1.0f;
        
        public static SoundModule Get
        {
            get
            {
                return instance;
            }
        }

        public float UserSoundVolume
        {
            get
            {
                return userSoundVolume;
            }
            set
            {
                // Clamped to 0..1, unlike GameVolume, which is stored as given.
                userSoundVolume = MathHelper.Clamp(value, 0, 1);
            }
        }
        public float GameVolume
        {
            get
            {
                return gameSoundVolume;
            }
            set
            {
                gameSoundVolume = value;
            }
        }

        public SoundModule()
        {
            instance = this;
        }

        public void update(TimeSpan timeSpan)
        {
            if (playedInstances.Keys.Count > playedInstancesKeys.Length)
                playedInstancesKeys = new SoundEffectInstance[playedInstances.Keys.Count];

            // Clearing first makes slots beyond the current key count null, so entries left from
            // an earlier, larger set are skipped.
            for (int i = 0; i < playedInstancesKeys.Length; i++)
                playedInstancesKeys[i] = null;
            playedInstances.Keys.CopyTo(playedInstancesKeys, 0);

            //removing continuous sounds if not played anymore
            foreach (SoundEffectInstance soundEffectInstance in playedInstancesKeys)
            {
                if (soundEffectInstance == null)
                    continue;
                if (playedInstances[soundEffectInstance] == 0)
                {
                    soundEffectInstance.Stop(true);
                    playedInstances.Remove(soundEffectInstance);
                }
            }

            //resetting played instances for next frame

            for (int i = 0; i < playedInstancesKeys.Length; i++)
                playedInstancesKeys[i] = null;
            // Re-snapshotted because the removal loop above has changed the key set.
            playedInstances.Keys.CopyTo(playedInstancesKeys, 0);

            foreach (SoundEffectInstance soundEffectInstance in playedInstancesKeys)
            {
                if (soundEffectInstance == null)
                    continue;
                playedInstances[soundEffectInstance] = 0;
            }
        }

        private float getGlobalVolume()
        {
            return (userSoundVolume * gameSoundVolume);
        }

        public void playSingleSound(SoundEffect soundEffect, float volume)
        {
            // Fire-and-forget playback at the scaled volume with no pitch shift and centered pan;
            // nothing is tracked.
            soundEffect.Play(getGlobalVolume() * volume, 0, 0);
        }

        public void playContinuousSound(SoundEffectInstance soundEffectInstance, float volume)
        {
            // A zero request returns early, so it neither starts nor keeps alive a sound, and
            // update will stop it.
            if (volume == 0)
                return;
            if (!playedInstances.ContainsKey(soundEffectInstance))
            {
                playedInstances.Add(soundEffectInstance, volume);
                soundEffectInstance.Play();
                soundEffectInstance.Volume = getGlobalVolume() * volume;
            }
            else
            {
                // Several requests in one frame keep the loudest; 0.3 then 0.8 gives 0.8, which at
                // default volumes (0.6 × 1.0) plays at 0.48.
                playedInstances[soundEffectInstance] = Math.Max(
                    playedInstances[soundEffectInstance], volume);
                soundEffectInstance.Volume = getGlobalVolume() * playedInstances[soundEffectInstance];
            }
        }
    }
}
