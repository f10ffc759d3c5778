/*
 * Each frame a checkpoint claims one of the level's point-light slots and emits torch particles at
 * its position. Light slots come from the level's shared freeLightIndex. A checkpoint that finds
 * the first four slots taken shows no light that frame. Update records the time of the first frame
 * after timeEnabled is -1, and the light's range grows from zero to full over a third of a second
 * from then, unless hardcore mode is on. Particle bursts are paced by a cooldown, with an air-wave
 * particle on every third burst. fireOffset is saved and loaded with the other attributes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using IndieEngine;
using IndieEngine.Graphics.Particles;
using System.Xml.Linq;
using System.Globalization;

namespace GameSample
{
    public class Checkpoint : AdvancedElement
    {
        Polygon isTouchingMePolygon;
        bool wasTouched;
        public float fireOffset = 5f;
        /// <summary>
        /// -1 means the next Update records its totalTime here.
        /// </summary>
        double timeEnabled = -1;
        /// <summary>
        /// Seconds left until the next particle burst. It is reduced by the level's deltaTime each
        /// frame.
        /// </summary>
        float particleCooldown;

        /// <summary>
        /// Counts torch bursts down to the next air-wave particle.
        /// </summary>
        int airwaveCountdown;

        public float FireOffset
        {
            get { return fireOffset; }
            set { this.fireOffset = value; }
        }

        public override void SaveAttributes(System.Xml.Linq.XElement xElement)
        {
            base.SaveAttributes(xElement);
            xElement.SetAttributeValue("fireOffset", fireOffset.ToString(CultureInfo.InvariantCulture));
        }

        public override void LoadAttributes(System.Xml.Linq.XElement xElement)
        {
            base.LoadAttributes(xElement);
            fireOffset = LoadFloatAttribute("fireOffset", xElement);
        }

        public Checkpoint(Level.ElementType elementType)
            : base(elementType)
        {
            modelComponent = Level.Get.checkpointModelComponent;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Reset()
        {
            base.Reset();
            wasTouched = false;
            // Update only records a new time when the value is -1. With -2 the elapsed time is
            // totalTime + 2, so after a reset the light ramp factor is already at 1.
            timeEnabled = -2;
        }

        public override void Draw(DrawParameters drawParameters)
        {
            base.Draw(drawParameters);
        }


        public override void Update(double totalTime)
        {
            base.Update(totalTime);

            particleCooldown -= Level.Get.deltaTime;
            if (timeEnabled == -1)
                timeEnabled = totalTime;

            int i = Level.Get.freeLightIndex;
            // The index is shared with other light users. It advances only when this checkpoint
            // takes a slot, and the check caps use at slots 0 to 3.
            if (i < 4)
            {
                // The fixed colour is scaled to 70% intensity.
                ModelComponent.PointLightsColors[i] = new Vector4(0.9607843f, 0.5137255f, 0.13333334f, 1f) * 0.7f;
                ModelComponent.PointLightsEnabled[i] = true;
                ModelComponent.PointLightsPositions[i] = (position + new Vector3(0f, 0.2f, 0f)).toVector4();
                // The base range 1.5 gets a flicker term. -totalTime % 0.3 lies in (-0.3, 0], and
                // times 0.3 it gives a dip of up to 0.09. The ramp factor is min(1, elapsed * 3):
                // 0.1 s after enabling gives 0.3. Hardcore mode uses 1 * 3, which clamps to full
                // range at once.
                ModelComponent.PointLightsRanges[i] = (1.5f + (float)(-totalTime % 0.3f * 0.3f)) * Math.Min(1f, ((TheGame.Get.IsHardcore ? 1f : ((float)(totalTime - timeEnabled))) * 3f));
                Level.Get.freeLightIndex++;
            }

            if (particleCooldown < 0)
            {
                // Sets a 0.03 s gap. Update runs once per frame, so there is at most one burst per
                // frame.
                particleCooldown = 0.03f;
                TheGame.Get.ParticleManager.TriggerParticle("CampFireTorch", position + new Vector3(-0f,
                    0.06f, -0.23f + CommonTools.Random.randomFloat() * -0.1f));

                // The counter starts at 0, so the first burst also emits an air wave. After that
                // it resets to 3, giving one air wave per three bursts.
                airwaveCountdown--;
                if (airwaveCountdown <= 0)
                {
                    TheGame.Get.ParticleManager.TriggerParticle("AirWaveTorch", position + new Vector3(-0f, 0.16f * CommonTools.Random.randomFloat() + 0.15f, -0.25f));
                    airwaveCountdown = 3;
                }           
            }
        }
    }
}
