/*
 * Places a launcher that fires pooled Fireball objects at a fixed interval along its facing.
 * Initialize builds the pool and the launcher's collider. Update turns each wrap of the base
 * class's cycle timer into a launch, and on the first update after Reset it pre-seeds one or two
 * fireballs with back-dated spawn times, so the stream looks as if it is already running.
 * UpdateDirection keeps launchDirection matched to the Z rotation, and the five tuning values
 * round-trip through XML attributes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine;
using IndieEngine.Components;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Input;

namespace GameSample
{
    public class FireballLauncher : AdvancedElement
    {
        public Vector3 launchDirection = new Vector3(1, 0, 0);

        public float speed = 3.5f;

        public float waitTime = 1.5f;

        /// <summary>
        /// Upper bound on fireballs in flight at once; when every pooled fireball is enabled, a
        /// launch is skipped.
        /// </summary>
        public float numNeededFireballs = 5f;

        /// <summary>
        /// Only the thresholds 1 and 2 matter here: they pre-seed one or two fireballs on the first
        /// update after Reset.
        /// </summary>
        public float numInitFireballs = 1f;

        public override void SaveAttributes(XElement xElement)
        {
            base.SaveAttributes(xElement);
            
            launchDirection.ToXML(xElement, "launchDirection");
            // Invariant culture keeps a dot as the decimal separator whatever the machine locale
            // is.
            xElement.SetAttributeValue("speed", speed.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("waitTime", waitTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("numNeededFireballs", numNeededFireballs.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xElement.SetAttributeValue("numInitFireballs", numInitFireballs.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public override void LoadAttributes(XElement xElement)
        {
            base.LoadAttributes(xElement);
            launchDirection = launchDirection.FromXML(xElement, "launchDirection");
            speed = LoadFloatAttribute("speed", xElement);
            waitTime = LoadFloatAttribute("waitTime", xElement);
            numNeededFireballs = LoadFloatAttribute("numNeededFireballs", xElement);
            numInitFireballs = LoadFloatAttribute("numInitFireballs", xElement);

        }

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public float WaitTime
        {
            get { return waitTime; }
            set { waitTime = value; }
        }

        public float NumNeededFireballs
        {
            get { return numNeededFireballs; }
            set { numNeededFireballs = value; }
        }

        public float NumInitFireballs
        {
            get { return numInitFireballs; }
            set { numInitFireballs = value; }
        }

        /// <summary>
        /// Filled once in Initialize; fireballs are reused from here and never created during play.
        /// </summary>
        List<Fireball> fireballsPool = new List<Fireball>();

        /// <summary>
        /// Cleared by Reset, so the leading fireballs are seeded again after each reset.
        /// </summary>
        bool isLeadingFireballSpawned;

        public FireballLauncher(Level.ElementType elementType)
            : base(elementType)
        {
            modelComponent = Level.Get.fireballLauncherModelComponent;
            SetBaseDirection(AdvancedElement.ElementDirection.Right);
        }

        public override void Reset()
        {
            base.Reset();
            isLeadingFireballSpawned = false;
        }

        public override void Initialize()
        {
            base.Initialize();

            collider = Level.Get.CreateCollider(this, true);

            // The float limit is compared against an int counter, so a fractional value rounds up:
            // 2.5 builds fireballs 0, 1 and 2.
            for (int i = 0; i < numNeededFireballs; i++)
            {
                Fireball fireball = new Fireball(Level.ElementType.Fireball);
                fireball.Initialize();
                fireballsPool.Add(fireball);
            }
        }

        private float previousCycleTime = 0;

        public override void Update(double totalTime)
        {
            cycleLength = waitTime;

            base.Update(totalTime);
            

            // Back-dating spawn times places the leading fireballs mid-flight: with waitTime 1.5,
            // currentCycleTime 0.5 and totalTime 10, they get spawn times 9.5 and 8.0, which means
            // 0.5 and 2.0 seconds of travel already done.
            if (!isLeadingFireballSpawned)
            {
                isLeadingFireballSpawned = true;
                if (numInitFireballs >= 1)
                {
                    LaunchFireball(totalTime - currentCycleTime, position);
                }
                if (numInitFireballs >= 2)
                {
                    LaunchFireball(totalTime - currentCycleTime - cycleLength, position);
                }
            }
            else if (currentCycleTime < previousCycleTime)
            {
                // A drop in currentCycleTime means the cycle wrapped since the last frame, so one
                // new fireball starts now.
                LaunchFireball(totalTime, position);
            }

            previousCycleTime = (float)currentCycleTime;
        }

        public void LaunchFireball(double time, Vector3 position)
        {
            // Takes the first idle fireball in pool order; if every one is in flight, nothing is
            // launched.
            foreach (var fireball in fireballsPool)
            {
                if (!fireball.enabled)
                {
                    // Velocity is launchDirection scaled by speed, and the launcher's own facing
                    // picks the particle variant.
                    fireball.Launch(position, launchDirection * speed, time, direction);
                    break;
                }
            }
        }

        public override void UpdateDirection()
        {
            base.UpdateDirection();

            // The unit X axis is rotated by the Z rotation: 0 fires to the right, and π/2 fires up
            // along +Y.
            launchDirection = Vector3.Transform(new Vector3(1, 0, 0), Matrix.CreateRotationZ(rotation.Z));
        }
    }
}
