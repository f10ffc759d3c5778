/*
 * Base for weapons that fire pooled bullets, with fractional ammo, a per-shot cooldown and a timed
 * reload. shoot() spends ammo, reuses a free bullet from bulletsList or creates one, places it at
 * the muzzle and launches it. Update() counts the cooldown down and refills ammo after the reload
 * time. A bullet adds itself to the game when launched and marks itself removed once its swing
 * trail fades, which returns it to the pool. The static loadContent() must run before
 * useThrowingSound() copies throwSound.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine;
using Microsoft.Xna.Framework.Audio;
using System.Diagnostics;
using IndieEngine.Components;

namespace GameSample.Zombies
{
    public abstract class ShootingWeapon : Weapon
    {
        /// <summary>
        /// Muzzle offset taken from the model's "OUT" bone in setModel, in unrotated model space.
        /// </summary>
        protected Vector3 outPosition;
        protected float ammoPerShoot;
        /// <summary>
        /// Ammo is a fraction of one magazine, refilled to 1 on reload; with ammoPerShoot 0.1 a
        /// full magazine gives ten shots.
        /// </summary>
        protected float ammoLeft;
        protected float reloadTime;
        protected float reloadProgress;
        /// <summary>
        /// Seconds left before the next shot is allowed; reset to cooldownTime on each shot.
        /// </summary>
        protected float cooldown;
        protected float cooldownTime;
        private bool isShootSoundContinuous;
        protected SoundEffect shootSound;
        protected SoundEffectInstance shootSoundEffectInstance;

        public static SoundEffect throwSound;

        protected bool doCreateSmokeOnShoot;
        protected float smokeOnShootSize;
        /// <summary>
        /// True only between a successful shoot() and the next Update(), which clears it.
        /// </summary>
        protected bool didShoot;

        public abstract Bullet createBullet();

        /// <summary>
        /// Pool of bullets this weapon has created; a bullet with MarkedForRemove set is free for
        /// reuse.
        /// </summary>
        protected List<Bullet> bulletsList = new List<Bullet>();

        public ShootingWeapon()
        {
            ammoPerShoot = 1;
            ammoLeft = 1;
            reloadProgress = 0;
            reloadTime = 1;
            cooldown = 0;
            cooldownTime = 1;
            Accuracy = MathHelper.Pi / 100;
            shootFlashSize = 1;
            smokeOnShootSize = 1;
        }

        private Matrix[] bonesTransforms;

        public override void setModel(Model model)
        {
            base.setModel(model);
            bonesTransforms = new Matrix[model.Bones.Count];
            model.CopyBoneTransformsTo(bonesTransforms);

            outPosition = modelComponent.GetBonePosition("OUT");
        }

        protected bool IsShootSoundContinuous
        {
            get { return isShootSoundContinuous; }
            // Always creates a looped instance of the current shootSound, so shootSound must be
            // assigned before this setter is used.
            set { isShootSoundContinuous = value; 
                shootSoundEffectInstance = shootSound.CreateInstance();
                shootSoundEffectInstance.IsLooped = true;
            }
        }

        public override Vector3 getOutPosition()
        {
            // Rotates the muzzle offset about Z by the owner's facing, giving it relative to the
            // weapon's position.
            return Vector3.Transform(outPosition, Matrix.CreateRotationZ(Owner.Rotation));
        }

        public void useThrowingSound()
        {
            // Copies the reference, so it stays null if loadContent() has not run yet;
            // playShootSound() then plays nothing.
            shootSound = throwSound;
        }

        public void playShootSound()
        {
            if (shootSound == null) 
                return;

            // A one-shot sound plays per fired bullet; a continuous sound goes through the looped
            // instance.
            if (!isShootSoundContinuous)
                SoundModule.Get.playSingleSound(shootSound, 1f);
            else
                SoundModule.Get.playContinuousSound(shootSoundEffectInstance, 1f);
        }

        /// <summary>
        /// Pre-fills the pool so the first shots need no allocation: each bullet is marked free and
        /// taken out of the game until shoot() reuses it.
        /// </summary>
        public void createExpectedBullets(int numBullets)
        {
            for (int i = 0; i < numBullets; i++)
            {
                Bullet newBullet = createBullet();
                bulletsList.Add(newBullet);
                newBullet.MarkedForRemove = true;
                TheGame.Get.RemoveGameObject(newBullet);
            }
        }

        protected bool shootFlashEnabled;
        protected float shootFlashSize;

        private static Texture2D shootFlash;

        /// <summary>
        /// Fires one bullet when ammo remains and the cooldown has run out; calls made during the
        /// cooldown only keep a continuous sound going.
        /// </summary>
        public override void shoot()
        {
            // Runs on every call with ammo left, even inside the cooldown, so a looped sound does
            // not stop between shots.
            if (ammoLeft > 0 && isShootSoundContinuous)
                playShootSound();

            if (ammoLeft > 0 && cooldown <= 0)
            {
                ammoLeft -= ammoPerShoot;
                cooldown = cooldownTime;

                Bullet newBullet = null;
                // Takes the first free bullet; construct() resets the state left over from its
                // previous flight.
                foreach (Bullet b in bulletsList)
                    if (b.MarkedForRemove)
                    {
                        newBullet = b;
                        newBullet.MarkedForRemove = false;
                        newBullet.Owner = Owner;
                        newBullet.construct();
                        break;
                    }

                // No free bullet, so the pool grows by one.
                if (newBullet == null)
                {
                    newBullet = createBullet();
                    newBullet.construct();
                    newBullet.Owner = Owner;
                    bulletsList.Add(newBullet);
                }

                setPositionOnShoot(newBullet);
                newBullet.shoot(Owner);

                if (!isShootSoundContinuous)
                    playShootSound();
                didShoot = true;

                if (doCreateSmokeOnShoot)
                    createSmokeOnShoot();

                createShootFlash();
            }
        }

        protected void createShootFlash()
        {
	        if (shootFlashEnabled)
	        {
		        PointLight pointLight = default(PointLight);
                pointLight.position = getOutPosition() + Position.toVector3(ZPosition);
		        pointLight.color = new Vector3(1.0f, 1.0f, 1.0f);
		        pointLight.range = 2.0f * CommonTools.Random.randomFloat() + 2;
                pointLight.duration = 0.02f;
                pointLight.isOneFrame = true;
                pointLight.oneFrameValue = 0.15f;
	        }
        }

        protected void setPositionOnShoot(Bullet bullet)
        {
            Vector3 position = getOutPosition();
            // Muzzle offset in the XY plane plus the current weapon's position; the offset's Z
            // goes into ZPosition.
            bullet.Position = position.toVector2() + Owner.getCurrentWeapon().Position;
            bullet.ZPosition = position.Z + Owner.getCurrentWeapon().ZPosition;
        }

        public void createSmokeOnShoot()
        {
        }

        /// <summary>
        /// Handles cooldown and reload timing; ammo refills only after it has run out or after
        /// ammoCollected().
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            float elapsedSeconds = gameTime.ElapsedSeconds();

            // The cooldown may not be longer than the reload time.
            Trace.Assert(cooldownTime <= reloadTime);
            didShoot = false;
            if (cooldown > 0)
                cooldown -= elapsedSeconds;
            if (ammoLeft <= 0)
                reloadProgress += elapsedSeconds*Owner.ReloadingSpeed;
            // Checked apart from ammoLeft, so a reloadProgress set by ammoCollected() refills ammo
            // on the next update even with ammo left.
            if (reloadProgress >= reloadTime)
            {
                reloadProgress = 0;
                ammoLeft = 1;
            }
        }

        public static void loadContent()
        {
            shootFlash = TheGame.Get.Content.Load<Texture2D>("Models/shoot_flash");
            throwSound = TheGame.Get.Content.Load<SoundEffect>("Weapons/throw");
        }

        /// <summary>
        /// The bar shows remaining ammo while any is left, then reload progress: 0.3 s into a 1 s
        /// reload gives 0.3.
        /// </summary>
        public override float getAmmoBarValue()
        {
            if (ammoLeft > 0)
                return ammoLeft;
            else
                return reloadProgress / reloadTime;
        }

        public override void ammoCollected()
        {
            // Completes the reload at once; Update() refills ammo on its next run.
            reloadProgress = reloadTime;
        }

        /// <summary>
        /// Projectile fired by a ShootingWeapon that sweeps collision points through
        /// MotionSwingComponent and is reused from its weapon's pool.
        /// </summary>
        public abstract class Bullet : PhysicalObject
        {
             /// <summary>
             /// Defaults: affected by gravity, stops on level collision, removed on hit, one update
             /// step per frame, damage 0.1 and strike force 1.
             /// </summary>
             public Bullet()
	        {
                motionSwingComponent = new MotionSwingComponent(this);
                motionSwingComponent.IsOwnerDamaging = true;
                IsAffectedByGravity = true;
                actionOnLevelCollision = PhysicalObject.ActionOnLevelCollision.STOP;
                RemoveOnHit = true;
                UseMovingPointCollision = true;
                includePlayerMovement = false;
                hasOwnBulletTransform = false;
                strikeForce = 1.0f;
                damage = 0.1f;
                updateSteps = 1;
	        }

            /// <summary>
            /// Resets per-flight state so a pooled bullet behaves like a new one; called before
            /// each launch.
            /// </summary>
            public override void construct()
            {
 	            base.construct();
                removeInNextFrame = false;
                targetHit = false;
                motionSwingComponent.construct();
                motionSwingComponent.IsOwnerDamaging = true;
                LifeTime = 0.0f;
                targetHit = false;
                exploded = false;
                CollisionEnabled = true;
            }

            protected float speed;
            protected float strikeForce;
            protected float damage;
            protected bool hitOwner;
            protected bool targetHit;

            private MotionSwingComponent motionSwingComponent;

            public MotionSwingComponent MotionSwingComponent
            {
                get { return motionSwingComponent; }
                set { motionSwingComponent = value; }
            }

            /// <summary>
            /// Number of sub-steps each frame is split into in Update().
            /// </summary>
            private int updateSteps;

            public int UpdateSteps
            {
                get { return updateSteps; }
                set { updateSteps = value; }
            }

            public override void setModel(Model model)
            {
                base.setModel(model);
	            motionSwingComponent.readCollisionPoints(model);
            }

            private bool removeOnHit;

            public bool RemoveOnHit
            {
                get { return removeOnHit; }
                set { removeOnHit = value; }
            }

            private bool includePlayerMovement;

            public bool IncludePlayerMovement
            {
                get { return includePlayerMovement; }
                set { includePlayerMovement = value; }
            }

            protected bool hasOwnBulletTransform;
            protected bool removeInNextFrame;

            protected virtual void updateOwnTransform()
            {
            }

            public override void PreUpdate()
            {
                base.PreUpdate();
                motionSwingComponent.PreUpdate();
            }

            public override void PostUpdate()
            {
                base.PostUpdate();
                // Pooled bullets waiting for reuse stay hidden; active ones are drawn and cast
                // shadows.
                if (modelComponent != null)
                {
                    if (MarkedForRemove)
                        modelComponent.SceneObject.Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.None;
                    else
                        modelComponent.SceneObject.Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.RenderedAndCastShadows;
                }
            }

            public override void Update(GameTime gameTime)
            {
                float elapsedSeconds = gameTime.ElapsedSeconds();

                // Leaving the level by more than 10 units on any side starts removal.
                if (Position.X < -10 || Position.Y < -10 || Position.X > Level.Get.Size.X + 10 || Position.Y > Level.Get.Size.Y + 10)
                    removeInNextFrame = true;
                
                motionSwingComponent.ZPosition = ZPosition;
                // A zero first previous collision point marks a fresh bullet: it is turned to face
                // its flight and its collision points are set before it moves.
                if (motionSwingComponent.PreviousCollisionPointsPositions[0] == Vector2.Zero)
                {
                    if (MovementVector != Vector2.Zero)
                        posRotScaleComponent.Rotation = posRotScaleComponent.Rotation.SetY(CommonTools.angleFrom(MovementVector));
                    motionSwingComponent.updateCollisionPoints(elapsedSeconds);
                }

                // A finishing bullet no longer moves; its collision trail is updated until it
                // fades, then it is returned to the pool and taken out of the game.
                if (removeInNextFrame)
                {
                    motionSwingComponent.IsOwnerDamaging = false;
                    motionSwingComponent.updateCollisionPoints(elapsedSeconds);

                    if (motionSwingComponent.hasFadedAway())
                    {
                        MarkedForRemove = true;
                        IndieGame.Get.RemoveGameObject(this);
                    }
                }
                else
                {
                    // Splits the frame into sub-steps so fast bullets do not pass through enemies.
                    float timeStep = elapsedSeconds / updateSteps;

                    for (int i = 0; i < updateSteps; i++)
                    {
                        // The synthesized GameTime carries the sub-step only in its last argument;
                        // the others are zero.
                        base.Update(new GameTime(TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromTicks((long)(timeStep * TimeSpan.TicksPerSecond))));

                        // Faces the movement direction unless the bullet sets its own transform;
                        // when it is not moving, updateOwnTransform() runs instead.
                        if (MovementVector != Vector2.Zero && !hasOwnBulletTransform)
                            posRotScaleComponent.Rotation = posRotScaleComponent.Rotation.SetY(CommonTools.angleFrom(MovementVector));
                        else
                            updateOwnTransform();

                        if (!UseMovingPointCollision)
                            Trace.WriteLine("NOT IMPLEMENTED");
                        else
                            doCharactersCollision(timeStep);

                        motionSwingComponent.updateCollisionPoints(timeStep);
                    }
                }
            }

            private IWeaponHandler owner;

            public IWeaponHandler Owner
            {
                get { return owner; }
                set { owner = value; }
            }

            /// <summary>
            /// Sets the velocity from the shot direction, optionally adds the owner's movement, and
            /// enters the game.
            /// </summary>
            public virtual void shoot(IWeaponHandler player)
            {
                owner = player;
                MovementVector = player.getShootDirection() * speed + (IncludePlayerMovement ? player.MovementVector : Vector2.Zero);
                Vector2 movement = MovementVector;
                // Keeps at least half the speed: with speed 20 and a summed vector of length 5,
                // the vector is rescaled to length 10.
                if (movement.Length() < speed * 0.5f)
                    MovementVector *= speed * 0.5f / MovementVector.Length();
                exploded = false;
                TheGame.Get.AddGameObject(this);
            }

            /// <summary>
            /// Only enemies are hit; the bullet stops at the hit point and starts fading out.
            /// </summary>
            public override void onGameObjectCollision(PhysicalObject gameObject, System.Collections.Generic.List<Vector2> collisionResults)
            {
                if (gameObject is Enemy)
                {
                    Vector2 strikeMovement = MovementVector;
                    if (strikeMovement != Vector2.Zero)
                        strikeMovement.Normalize();
                    strikeMovement *= strikeForce;
                    CollisionEnabled = false;
                    // Moves the bullet back along its path from the previous position, to the
                    // distance of the enemy's centre less 0.15.
                    Position = PreviousPosition + (MovementVector).normalizedSafeCopy() * ((PreviousPosition - gameObject.Position).Length() - 0.15f);
                    MovementVector = new Vector2(0);
                    removeInNextFrame = true;

                    Vector2 strikePosition = Position;

                    // Credits the kill to player index 0 or 1, depending on whether the owner is
                    // the first player.
                    if (Owner is Player)
                    {
                        if (ZombiesGame.Get.Players[0] == Owner)
                            (gameObject as Enemy).killingPlayer = 0;
                        else
                            (gameObject as Enemy).killingPlayer = 1;
                    }

                    gameObject.getHit(damage, strikeMovement.toVector3(), strikePosition.toVector3(ZPosition));
                }
            }

            private bool exploded;

            /// <summary>
            /// Area damage that applies once per flight until construct() clears the exploded flag.
            /// </summary>
            public void explode(float range)
            {
                if (!exploded)
                {
                    foreach (Enemy enemy in Level.Get.Enemies)
                    {
                        Vector2 vector = enemy.Position - Position;
                        if (vector.Length() < range)
                        {
                            Vector2 strikeMovement = vector;
                            if (strikeMovement != Vector2.Zero)
                                strikeMovement.Normalize();
                            // Damage and force fall off linearly: with range 4, an enemy 1 unit
                            // away takes 0.75 of each.
                            float multiplier = 1.0f - vector.Length() / range;
                            enemy.getHit(damage * multiplier, (strikeMovement * multiplier * strikeForce).toVector3(10), enemy.Position.toVector3(ZPosition));
                        }
                    }
                    Vector3 strikePosition = Position.toVector3(ZPosition);
                    PointLight pointLight = new PointLight();
                    pointLight.position = strikePosition;
                    pointLight.color = new Vector3(1.0f, 0.36862746f, 0.0f);
                    pointLight.range = 15 * 1.0f;
                    pointLight.duration = 2f;
                    // The particle explosion uses half the damage range as its size.
                    ParticleAction.createExplosion(strikePosition, range / 2.0f);
                    exploded = true;
                }
            }
	    }
    }
}
