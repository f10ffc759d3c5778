/*
 * Defines a short-range weapon whose shots are drifting flame clouds that slow down, grow and
 * fade. loadContent must run first: it sets the static model the constructor uses, registers the
 * "flame" and "black_smoke" particle types and creates one sound instance shared by every bullet.
 * createBullet supplies FlamethrowerBullet objects. Each bullet carries its own flame particle,
 * which construct re-adds to the particle manager and Update keeps on the bullet. A bullet damages
 * the first enemy it touches, then drifts on more slowly with collision turned off until it
 * expires after two seconds of lifetime.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using IndieEngine;

namespace GameSample.Zombies
{
    public class Flamethrower : ShootingWeapon
    {
        static SoundEffect thisShootSound;
        static SoundEffectInstance thisShootSoundInstance;
        public static Model weaponModel;

        /// <summary>
        /// A very low ammo cost per shot and a tiny cooldown give a near-continuous stream.
        /// reloadTime starts at 4, and Update lowers it at higher power levels.
        /// </summary>
        public Flamethrower()
            : base()
        {
            ammoPerShoot = 0.03f;
            cooldownTime = 0.001f;
            setModel(weaponModel);
            effectiveRange = 4f;
            reloadTime = 4f;
            Accuracy = 0.4f;
            createExpectedBullets(60);
        }

        public static void loadContent()
        {
            weaponModel = TheGame.Get.Content.Load<Model>("Items/Weapons/Flamethrower");

            ParticleType pType = new ParticleType();
            pType.blendMode = ParticleType.Mode.Additive;
            pType.name = "flame";
            pType.texture = TheGame.Get.Content.Load<Texture2D>("Items/Weapons/fire");
            pType.disableLightning = true;
            ParticleManager.Get.addParticleType(pType);

            ParticleType pType2 = new ParticleType();
            pType2.blendMode = ParticleType.Mode.Blend;
            pType2.name = "black_smoke";
            pType2.texture = TheGame.Get.Content.Load<Texture2D>("Items/Weapons/smoke");
            ParticleManager.Get.addParticleType(pType2);

            thisShootSound = TheGame.Get.Content.Load<SoundEffect>("Items/Weapons/flamethrower_shoot");
            // One static instance is shared by all bullets, so every flame in flight drives the
            // same continuous sound.
            thisShootSoundInstance = thisShootSound.CreateInstance();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            double seconds = gameTime.ElapsedSeconds();

            // Power level 1 cuts reload to 2.4 and level 2 to 0.01; the value is reassigned every
            // frame.
            if (powerLevel == 1)
            {
                reloadTime = 2.4f;
            }
            if (powerLevel == 2)
            {
                reloadTime = 0.01f;
            }
        }

        public override ShootingWeapon.Bullet createBullet()
        {
            return new FlamethrowerBullet(Owner);
        }

        public class FlamethrowerBullet : Bullet
        {
            private Enemy[] targetsHit = new Enemy[6];
            private const int numFlames = 1;
#pragma warning disable 414
            private Particle[] flames;
            private Vector2[] offsets;
            private float[] sizes;
#pragma warning restore 414
            /// <summary>
            /// Lifetime in seconds after which the bullet marks itself for removal.
            /// </summary>
            private const float removeAfter = 2f;

            public FlamethrowerBullet(IWeaponHandler owner)
                : base()
            {
                // The particle objects are created once here and reused; construct resets them and
                // re-registers them each time it runs.
                flames = new Particle[numFlames];
                offsets = new Vector2[numFlames];
                sizes = new float[numFlames];
                Owner = owner;
                speed = 3f;
                strikeForce = 0.03f;
                damage = 0.075f;
                RemoveOnHit = false;
                IsAffectedByGravity = false;
                useBigCollision = true;
                for (int i = 0; i < numFlames; i++)
                {
                    flames[i] = new Particle();
                }
            }

            public override void construct()
            {
                base.construct();
                CollisionEnabled = true;
                for (int i = 0; i < numFlames; i++)
                {
                    Particle particle = flames[i];
                    particle.construct();
                    ParticleManager.Get.addParticleInstance("flame", particle);
                    flames[i] = particle;
                    particle.MarkedForRemove = false;
                    particle.BlendOneTime = 0f;
                    // Each flame gets a random fade time, a size factor of 1.5 plus a random
                    // amount, and an offset along the shoot direction plus a small jitter scaled
                    // by 0.05, so flames from one burst spread out.
                    particle.BlendZeroTime = 0.5f + IndieEngine.Extensions.randomFloat(CommonTools.Random);

                    sizes[i] = IndieEngine.Extensions.randomFloat(CommonTools.Random) + 1.5f;

                    offsets[i] = Owner.getShootDirection() * (IndieEngine.Extensions.randomFloat(CommonTools.Random)) +
                        0.05f * (IndieEngine.Extensions.randomVector2(CommonTools.Random) - new Vector2(0.5f));
                }
            }

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);

                double seconds = gameTime.ElapsedSeconds();

                // Speed falls with the square of lifetime: the unit direction is scaled by
                // gasPower / (LifeTime + 0.5)^2. With gasPower 2.5 that is 10 at LifeTime 0, 2.5
                // at 0.5 and 0.625 at 1.5. After an enemy hit CollisionEnabled is false and
                // gasPower drops to 1, which is 40 percent of that speed. A zero vector is skipped
                // because normalizing it would give NaN.
                if (MovementVector != Vector2.Zero)
                {
                    Vector2 MovementNormalized = MovementVector;
                    MovementNormalized.Normalize();
                    float gasPower = 2.5f;
                    if (!CollisionEnabled)
                    {
                        gasPower = 1f;
                    }
                    MovementVector = MovementNormalized * gasPower / (float)Math.Pow(LifeTime + 0.5f, 2);
                }

                for (int i = 0; i < numFlames; i++)
                {
                    flames[i].Position = IndieEngine.Extensions.toVector3(Position + offsets[i], ZPosition);
                    // Flame size grows linearly with lifetime; with size factor 2 it is 0.6 at
                    // LifeTime 0 and 4.6 at LifeTime 1.
                    flames[i].Size = (LifeTime * 2f + 0.3f) * sizes[i];
                }
                if (LifeTime > removeAfter)
                {
                    MarkedForRemove = true;
                }

                // For the first second the shared sound is driven at volume 1 - LifeTime, so it
                // fades as the bullet ages.
                if (LifeTime < 1f)
                {
                    SoundModule.Get.playContinuousSound(thisShootSoundInstance, 1f - LifeTime);
                }
            }

            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                base.onLevelCollision(collisionResults);
            }

            public override void onGameObjectCollision(PhysicalObject gameObject, List<Vector2> collisionResults)
            {
                // Only enemies react. They take damage and a push along the current movement
                // scaled by strikeForce, applied at the bullet's position. Collision is then
                // disabled and is only enabled again in construct.
                if (!(gameObject is Enemy))
                {
                    return;
                }
                gameObject.getHit(damage, MovementVector * strikeForce, IndieEngine.Extensions.toVector3(Position, ZPosition));
                CollisionEnabled = false;
            }
        }
    }
}
