/*
 * Defines a rocket launcher and its rocket bullet on top of ShootingWeapon. The static loadContent
 * must run first, because the constructors read the loaded models and create a sound instance from
 * the shoot sound. shoot calls the base firing logic and then sets each bullet's explosion range
 * from powerLevel. A rocket accelerates along its heading and keeps its flight sound playing until
 * it hits level geometry or an enemy. It then plays the explosion sound and explodes with its
 * range.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Effects;
using SynapseGaming.LightingSystem.Lights.Pointlights;
using SynapseGaming.LightingSystem.Materials;
using SynapseGaming.LightingSystem.Primitives;
using IndieEngine.SceneEditor;
using IndieEngine.Components;
using SgMotion;
using JigLibX.Physics;
using JigLibX.Geometry;

namespace GameSample.Zombies
{
    public class RocketLauncher : ShootingWeapon
    {
        static SoundEffect explosionSound;
        static SoundEffect thisShootSound;

        public static Model weaponModel;
        static Model bulletModel;

        public RocketLauncher()
        {
            // Launcher stats kept in ShootingWeapon fields: one ammo per shot, cooldown 0.2,
            // reload 5.7 and effective range 16.
            ammoPerShoot = 1;
            cooldownTime = 0.2f;
            setModel(weaponModel);
            effectiveRange = 16;
            reloadTime = 5.7f;
            createExpectedBullets(1);
        }

        public static void loadContent()
        {
            weaponModel = TheGame.Get.Content.Load<Model>("Items/Weapons/Rocket_Launcher");
            bulletModel = TheGame.Get.Content.Load<Model>("Items/Weapons/Rocket_Launcher_bullet");
            explosionSound = TheGame.Get.Content.Load<SoundEffect>("Items/Weapons/rocketlauncher_explosion");
            thisShootSound = TheGame.Get.Content.Load<SoundEffect>("Items/Weapons/rocketlauncher_shoot");
        }
        /// <summary>
        /// Factory used for this weapon's bullets, so each one is a RocketLauncherBullet with the
        /// rocket's settings.
        /// </summary>
        public override ShootingWeapon.Bullet createBullet()
        {
            return new RocketLauncherBullet();
        }
        public override void shoot()
        {
            base.shoot();
            // Updates every bullet in bulletsList; power levels other than 1 and 2 leave range as
            // it was, which is 2.7 for a new bullet.
            foreach (Bullet bullet in bulletsList)
            {
                RocketLauncherBullet b = (RocketLauncherBullet)bullet;
                if (powerLevel == 1)
                {
                    b.range = 4.2f;
                }
                if (powerLevel == 2)
                {
                    b.range = 6f;
                }
            }
        }

        public class RocketLauncherBullet : ShootingWeapon.Bullet
        {
            SoundEffectInstance shootSoundInstance;
            /// <summary>
            /// Radius passed to explode on impact; shoot raises it to 4.2 or 6 according to power
            /// level.
            /// </summary>
            public float range = 2.7f;

            public RocketLauncherBullet()
            {
                this.speed = 25; 
                strikeForce = 14;
                damage = 4.5f;
                RemoveOnHit= true;
                setModel(RocketLauncher.bulletModel);
                // Each rocket creates its own instance of the shoot sound, which Update keeps
                // playing while it flies.
                shootSoundInstance = RocketLauncher.thisShootSound.CreateInstance();
                useBigCollision = true;
            }
            public override void Update(GameTime gameTime)
            {

                base.Update(gameTime);
                float time = gameTime.ElapsedSeconds();
                // Once targetHit is set, acceleration and the flight sound both stop.
                if (!targetHit)
                {

                    // Accelerates by 20 units per second squared along the current heading: a
                    // 0.016 s step adds 0.32 to the speed without changing the direction.
                    Vector2 oldMovementVector = MovementVector;
                    oldMovementVector.Normalize();
                    MovementVector += 20f * time * oldMovementVector;

                    SoundModule.Get.playContinuousSound(shootSoundInstance, 1);
                }
            }

            public override void onLevelCollision(List<Vector2> collisionResults)
            {
                // Marks the rocket for removal next frame and sets targetHit so Update stops
                // accelerating it.
                removeInNextFrame = true;
                targetHit = true;
                SoundModule.Get.playSingleSound(explosionSound, 1);
                explode(range);
            }
            public override void onGameObjectCollision(PhysicalObject gameObject, List<Vector2> collisionResults)
            {
                        // Hits on the owner and on anything that is not an Enemy are ignored, and
                        // the rocket keeps flying.
                        if (gameObject != this.Owner && gameObject is Enemy)
                        {
                            // Stops the rocket against the big character colliders before it is
                            // flagged and explodes.
                            stopOnCollision(PhysicalObject.bigCharacterColliders, collisionResults);
                            removeInNextFrame = true;
                            targetHit = true;
                            explode(range);
                            SoundModule.Get.playSingleSound(explosionSound, 1);
                        }
            }
        }
    }
}
