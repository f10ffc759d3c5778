/*
 * Drives one zombie each frame. It picks the nearer living player as its target and steers toward
 * it along a heading that turns gradually. When many zombies crowd around, that heading can swing
 * sideways to flank. At close range it runs a timed attack that deals damage once per swing. Speed
 * eases toward a base value plus occasional random bursts, and the current speed picks the run or
 * walk animation. After death the pose is blended onto a ragdoll, the ragdoll is released once the
 * torso settles or time runs out, and the corpse sinks until it is flagged as burrowed. Models,
 * scratch lists and hit-sound timing are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using SgMotion;
using IndieEngine;
using GameSample.Zombies.PhysicObjects;

namespace GameSample.Zombies
{
    
    public class Enemy : Character
    {
        public enum EnemyType
        {
            Default=0,
            Soldier,
            Exploding,
        }

        const int numTextures = 12;
        static Texture2D[] zombieTextures = new Texture2D[numTextures];

        /// <summary>
        /// Current smoothed speed: Update eases it toward BaseSpeed + extraSpeed, and
        /// chooseMovementDirection scales MovementVector by it.
        /// </summary>
        float speed = 1.0f;
        float baseSpeed;
        float extraSpeed;
        /// <summary>
        /// Seconds left in a speed burst; once it reaches zero or below, Update resets extraSpeed
        /// to 0.
        /// </summary>
        float extraSpeedTimeLeft;
        PhysicalObject target;
        /// <summary>
        /// Only read when there is no target: if it is non-zero, Update turns the enemy to face it.
        /// </summary>
        Vector2 flankingPosition;
        /// <summary>
        /// Random interval of 0–2 seconds between findTarget calls, so retargeting is spread across
        /// frames rather than done by every enemy at once.
        /// </summary>
        float timeLeftForTargetUpdate;
        /// <summary>
        /// Attack cycle: this is the cooldown of 1–2 seconds, attackTime counts seconds since the
        /// swing began, and wasDamageDealt makes each swing hit only once, 0.4 seconds in.
        /// </summary>
        float timeLeftForNextAttack;
        float attackTime;
        bool wasDamageDealt;
        bool diedThisFrame = false;

        /// <summary>
        /// 0 shows pure animation and 1 shows the pure ragdoll pose; it reaches 1 after 0.05
        /// seconds dead.
        /// </summary>
        float ragdollBlend = 0.0f;
        float deadTime;
        /// <summary>
        /// Seconds the torso limb has stayed below height 0.2; after one second the ragdoll is
        /// released.
        /// </summary>
        float isTorsoDownTime;

        /// <summary>
        /// Set once the sinking corpse passes below a ZPosition of -1.
        /// </summary>
        public bool burrowed;

        public bool FadeMeOut
        {
            get { return fadeMeOut; }
            set { fadeMeOut = value; }
        }

        Vector3 lastHitPosition;
        Vector3 lastHitStrikeForce;
        /// <summary>
        /// Seconds since the last hit. It starts at +infinity so a never-hit enemy is not treated
        /// as recently hit. Under 2 seconds, it feeds the neighbor repulsion pass, and under 0.5
        /// seconds it slows this enemy's own movement.
        /// </summary>
        float wasHitTime;

        float damage;

        public float BaseExtraSpeedChance
        {
            get { return baseExtraSpeedChance; }
            set { baseExtraSpeedChance = value; }
        }

        public float BaseSpeed
        {
            get { return baseSpeed; }
            set { baseSpeed = value; }
        }

        public float Damage
        {
            get { return damage; }
            set { damage = value; }
        }
        /// <summary>
        /// Probability, rolled on each retarget while a target exists, of starting a speed burst.
        /// </summary>
        float baseExtraSpeedChance;

        /// <summary>
        /// Scratch lists shared by every enemy's chooseMovementDirection call.
        /// neighborsDistances[q] is the distance to neighbors[q], and the contents are only
        /// meaningful during one call.
        /// </summary>
        static List<Enemy> neighbors = new List<Enemy>();
        static List<float> neighborsDistances = new List<float>();

        /// <summary>
        /// Index into ZombiesGame scoreValues that die increments, so it must be a valid player
        /// index when the enemy dies.
        /// </summary>
        public int killingPlayer;
        private bool fadeMeOut;
        private Vector2 dyingMovementVector;
        EnemyType type;


        /// <summary>
        /// Empties only neighbors; neighborsDistances is cleared separately at the start of each
        /// steering pass.
        /// </summary>
        public static void clear()
        {
            neighbors.Clear();
        }
        static SkinnedModel animationModel = null;
        static SkinnedModel strongModel = null;
        static SkinnedModel explodingModel = null;
        static SkinnedModel animationModel2 = null;
        static SkinnedModel animationModel3 = null;
        static SoundEffect hitSound;
        /// <summary>
        /// The enemy registers itself in Level.Get.Enemies at once, so it joins neighbor scans
        /// immediately. Only the Default type gets the shared model, which loadContent must have
        /// loaded. The spawn position is a random vector scaled by a tenth of the level size.
        /// </summary>
        public Enemy(EnemyType enemyType)
        {            
            type = enemyType;
            Level.Get.Enemies.Add(this);

            if (enemyType == EnemyType.Default) setAnimatedModel(animationModel);

            Position = IndieEngine.Extensions.randomVector2(CommonTools.Random) * Level.Get.Size * 0.1f;

            randomizeMovementVector();

            BaseSpeed = 1.0f;
            speed = 1.0f;
            damage = 0.2f;
            collisionRadius = 0.35f;
        }

        /// <summary>
        /// Resets per-life state for reuse. Life is refilled, hit time goes back to infinity, and
        /// target is cleared until the next findTarget call.
        /// </summary>
        public override void construct()
        {
            base.construct();

            ragdollBlend = 0.0f;
            ZPosition = 0.0f;

            lifePoints = MaxLifePoints;
            burrowed = false;
            wasDamageDealt = true;
            attackTime = 0.0f;
            timeLeftForNextAttack = 0.0f;
            wasDamageDealt = false;
            IsDead = false;
            deadTime = 0.0f;
            target = null;
            wasHitTime = float.PositiveInfinity;

            isTorsoDownTime = 0.0f;
            CollisionEnabled = true;
        }

       

        public static void loadContent()
        {
            hitSound = TheGame.Get.Content.Load<SoundEffect>("Characters/hit");
            animationModel = TheGame.Get.Content.Load<SkinnedModel>("Characters/zombie/zombie");
        }

        /// <summary>
        /// Produces a unit-length random heading. Its magnitude is only replaced by speed when
        /// chooseMovementDirection runs for a target.
        /// </summary>
        protected void randomizeMovementVector()
        {
            MovementVector = IndieEngine.Extensions.normalizedCopy(IndieEngine.Extensions.randomHalfVector2(CommonTools.Random));
        }
        static int fu = 0;
        static int fufa = 0;
        public static void fufas()
        {
            if (TheGame.Get.UpdateCounter > fufa)
            {

                if (InputModule.Get.MainController.getBool(Xbox360Ctrl.A, true))
                {
                    fu++;
                }
                fufa = TheGame.Get.UpdateCounter;
            }

            System.Diagnostics.Trace.WriteLine("current bone: " + fu);
        }
        public override void PreUpdate()
        {
            base.PreUpdate();
            ragdollUpdate(0);
            copyFromRagdoll(ragdollBlend);

            modelComponent.SceneObject.SkinBones[fu] = Matrix.CreateScale(5);
        }

        public void ragdollUpdate(float time)
        {
        }




        /// <summary>
        /// Hit-sound throttle shared by every enemy. The timer advances once per game update rather
        /// than once per enemy, and getHit plays a sound only after 0.2 seconds have built up.
        /// </summary>
        static int lastEnemyHitSoundUpdated;
        static float lastEnemyHitSoundTime;


        public override void Update(GameTime gameTime)
        {
            float time = gameTime.ElapsedSeconds();

            Profiler.start("Enemy.update()");



            // Without this update-counter check, every enemy's Update would add time again in the
            // same frame, and the throttle would expire far too early.
            if (lastEnemyHitSoundUpdated < IndieGame.Get.UpdateCounter)
            {
                lastEnemyHitSoundTime += time;
                lastEnemyHitSoundUpdated = IndieGame.Get.UpdateCounter;
            }

            Profiler.start("Enemy.Base.Update");
            base.Update(gameTime);
            Profiler.end("Enemy.Base.Update");

            if (IsDead)
            {
                deadTime += time;

                if (Ragdoll != null)
                {
                    // Example: at deadTime 0.025, blend = 0.025 / 0.05 = 0.5.
                    ragdollBlend = MathHelper.Clamp(deadTime / 0.05f, 0, 1);

                    if (Ragdoll.limbs[0].PhysicsBody.Transform.Position.Z < 0.2f) isTorsoDownTime += time;

                    // copyFromRagdoll runs once more before release so the last ragdoll pose is
                    // applied before Ragdoll becomes null.
                    if (deadTime > 10 || isTorsoDownTime > 1.0f)
                    {
                        copyFromRagdoll(ragdollBlend);
                        Ragdoll.release();
                        Ragdoll = null;
                    }
                }

                // Sinks at 0.5 units per second once dead for 10 seconds, or for 2 seconds with no
                // ragdoll. From 0 it passes -1 after about 2 seconds, which marks it burrowed.
                if (deadTime > 10 || (deadTime > 2 && Ragdoll == null))
                {
                    ZPosition = ZPosition - gameTime.ElapsedSeconds() * 0.5f;

                    if (ZPosition < -1) burrowed = true;
                }
            }

            // Advances even while dead, because living neighbors still read it for repulsion.
            wasHitTime += time;

            if (IsDead)
            {

                Profiler.end("Enemy.update()"); return;
            }

            // Example: BaseSpeed 1 plus a burst of 1.5 gives a goal of 2.5. At 1/60 s per frame
            // the lerp factor is 0.05, so speed closes 5% of the gap each frame.
            float effectiveSpeed = BaseSpeed + extraSpeed;
            float f = 3.0f;
            if (effectiveSpeed > speed) f = 3.0f; else f = 3.0f;
            
            speed = MathHelper.Lerp(speed, effectiveSpeed, time * f);

            if (isWalking)
            {
                // Actual speed comes from the displacement since the previous update, not from the
                // requested speed.
                float realSpeed = (previousUpdatePosition - Position).Length() / time;

                // Below this small threshold the enemy is treated as nearly stationary and falls
                // back to a slow blend into walk at rate 1.
                if (realSpeed > speed * time * 0.1f)
                {
                    // Run is only reachable during a burst (1 + 1.5 ≥ 2.2). Example rate at speed
                    // 2.5: 2.4 × (0.8 + 1.7 × 0.1) = 2.328. A walk rate at realSpeed 1.4 would be
                    // 2.2 × (1 + 0.4 × 0.5) = 2.64.
                    if (speed >= 2.2f)
                    {
                        blendToAnimation(modelComponent.AnimationControllers[0], "run", 0.21f, true, 2.4f * (0.8f + (speed - 0.8f) * 0.1f));
                        modelComponent.AnimationControllers[0].LoopEnabled = true;
                    }
                    else
                    {
                        blendToAnimation(modelComponent.AnimationControllers[0], "walk", 0.21f, true, 2.2f * (1.0f + (realSpeed - 1.0f) * 0.5f));

                        modelComponent.AnimationControllers[0].LoopEnabled = true;
                    }
                }
                else
                {
                    blendToAnimation(modelComponent.AnimationControllers[0], "walk", 0.05f, false, 1.0f);
                    modelComponent.AnimationControllers[0].LoopEnabled = true;
                }
            }

            posRotScaleComponent.Scale = new Vector3(0.59f);

            // Being pushed back into bounds picks a fresh random heading.
            if (wasPositionClamped) randomizeMovementVector();
            timeLeftForTargetUpdate -= time;
            if (timeLeftForTargetUpdate < 0)
            {
                // A burst lasts 4–8 seconds at +1.5 speed and can only start while a target
                // exists.
                timeLeftForTargetUpdate = CommonTools.Random.randomFloat() * 2.0f;
                findTarget();

                float chance = baseExtraSpeedChance;
                if (CommonTools.Random.randomFloat() < chance && target != null)
                {
                    extraSpeedTimeLeft = 4.0f + (CommonTools.Random.randomFloat()) * 4.0f;
                    extraSpeed = 1.5f;
                }
            }
            extraSpeedTimeLeft -= time;
            if (extraSpeedTimeLeft <= 0) extraSpeed = 0.0f;

            timeLeftForNextAttack -= time;


            // Chases until within 0.81 units. During the cooldown it still recomputes its heading
            // but stands still. In range it turns to face the target and starts a new swing once
            // the cooldown ends.
            if (target != null)
            {
                if (Vector2.Distance(Position, target.Position) > 0.81f)
                {
                    chooseMovementDirection(time);

                    if (timeLeftForNextAttack > 0)
                    {
                        MovementVector = Vector2.Zero;
                    }
                }
                else
                {
                    Rotation = CommonTools.blendToAngle(Rotation, CommonTools.angleFrom(target.Position - Position), time * 9.0f);
                    if (timeLeftForNextAttack <= 0)
                    {
                        timeLeftForNextAttack = 1.0f + (CommonTools.Random.randomFloat()) * 1.0f;

                        blendToAnimation(modelComponent.AnimationControllers[0], "attack", 0.3f, false, 1.0f);

                        MovementVector = Vector2.Zero;
                        wasDamageDealt = false;
                        attackTime = 0;
                    }
                }

                // Damage lands 0.4 seconds into the swing, whatever the distance by then. The
                // strike direction points from the target toward the enemy, applied at height 0.7.
                attackTime += time;
                if (!wasDamageDealt && attackTime > 0.4f)
                {
                    wasDamageDealt = true;
                    target.getHit(Damage, Position - target.Position, target.Position.toVector3(0.7f));
                }
            }
            else if (flankingPosition != Vector2.Zero)
            {
                Rotation = CommonTools.blendToAngle(Rotation, CommonTools.angleFrom(flankingPosition - Position), time * 9.0f);
            }
            else
            {
                // With no target the enemy wanders. It picks a new random heading if it has none
                // or if it barely moved last frame.
                if (MovementVector == Vector2.Zero)
                {
                    randomizeMovementVector();
                }

                if ((previousUpdatePosition - Position).Length() < speed * time * 0.1f)
                {
                    randomizeMovementVector();
                }
            }

            // Maps the 2D facing angle to the model's orientation, standing it up with a quarter
            // turn about X.
            posRotScaleComponent.Rotation = new Vector3(MathHelper.PiOver2, -Rotation + MathHelper.PiOver2, 0);
            
            // Turns toward the current movement direction at rate 9 per second.
            if (MovementVector != Vector2.Zero)
                Rotation = CommonTools.blendToAngle(Rotation, CommonTools.angleFrom(MovementVector), time * 9.0f);

            Profiler.end("Enemy.update()");
        }





        /// <summary>
        /// Chooses player 0 if alive. Player 1 wins if it is alive and either closer or the only
        /// living player. At least one player must exist. A changed target cancels any pending hit
        /// and clears the cooldown, so the next swing can start immediately.
        /// </summary>
        private void findTarget()
        {
            PhysicalObject oldTarget = target;
            float dist1 = (Position - ZombiesGame.Get.Players[0].Position).LengthSquared();
            target = null;
            if (!ZombiesGame.Get.Players[0].IsDead) target = ZombiesGame.Get.Players[0];
            if (ZombiesGame.Get.Players.Count > 1 && !ZombiesGame.Get.Players[1].IsDead)
            {
                float dist2 = (ZombiesGame.Get.Players[1].Position - Position).LengthSquared();
                if (dist2 < dist1 || target == null) target = ZombiesGame.Get.Players[1];
            }

            if (target != oldTarget)
            {
                wasDamageDealt = true;
                timeLeftForNextAttack = 0.0f;
            }
        }

        /// <summary>
        /// Logs a repeat death but still runs the rest. The kill is credited to killingPlayer, and
        /// an item drop is requested at the death position.
        /// </summary>
        public override void die()
        {
            if (IsDead) System.Diagnostics.Trace.WriteLine("IS ALREADY DEAD");
            dyingMovementVector = MovementVector;
            base.die();

            diedThisFrame = true;

            ZombiesGame.Get.scoreValues[killingPlayer]++;

            ZombiesGame.Get.DropItem(Position);
        }

        /// <summary>
        /// Stores the hit details used for the repulsion and slowdown timing. Volume is min(0.3,
        /// damage / 0.1): damage 0.02 gives 0.2, and any damage of 0.03 or more gives 0.3.
        /// </summary>
        public override void getHit(float damage, Vector3 strikeForce, Vector3 position)
        {
            
            this.lastHitStrikeForce = strikeForce;
            this.lastHitPosition = position;
            this.wasHitTime = 0.0f;
            if (damage > 0 && lastEnemyHitSoundTime > 0.2f)
            {
                SoundModule.Get.playSingleSound(hitSound, Math.Min(0.3f, damage / 0.1f));
                lastEnemyHitSoundTime = 0;
            }
            base.getHit(damage, strikeForce, position);
        }

        /// <summary>
        /// Gathers other enemies within 10 units (squared distance under 100). Each gets weight 1 -
        /// distance/10, so a neighbor 4 units away weighs 0.6.
        /// </summary>
        private void chooseMovementDirection(float time)
        {
            Vector2 toTarget = (target.Position - Position).normalizedSafeCopy();
            Vector2 avgPosition = Vector2.Zero;

            neighbors.Clear();
            neighborsDistances.Clear();

            foreach (Enemy e in Level.Get.Enemies)
            {
                Vector2 toEnemy = e.Position - Position;
                if (toEnemy.LengthSquared() < 10 * 10 && e != this)
                {
                    neighbors.Add(e);
                    neighborsDistances.Add((e.Position - Position).Length());
                    avgPosition += e.Position;
                }
            }
            avgPosition /= neighbors.Count;

            Vector2 avgMovementDirection = Vector2.Zero;
            Vector2 avgRepulsion = Vector2.Zero;
            int ss=0;
            float totalDistance = 0;
            for (int q = 0; q < neighbors.Count; q++)
            {
                Enemy e = neighbors[q];
                float weight = 1.0f-(neighborsDistances[q]/10);
                avgMovementDirection += e.MovementVector*weight;

                if (e.wasHitTime < 2)
                {
                    avgRepulsion += (Position - e.Position) * weight * (1-(e.wasHitTime/2));
                    ss++;
                    totalDistance += weight;
                }
            }

            if (neighbors.Count > 0 && ss>0)
            {
                avgRepulsion /= ss;
                avgRepulsion = IndieEngine.Extensions.normalizedSafeCopy(avgRepulsion);
            }
            Vector2 flankingDirection = Vector2.Zero;
            // With more than 5 neighbors, the offset from the crowd centre is reflected across the
            // line toward the target and then negated. This keeps the sideways part and reverses
            // the part along the centre-to-target line, spreading enemies to the sides of the
            // crowd.
            if (neighbors.Count > 5)
            {
                Vector2 neighborGravityPoint = Position - avgPosition;

                Vector2 perp = target.Position - avgPosition;

                perp = perp.perpendicular();

                perp = perp.normalizedSafeCopy();

                Vector2 reflection = Vector2.Reflect(neighborGravityPoint, perp);
                reflection = reflection.normalizedSafeCopy();
                flankingDirection = -reflection;


            }


            float distToPlayer = Vector2.Distance(target.Position, Position);
            // if there are many zombies around, they will try to flank you
            float fw = Math.Max(0, Math.Min(3, (neighbors.Count - 4) / 5.0f) - (1 - (distToPlayer / 10)));

            Vector2 force = (toTarget * 3.0f
                               + fw*flankingDirection).normalizedSafeCopy();




            // Turns toward the force at rate 5. The length is speed × (0.5 + 0.5 × min(wasHitTime
            // × 2, 1)), which gives half speed just after a hit and full speed from 0.5 seconds
            // on.
            float desiredAngle = CommonTools.blendToAngle(CommonTools.angleFrom(MovementVector), CommonTools.angleFrom(force), time * 5.0f);
            // also deals with vectors of probably 0
            MovementVector = Vector2.Transform(new Vector2(1,0), Matrix.CreateRotationZ(desiredAngle)) * speed * (0.5f + 0.5f*MathHelper.Min(wasHitTime*2.0f,1));
        }



        /// <summary>
        /// Ragdoll is null until assigned, and it is released and cleared in Update after death.
        /// </summary>
        GameSample.Zombies.PhysicObjects.RagdollObject Ragdoll = null;
        /// <summary>
        /// Does nothing when blend is 0 or there is no ragdoll. Otherwise it forces the tpose and
        /// multiplies each handled skin bone by its limb's orientation, rotated about a pivot
        /// offset. Only bone 1 is handled: it maps to limb 0 with a pivot of (0, 0, 0.67) × 0.59 ≈
        /// 0.395 high and has no parent offset. Other bones are skipped.
        /// </summary>
        public void copyFromRagdoll(float blend)
        {
            if (blend == 0) return;
            if (Ragdoll == null) return;

            
            Matrix initialModelMatrix = Matrix.CreateTranslation(new Vector3(Position.X, Position.Y, 0));
            Matrix t = initialModelMatrix;

            blendToAnimation(modelComponent.AnimationControllers[0], "tpose", 0.001f, false, 1.0f);
            
            Matrix[] boneAbsTransforms = new Matrix[modelComponent.Model.Bones.Count];
            for (int q = 0; q < boneAbsTransforms.Length; q++)
                boneAbsTransforms[q] = Matrix.Identity;

            for (int i = 0; i < modelComponent.SceneObject.SkinBones.Length; i++)
            {
                
                Vector3 scale = Vector3.Zero;

                int parent=0;
                int limb=0;
                switch (i)
                {
                    case 1:
                        {
                            scale = new Vector3(0, 0, 0.67f);
                            
                            parent = -1;
                            limb = 0;
                        }
                        break;
                    default:
                        continue;
                }

                scale *= posRotScaleComponent.Scale;

                Matrix a = Matrix.Identity;
                if(parent!=-1)
                    a = Matrix.CreateTranslation(
                    Vector3.Transform(scale, boneAbsTransforms[parent]) - scale);
                

                Matrix b = 
                Matrix.CreateTranslation(- scale)
                    * Ragdoll.limbs[limb].PhysicsBody.Transform.Orientation
                    * Matrix.CreateTranslation(scale)
                    * a;

                // The absolute transform is stored so that a later child bone can offset its pivot
                // by its parent.
                boneAbsTransforms[i] = b;
                modelComponent.SceneObject.SkinBones[i] = modelComponent.SceneObject.SkinBones[i]  * b;
            }
            
            Vector3 sbf = Ragdoll.limbs[0].PhysicsBody.Transform.Position;

            initialModelMatrix =
            Matrix.CreateTranslation(sbf
                -new Vector3(0,0,0.7f)
                - Ragdoll.BasePosition.toVector3() + Position.toVector3());

            initialModelMatrix = Matrix.Lerp(t, initialModelMatrix, blend);
            
        }
    }
}
