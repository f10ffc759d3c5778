/*
 * Spawns an explosion as ten particles, eight of them explosion and two smoke, each placed at a
 * random offset around a point and sent outward. Two static lists act as pools. A particle with
 * MarkedForRemove set is reset with construct and handed to ParticleManager again instead of being
 * newly allocated. clear empties both pools.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using IndieEngine;

namespace GameSample.Zombies
{
    public class ParticleAction
    {
        /// <summary>
        /// Each list keeps every particle createExplosion has made, live or finished, so it grows
        /// to the largest number in use at once.
        /// </summary>
        static List<ExplosionParticle> explosionParticlesList = new List<ExplosionParticle>();
        static List<SmokeParticle> smokeParticlesList = new List<SmokeParticle>();
        public static void createExplosion(Vector3 position, float size)
        {
            for (int j = 0, x = 10; j < x; j++)
            {
                Particle particle = null;
                // x − x/5 = 10 − 2 = 8, so j from 0 to 7 makes explosion particles and j of 8 and
                // 9 makes smoke.
                if (j < x - x / 5)
                {
                    #region particles
                    // Takes the first finished particle; break stops after one, and construct
                    // clears its old state before reuse.
                    foreach (ExplosionParticle item in explosionParticlesList)
                        if (item.MarkedForRemove)
                        {
                            particle = item;
                            item.construct();
                            break;
                        }
                    if (particle == null)
                    {
                        particle = new ExplosionParticle();
                        explosionParticlesList.Add((ExplosionParticle)particle);
                    }
                    particle.BaseSize = size;
                    ParticleManager.Get.addParticleInstance("explosion", particle);
                    #endregion
                }

                else
                {
                    #region smokes
                    foreach (SmokeParticle item in smokeParticlesList)
                        if (item.MarkedForRemove)
                        {
                            particle = item;
                            item.construct();
                            break;
                        }
                    if (particle == null)
                    {
                        particle = new SmokeParticle();
                        smokeParticlesList.Add((SmokeParticle)particle);
                    }
                    // Overrides the size and fade times that construct or the SmokeParticle
                    // constructor set.
                    particle.BaseSize = 20f * size;
                    particle.BlendOneTime = 1f;
                    particle.BlendZeroTime = 3.5f;
                    ParticleManager.Get.addParticleInstance("rocket_smoke", particle);
                    #endregion

                }
                // Random jitter on the fade end keeps the particles of one burst from vanishing
                // together.
                particle.BlendZeroTime += 0.3f * CommonTools.Random.randomFloat();
                particle.Position = position + 0.25f * CommonTools.Random.randomHalfVector3();
                CommonTools.Random.NextDouble();
                // Velocity is a random multiple of five times the offset from the centre, so
                // particles fly straight out from position, and those offset farther move faster.
                Vector3 movementVector = CommonTools.Random.randomFloat() * 5f
                    * (particle.Position - position);
                particle.MovementVector = movementVector;
            }
        }

        public static void clear()
        {
            // Only drops the pool references; this method does not touch particles already given
            // to ParticleManager.
            explosionParticlesList.Clear();
            smokeParticlesList.Clear();
        }
    }

}
