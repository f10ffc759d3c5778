/*
 * Moves one pooled projectile in a straight line from its launch point, emits trail particles and
 * a looping sound, damages whatever overlaps its collider, and draws a scaled light model. Launch
 * registers it with the level and arms it. Each Update then recomputes position from elapsed time
 * instead of integrating velocity, so a spawn time in the past places it further along its path.
 * After a hit on level geometry, leaving the visible window or having a future spawn time, it
 * stops damaging and lets its light shrink for lightFadeTime seconds. It then removes itself from
 * the level and returns to the disabled state the launcher reuses.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine;
using IndieEngine.Components;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Input;

namespace GameSample
{
    public class Fireball : AdvancedElement
    {
        /// <summary>
        /// Seconds over which the light grows after launch and shrinks after the fireball is
        /// flagged for destruction; Draw divides elapsed or remaining time by it.
        /// </summary>
        const float lightFadeTime = 0.36f;

        /// <summary>
        /// Holds a velocity, not a unit direction: Launch stores the launcher's direction already
        /// multiplied by its speed, and Update multiplies it by elapsed seconds.
        /// </summary>
        public Vector3 movementDirection = new Vector3(1, 0, 0);

        public float speed = 1f;

        public float waitTime = 1f;

        /// <summary>
        /// Collider moved to the fireball's position each frame and used both for damage and for
        /// hits on level geometry.
        /// </summary>
        Polygon isTouchingMePolygon;


        /// <summary>
        /// Level time the flight is measured from; it can lie before the launch moment when the
        /// launcher pre-seeds fireballs.
        /// </summary>
        public double timeSpawned;

        /// <summary>
        /// True while registered with the level; the launcher reuses the first pooled fireball that
        /// has this false.
        /// </summary>
        public bool enabled;

        /// <summary>
        /// Frames left until the next air particle; it starts at 0, so the first active frame emits
        /// one.
        /// </summary>
        private int airwaveCountdown;

        public Vector3 startPosition;

        AdvancedElement.ElementDirection direction;

        /// <summary>
        /// Marks the fade-out phase; timeToDestroy counts down only during that phase, and removal
        /// happens once it drops below zero.
        /// </summary>
        bool destroy;

        float timeToDestroy;

        public Fireball(Level.ElementType elementType)
            : base(elementType)
        {
            // Fireballs share the level-wide model and set doNotSave, so they never become part of
            // a saved level.
            modelComponent = Level.Get.fireballModelComponent;
            doNotSave = true;
            isAlwaysUpdated = true;
        }

        public override void Reset()
        {
            base.Reset();

            // Only an active fireball is registered with the level, so only an active one is
            // removed.
            if (enabled)
            {
                Level.Get.RemoveAdvancedElement(this);
            }
                        
            enabled = false;
            destroy = false;
            timeToDestroy = 1;
        }

        public override void Initialize()
        {
            base.Initialize();

            isTouchingMePolygon = Level.Get.CreateCollider(this, false);
        }

        public override void Update(double totalTime)
        {
            if (enabled)
            {
                base.Update(totalTime);

                // Position is computed in closed form: for example, velocity (3.5,0,0), spawn time
                // 8.0 and current time 10.0 give basePosition + (7,0,0).
                position = basePosition + (float)(totalTime - timeSpawned) * movementDirection;

                // At time zero the fireball is only positioned; no damage, bounds check, particles
                // or removal take place.
                if (totalTime != 0)
                {

                    if (!destroy)
                    {

                        isTouchingMePolygon.Position = position.toVector2();

                        Damage(isTouchingMePolygon);

                        // Destroy when the spawn time still lies ahead, when it touches level
                        // geometry after moving more than 1 unit from its start (squared length >
                        // 1), or when it leaves Y -1..8 or the X window from 5 behind to 15 ahead
                        // of currentDistance.
                        if (timeSpawned > totalTime || ((Level.Get.collideWithLevelBody(isTouchingMePolygon)) && (position - basePosition).LengthSquared() > 1) ||
                            (position.Y < -1 || 
                            position.Y > 8 || 
                            position.X < Level.Get.currentDistance - 5 ||
                            position.X > Level.Get.currentDistance + 15)
                            )
                        {
                            destroy = true;
                            // Restarting the countdown at lightFadeTime makes the shrink in Draw
                            // begin from full width.
                            timeToDestroy = lightFadeTime;
                        }

                        SoundModule.Get.playContinuousSound(Level.fireball, SoundVolume());

                        Vector3 spawnOffset = movementDirection * 0.0f;

                        // Five particles per frame are scattered around the centre at random
                        // offsets scaled by 0.1; the effect name gets a Left, Right or Down
                        // suffix, and any other direction uses plain Fireball.
                        string directionStr = (direction == AdvancedElement.ElementDirection.Left ? "Left" : direction == AdvancedElement.ElementDirection.Right ? "Right" : direction == AdvancedElement.ElementDirection.Down ? "Down" : "");
                        TheGame.Get.ParticleManager.TriggerParticle("Fireball" + directionStr, position + spawnOffset + RandomPointOnSphere() * 0.1f);
                        TheGame.Get.ParticleManager.TriggerParticle("Fireball" + directionStr, position + spawnOffset + RandomPointOnSphere() * 0.1f);
                        TheGame.Get.ParticleManager.TriggerParticle("Fireball" + directionStr, position + spawnOffset + RandomPointOnSphere() * 0.1f);
                        TheGame.Get.ParticleManager.TriggerParticle("Fireball" + directionStr, position + spawnOffset + RandomPointOnSphere() * 0.1f);
                        TheGame.Get.ParticleManager.TriggerParticle("Fireball" + directionStr, position + spawnOffset + RandomPointOnSphere() * 0.1f);

                        airwaveCountdown--;
                        // Emits one air particle 0.12 above the centre on every third active
                        // frame.
                        if (airwaveCountdown <= 0)
                        {
                            TheGame.Get.ParticleManager.TriggerParticle("FireballAir", position + new Vector3(-0.0f, 0.12f, -0.0f));
                            airwaveCountdown = 3;
                        }
                    }
                    else
                    {
                        // While destroying, no more damage, sound or particles occur; only the
                        // fade timer runs.
                        timeToDestroy -= Level.Get.deltaTime;
                    }

                    if (timeToDestroy < 0)
                    {
                        // Unregistering and disabling the fireball returns it to the launcher's
                        // pool.
                        Level.Get.RemoveAdvancedElement(this);
                        enabled = false;
                    }

                }
            }
        }

        /// <summary>
        /// Rotates the X axis by a random angle about Z, then by another about Y, and scales the
        /// result by a random factor, which gives a random offset direction and length.
        /// </summary>
        private static Vector3 RandomPointOnSphere()
        {
            float theta = Extensions.randomFloat(CommonTools.Random) * MathHelper.Pi * 2f;
            float phi = Extensions.randomFloat(CommonTools.Random) * MathHelper.Pi * 2f;

            Vector3 p = Vector3.Transform(new Vector3(1, 0, 0), Matrix.CreateRotationZ(theta));
            p = Vector3.Transform(p, Matrix.CreateRotationY(phi));

            return p * Extensions.randomFloat(CommonTools.Random);
        }

        public override void Draw(DrawParameters drawParameters)
        {
            if (enabled)
            {
                drawParameters.transparencyMode = DrawParameters.TransparencyMode.Alpha;

                Level.Get.fireballLightModelComponent.Transparency = 0.14f * 3;
                // The light sits behind the centre by 0.05 times the velocity.
                Level.Get.posRotScaleComponent.Position = position + movementDirection * -0.05f;

                // Light width ramps from 0 to 1 over lightFadeTime: 0.18 s after spawn gives 0.5,
                // so X and Y scale to 1.5. During destruction it follows the remaining time
                // instead, and Min caps the value at 1.
                float distToFade = (float)(Level.Get.totalTime - timeSpawned) / lightFadeTime;
                if (destroy)
                {
                    distToFade = timeToDestroy / lightFadeTime;
                }

                distToFade = Math.Min(distToFade, 1);

                Level.Get.posRotScaleComponent.Scale = new Vector3(3 * distToFade, 3 * distToFade, 3);
                Level.Get.fireballLightModelComponent.draw(drawParameters);
                // The position and scale component is level-wide and shared, so its scale is
                // restored for later draws.
                Level.Get.posRotScaleComponent.Scale = new Vector3(1, 1, 1);
            }
        }

        public void Launch(Vector3 position, Vector3 movementDirection, double timeSpawned, AdvancedElement.ElementDirection direction)
        {
            // Resets every per-flight field, so a pooled fireball carries nothing over from its
            // previous flight.
            Level.Get.AddAdvancedElement(this);
            this.basePosition = position;
            this.position = position;
            this.movementDirection = movementDirection;
            this.timeSpawned = timeSpawned;
            this.direction = direction;
            this.destroy = false;
            this.timeToDestroy = lightFadeTime;
            enabled = true;
        }

    }
}
