/*
 * Drives the player character: per-frame physics, collision probing, automatic forward running,
 * death and respawn. Update applies gravity, caps speed and freezes motion until the avatar is
 * ready. It then runs physics in substeps of at most 0.01 s, each pushing the body out of the
 * level and probing eight part polygons. Finally it forces the X position forward at run speed.
 * The nested PlayerStateMachine states read the ground and part flags left by those substeps and
 * call the shared input helpers. LoadContent must run before any Player is constructed, because
 * the constructor reads the static models it loads.
 */
using System;
using System.Collections.Generic;
using IndieEngine;
using IndieEngine.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine.Components.StateMachineComponent;
using Microsoft.Xna.Framework.Media;

namespace GameSample
{
    /// <summary>
    /// The collision flags IsHittingGround, FeetOnGround and WereCollisionsWithParts are recomputed
    /// inside Update each frame. States act on whatever values the latest physics pass left.
    /// </summary>
    public class Player : RaiderGameObject
    {
        #region Constants
        /// <summary>
        /// Each value indexes both CollisionParts and WereCollisionsWithParts, and its name forms
        /// the mesh name read from the collider model. NumCollisionParts is the count, 8, not a
        /// part.
        /// </summary>
        public enum CollisionPartType
        {
            Body = 0,
            OnLeft,
            OnRight,
            OnTopRight,
            OnTopLeft,
            Feet,
            OnBottomLeft,
            OnBottomRight,

            NumCollisionParts
        }
        #endregion

        #region Fields
        /// <summary>
        /// Used both for the forced horizontal advance in Update and for the push away from a wall
        /// when jumping off it.
        /// </summary>
        public const float runSpeed = 5.0625f;
        private float maxForcedSpeed = 15f;
        private float jumpSpeed = 8.7f;

        /// <summary>
        /// Update lowers this by the frame time each frame, so it can go negative. While it is
        /// positive, ProcessMovementInput returns without touching the horizontal velocity.
        /// </summary>
        public float lockMovementTime;

        public PlayerStateMachine machine;
        public AvatarComponent avatarComponent;
        private static Model characterModel, collisionModel;
        public enum MoveDirection { Left, Right }

        private MoveDirection moveDirection;

        /// <summary>
        /// Set during a physics substep when a collision push has a negative Y component, meaning
        /// the body was pushed upward. Cleared at the start of every Update.
        /// </summary>
        public bool IsHittingGround { get; private set; }

        private bool wasHittingGround;

        protected float PlayerMovementInput { get; set; }
        public bool FeetOnGround { get; set; }

        /// <summary>
        /// X position after the previous Update. Update computes the new X from it, so while the
        /// player is alive and moving, horizontal changes made by physics are overwritten. Respawn
        /// resyncs it.
        /// </summary>
        private float prevX;

        /// <summary>
        /// Parallel lists indexed by CollisionPartType. WereCollisionsWithParts stays empty until
        /// the first physics substep, hence the Count check in Update.
        /// </summary>
        private List<Polygon> CollisionParts = new List<Polygon> ();
        private List<bool> WereCollisionsWithParts = new List<bool> ();

        /// <summary>
        /// Starting at 10 means the first bounce is not held back by the 0.2 s gap in
        /// playBounceSound.
        /// </summary>
        private float lastHitSoundTime = 10;
        private float lastBounceTime = 10;
        private float updateSpeed = 1;
        #endregion
        #region Constructor

        public Player()
        {
            BounceFactor = 0.0f;
            BounceTreshold = 18.4f;
            IsAffectedByGravity = true;

            modelComponent = new ModelComponent(this, characterModel);
            // Only this body polygon in Colliders is pushed out of the level geometry; the part
            // polygons below are probes only.
            Colliders.Add(ReadPolygonFromModel(collisionModel, "COL_BODY"));

            for (int i = 0; i < (int)CollisionPartType.NumCollisionParts; i++)
            {
                // The enum name builds the mesh name; for example, i = 5 reads "COL_Feet".
                CollisionParts.Add(ReadPolygonFromModel(collisionModel, "COL_" + ((CollisionPartType)i).ToString()));
            }

            Position = new Vector3(0f, 2f, 0f);

            machine = new PlayerStateMachine(this);
        }

        static public void LoadContent()
        {
            characterModel = TheGame.Get.Content.Load<Model>("Player/Model");
            collisionModel = TheGame.Get.Content.Load<Model>("Player/Collider");
        }
        #endregion

        #region Position, Forward, Intro
        public override Vector3 Position
        {
            set
            {
                base.Position = value;
            }
        }
        public MoveDirection MoveDirection1
        {
            get { return moveDirection; }
            set { moveDirection = value; }
        }
        #endregion

        #region Jumping
        private void UpdateJumpInput()
        {
            // Each call that sees the jump action sets upward speed to jumpSpeed and shifts to
            // StateJumping. Any state that calls it therefore allows a jump, including mid-air
            // states.
            if (InputModule.Get.MainController != null && 
                InputModule.Get.MainController.getBool (Action.Jump, true))
            {
                machine.Shift(typeof(PlayerStateMachine.StateJumping));
                movementVector.Y = jumpSpeed;
                SoundModule.Get.playSingleSound(Level.flapping, 0.7f);
            }
        }
        #endregion

        #region Movement
        private void ProcessMovementInput(float time)
        {
            if (lockMovementTime > 0)
            {
                return;
            }
            // With input positive, each call moves the horizontal speed halfway toward runSpeed.
            // Starting from 0, it goes to about 2.53, then 3.80, then 4.43.
            PlayerMovementInput = 1f;
            if (PlayerMovementInput < 0)
            {
                moveDirection = MoveDirection.Left;
                movementVector.X = MathHelper.Lerp(movementVector.X, -runSpeed, 0.5f);
            }
            else if (PlayerMovementInput > 0)
            {
                moveDirection = MoveDirection.Right;
                movementVector.X = MathHelper.Lerp(movementVector.X, runSpeed, 0.5f);
            }
            else
            {
                movementVector.X = 0;
            }
        }
        #endregion
        /// <summary>
        /// Rate limit: the timer is reset only when more than 0.2 s have passed since the last
        /// accepted bounce.
        /// </summary>
        void playBounceSound()
        {
            if (lastBounceTime > 0.2f)
            {
                lastBounceTime = 0;
            }
        }
        /// <summary>
        /// One physics substep. The body is pushed out by only the first reported collision vector
        /// per round, for up to five rounds. After five rounds, even if the fifth query found
        /// nothing, the position returns to where it was before this substep's UpdatePhysics,
        /// cancelling the substep's move. The part probes then run at the final position.
        /// </summary>
        private void processPhysics(float time)
        {
            Vector3 posBeforeCollision = Position;
            UpdatePhysics(time);

            Level level = TheGame.Get.CurrentLevel;

            #region Level Body Collisions

            if (CollisionEnabled)
            {
                int numRounds = 0;
                List<Vector2> collisions;
                bool wasCollision = false;

                do
                {
                    collisions = level.collideWithLevelBody(Colliders);

                    foreach (Vector2 collisionVector in collisions)
                    {
                        wasCollision |= bounce(collisionVector, time);
                        // The push is scaled by 1.01 so the body ends slightly clear of the
                        // surface rather than exactly touching it.
                        Position -= Extensions.toVector3(collisionVector * 1.01f); // prevent jittering on slopes
                        // The vector is subtracted from Position, so a negative Y means the body
                        // was pushed up, which is ground below.
                        if (collisionVector.Y < 0)
                        {
                            IsHittingGround = true;
                        }
                        break;
                    }

                    numRounds++;
                }
                while (collisions.Count > 0 && numRounds < 5);

                if (numRounds >= 5)
                {
                    Position = posBeforeCollision;
                }
            }
            #endregion
            #region Parts collisions
            // The list is rebuilt each substep, so after the loop in Update it holds only the last
            // substep's results. FeetOnGround, by contrast, is OR-ed across all substeps of the
            // frame.
            WereCollisionsWithParts.Clear();
            for (int i = 0; i<(int)CollisionPartType.NumCollisionParts; i++)
            {
                // Part polygons are moved to the player's XY before each probe. This also undoes
                // any repositioning done by the hanging and wall states' searches.
                CollisionParts[i].Position = Position.toVector2();
                WereCollisionsWithParts.Add(level.collideWithLevelBody(CollisionParts[i]));
            }
            FeetOnGround |= WereCollisionsWithParts[(int)CollisionPartType.Feet];
            #endregion
        }
        #region Update
        public override void Update(TimeSpan timeSpan)
        {
            // Frame time in seconds, scaled by updateSpeed, which is 1 here; everything below uses
            // this scaled value.
            float time = timeSpan.TotalSecondsF() * updateSpeed;

            // Velocity before gravity is applied; the bounce checks compare against it.
            Vector3 prevVelocity = MovementVector;

            if (IsAffectedByGravity)
            {
                movementVector.Y -= gravity * time;
            }

            // Caps the speed while keeping the direction. For example, (12, -12) has a length of
            // about 16.97 and is scaled to length 15.
            if (movementVector.Length() > maxForcedSpeed)
            {
                movementVector.Normalize();
                movementVector *= maxForcedSpeed;
            }

            // Until an avatar description is valid and has rendered for at least 0.45 s, all
            // velocity is dropped. The zero vector also makes the forced X step below skip.
            if (avatarComponent == null || avatarComponent.avatarDescription == null || !avatarComponent.avatarDescription.IsValid || avatarComponent.timeRenderingAvatar < 0.45f)
            {
                movementVector = Vector3.Zero;
            }
            // The flags are cleared before the substeps so they describe only this frame.
            wasHittingGround = IsHittingGround;
            IsHittingGround = false;
            FeetOnGround = false;

            // The frame is split into 0.01 s slices plus a remainder; 0.033 s becomes 0.01, 0.01,
            // 0.01 and 0.003. A zero frame runs no substep and keeps the previous part flags.
            float currentTime = time;
            while (currentTime > 0)
            {
                float physicsUpdateValue = 0.01f;

                if(currentTime <= physicsUpdateValue)
                {
                    physicsUpdateValue = currentTime;
                }
                
                currentTime -= physicsUpdateValue;
                processPhysics(physicsUpdateValue);
            }

            // Contact on the right-side probe is fatal.
            if (WereCollisionsWithParts.Count > 0 && WereCollisionsWithParts[(int)CollisionPartType.OnRight])
            {
                die();
            }

            // A bounce is detected when speed fell below 40% of the previous frame's. The zero
            // check on the previous speed avoids dividing by zero.
            if (movementVector.Length () > 0.2f && prevVelocity.Length () != 0 && movementVector.Length () / prevVelocity.Length () < 0.4f )
            {
                playBounceSound();
            }

            // A second bounce case: the direction angle changed by more than 0.6 as measured by
            // CommonTools, and speed fell below 90% of the previous frame's.
            if (movementVector.Length () > 0.5f &&
                movementVector != Vector3.Zero &&
                prevVelocity != Vector3.Zero &&
                 CommonTools.angleDistance(CommonTools.angleFrom(movementVector.toVector2()), CommonTools.angleFrom(prevVelocity.toVector2())) > 0.6f
                && movementVector.Length () / prevVelocity.Length () < 0.9f)
            {
                playBounceSound();
            }

            lastHitSoundTime += time;
            lastBounceTime += time;
            // X advances at a fixed rate, times 1 while buyFullGameText is hidden and times
            // Door.slowdownFactor otherwise. At 1/60 s and factor 1 that is about 0.084 units per
            // frame. The step is applied from prevX, not from the physics result.
            if (!isDead && movementVector != Vector3.Zero)
                Position = Position.SetX(prevX + runSpeed * time * (TheGame.Get.gameUI.buyFullGameText.IsHidden ? 1 : Door.slowdownFactor));
            prevX = Position.X;
            PosRotScaleComponent.Position = Position;

            lockMovementTime -= time;

            if (InputModule.Get.MainController != null)
            {
                // Read after physics. StateStanding and StateRunning compare it with zero to
                // switch between each other.
                PlayerMovementInput = InputModule.Get.MainController.getVector2(Action.Move).X;
            }
            else
            {
                PlayerMovementInput = 0f;
            }

            // On non-Xbox platforms, the F22 control key kills the player.
            if (InputModule.Get.MainController != null && !PlatformModule.IsXbox && InputModule.Get.MainController.getBoolByControlKey(Keys.F22))
            {
                die();
            }
            base.Update(timeSpan);

            // Makes sure a dead player ends up in StateFail, even if base.Update moved the machine
            // elsewhere.
            if (isDead && !(machine.CurrentState is PlayerStateMachine.StateFail))
            {
                machine.Shift(typeof(PlayerStateMachine.StateFail));
            }
           
        }
        #endregion
        #region Draw
        public override void Draw(DrawParameters drawParameters)
        {
            // Facing right uses no rotation; facing left turns the character half a turn around Y.
            Matrix transform = Matrix.CreateRotationY(moveDirection == MoveDirection.Right ? 0 : MathHelper.Pi);
            if (avatarComponent != null)
            {
                avatarComponent.Transform = transform;
                // The avatar is drawn only on Xbox and the model only on PC; on other platforms
                // neither branch draws the character.
                if (PlatformModule.IsXbox)
                {
                    avatarComponent.Draw(drawParameters);
                }
            }
            
            modelComponent.Transform = transform;
            if (PlatformModule.IsPC)
            {
                base.Draw(drawParameters);
            }

            // Particles are skipped in the shadow-map pass.
            if (!drawParameters.isRenderingShadowMap)
            {
                TheGame.Get.ParticleManager.Draw(3);
            }
		}
        #endregion

        public void getHit()
        {
            lastHitSoundTime = 0;
            die();
            if (InputModule.Get.MainController != null)
                InputModule.Get.MainController.SetVibration(0.5f);
        }

        public float getDirectionFactor()
        {
			// -1 when facing left and 1 otherwise; it multiplies horizontal offsets so they point
			// the way the player faces.
			return moveDirection == MoveDirection.Left ? -1 : 1;
        }

        public bool isDead { get; private set; }

        /// <summary>
        /// Guarded by the current state, so repeated calls act only once. This matters when the
        /// right probe reports contact every frame. The call marks the player dead, turns off
        /// collision, enters StateFail, stops the music and plays the collapse sound.
        /// </summary>
        public void die()
        {
            if (!(machine.CurrentState is PlayerStateMachine.StateFail))
            {
                isDead = true;
                CollisionEnabled = false;
                machine.Shift(typeof(PlayerStateMachine.StateFail));
                MediaPlayer.Stop ();
                SoundModule.Get.playSingleSound(Level.collapse, 1);
            }
        }

        /// <summary>
        /// Does not move the player; it only resets state, velocity, collision and rotation.
        /// Syncing prevX to the current X keeps the next forced X step from starting at the
        /// pre-respawn position.
        /// </summary>
        public void Respawn()
        {
            machine.Shift(typeof(PlayerStateMachine.StateStanding));
            isDead = false;
            MovementVector = Vector3.Zero;
            CollisionEnabled = true;
            PosRotScaleComponent.Rotation = Vector3.Zero;
            prevX = Position.X;
        }
        public void PlayIntro()
        {
            machine.Shift(typeof(PlayerStateMachine.StatePlayingIntro));
        }
        public void BecomeDormant()
        {
            machine.Shift(typeof(PlayerStateMachine.StateDormant));
        }
        public bool IsDormant()
        {
            return machine.CurrentState is PlayerStateMachine.StateDormant;
        }
        /// <summary>
        /// States are registered once, here, and selected later by their type through Shift.
        /// </summary>
        public class PlayerStateMachine : StateMachineComponent
        {
            #region Constructor
            /// <summary>
            /// Kept typed as Player so the nested states can reach Player's private members and
            /// helpers.
            /// </summary>
            private Player player;

            public PlayerStateMachine(Player owner)
                : base(owner)
            {
                player = owner;

                AddState(new StateDormant(this));

                AddState(new StateStanding(this));
                AddState(new StateRunning(this));
                AddState(new StateJumping(this));
                AddState(new StateFalling(this));
                AddState(new StateHanging(this));
                AddState(new StateOnWall(this));

                AddState(new StateFail(this));
                AddState(new StatePlayingIntro(this));
                AddState(new StateCongratulations(this));
            }
            #endregion
            #region PlayerState
            /// <summary>
            /// Common base that caches the machine and its player for every concrete state.
            /// </summary>
            public class PlayerState : State
            {
                #region Constructor
                protected PlayerStateMachine machine;
                protected Player player;

                public PlayerState(PlayerStateMachine machine)
                    : base(machine)
                {
                    this.machine = machine;

                    player = machine.player;
                }
                #endregion
            }
            #endregion
            #region Standing
            public class StateStanding : PlayerState
            {
                #region Constructor
                public StateStanding(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion
                #region OnEnter
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);

                    player.IsAffectedByGravity = true;
                }
                #endregion
                #region Update
                public override void Update(TimeSpan timeSpan)
                {
                    if (player.avatarComponent != null)
                    {
                        player.avatarComponent.PlayRandomIdle();
                    }
                    // Jump input is read first, so a jump press shifts to StateJumping before the
                    // ground and run checks below.
                    player.UpdateJumpInput();

                    player.ProcessMovementInput(timeSpan.TotalSecondsF());

                    // FeetOnGround comes from the previous frame's physics pass, since the state
                    // logic here reads it before Update recomputes it.
                    if (!player.FeetOnGround)
                    {
                        Shift(typeof(StateFalling));
                    }
                    else if (player.PlayerMovementInput != 0)
                    {
                        Shift(typeof(StateRunning));
                    }

                    base.Update(timeSpan);
                }
                #endregion
            }
            #endregion
            #region Dormant
            public class StateDormant : PlayerState
            {
                #region Constructor
                public StateDormant(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion
                #region Update
                public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);

                    // Velocity is zeroed after base.Update, so every frame in this state the
                    // player has no velocity of their own.
                    player.MovementVector = Vector3.Zero;
                }
                #endregion
            }
            #endregion
            #region Jumping
            public class StateJumping : PlayerState
            {
                #region Constructor
                public StateJumping(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion
                #region OnEnter
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);

                    player.IsAffectedByGravity = true;
                    player.avatarComponent.PlayAnimation(AvatarComponent.AnimationType.JumpStart, 2);
                }
                #endregion
                #region Update
                public override void Update(TimeSpan timeSpan)
                {
                    player.ProcessMovementInput(timeSpan.TotalSecondsF());
                    player.UpdateJumpInput();

                    // Vertical speed equals jumpSpeed exactly only right after UpdateJumpInput set
                    // it, before gravity has run. The check restarts the jump animation for a
                    // fresh jump.
                    if (player.movementVector.Y == player.jumpSpeed)
                    {
                        player.avatarComponent.PlayAnimation(AvatarComponent.AnimationType.FallLoop, 2);
                        player.avatarComponent.PlayAnimation(AvatarComponent.AnimationType.JumpStart, 2);
                    }

                    // Holding down moves the position directly, 7 units per second downward,
                    // without touching velocity, and raises the level's wasDownPressed flag.
                    if (InputModule.Get.MainController != null && InputModule.Get.MainController.getVector2(Action.Move).Y < 0)
                    {
                        player.position += new Vector3(0, -7, 0) * timeSpan.TotalSecondsF();
                        Level.Get.wasDownPressed = true;
                    }

                    // Once vertical speed turns negative, the jump becomes a fall.
                    if (player.movementVector.Y < 0)
                    {
                        Shift(typeof(StateFalling));
                    }

                    base.Update(timeSpan);
                }
                #endregion
            }
            #endregion
            #region Running
            public class StateRunning : PlayerState
            {
                #region Constructor
                public StateRunning(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion
                #region OnEnter
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);

                    player.IsAffectedByGravity = true;
                }
                #endregion
                #region Update
                public override void Update(TimeSpan timeSpan)
                {
                    player.avatarComponent.PlayAnimation(AvatarComponent.AnimationType.MoveForward, 1.5f);
                    player.UpdateJumpInput();
                    SoundModule.Get.playContinuousSound(Level.run, 1);

                    player.ProcessMovementInput(timeSpan.TotalSecondsF());

                    if (!player.FeetOnGround)
                    {
                        Shift(typeof(StateFalling));
                    }
                    else if (player.PlayerMovementInput == 0)
                    {
                        Shift(typeof(StateStanding));
                    }

                    base.Update(timeSpan);
                }
                #endregion
            }
            #endregion
            #region Falling
            public class StateFalling : PlayerState
            {
                #region Fields
                private bool isJumping;
                 
                #endregion
                #region Constructor
                public StateFalling(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion
                #region OnEnter
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);

                    player.IsAffectedByGravity = true;
                    // Remembers whether the fall came straight from a jump; only then can
                    // releasing the button cut the rise short.
                    isJumping = previousState is StateJumping;
                }
                #endregion
                #region Update
                public bool cantStopFalling = false;
                public override void Update(TimeSpan timeSpan)
                {
                    player.avatarComponent.PlayAnimation(AvatarComponent.AnimationType.FallLoop, 2);
                    player.ProcessMovementInput(timeSpan.TotalSecondsF());
                    player.UpdateJumpInput();

                    // Short-hop cut: the rise is reduced by 30 units per second squared only while
                    // all four conditions hold. At 1/60 s per frame that removes 0.5 from the
                    // upward speed each frame.
                    if (isJumping && !InputModule.Get.MainController.getBool(Action.Jump, false) && machine.TimeInActiveState < .14f && player.movementVector.Y > 0f)
                    {
                        player.movementVector.Y -= 30 * timeSpan.TotalSecondsF();
                    }

                    if (InputModule.Get.MainController != null && InputModule.Get.MainController.getVector2(Action.Move).Y < 0)
                    {
                        player.position += new Vector3(0, -7, 0) * timeSpan.TotalSecondsF();
                        Level.Get.wasDownPressed = true;
                    }

                    // Landing needs all three: an upward push from the ground this frame, the feet
                    // probe touching, and downward motion.
                    if (player.IsHittingGround && player.FeetOnGround && player.MovementVector.Y < 0f)
                    {
                            Shift(typeof(StateStanding));
                            SoundModule.Get.playSingleSound(Level.bounce, 0.5f);
                    }

                    base.Update(timeSpan);
                }
                #endregion
            }
            #endregion
            #region Hanging
            /// <summary>
            /// Holds the player at a ledge. Each update recomputes the target position and moves X
            /// halfway toward it. Y snaps to the target once the player drops below it, and gravity
            /// turns off. Jumping is allowed only after the snap. The player falls when the side
            /// probe on the facing side loses contact.
            /// </summary>
            public class StateHanging : PlayerState
            {
                #region Constructor
                public StateHanging(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion

                public Vector3 targetPlayerPosition;
                private bool targetPlayerPositionReached = false;

                #region OnEnter
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);

                    FindTargetPosition();
                    targetPlayerPositionReached = false;
                }

                /// <summary>
                /// Two probe searches. First, starting 0.1 above the player, the facing top-corner
                /// probe steps down 0.01 at a time, up to 100 steps, until it hits level. Then the
                /// body probe steps 0.01 toward the facing side, up to 50 steps, until it hits a
                /// wall. A final 0.01 forward and 0.02 up is added. For example, a hit on step 30
                /// of the first search gives a Y 0.2 below the player.
                /// </summary>
                void FindTargetPosition()
                {
                    Vector3 goTo = player.position + new Vector3(0, 0.1f, 0);

                    CollisionPartType collisionType = player.MoveDirection1 == Player.MoveDirection.Right ? CollisionPartType.OnTopRight : CollisionPartType.OnTopLeft;
                    Polygon collider = player.CollisionParts[(int)collisionType];

                    int i = 0;
                    Vector2 challengedDirection = new Vector2(0, -.01f);
                    for (i = 0; i < 100; i++)
                    {
                        // This moves the shared part polygon; processPhysics puts it back at the
                        // player's position on the next substep.
                        collider.Position = goTo.toVector2() + i * challengedDirection;
                        bool _IsHittingGround = Level.Get.collideWithLevelBody(collider);
                        if (_IsHittingGround)
                        {
                            break;
                        }
                    }
                    // If no hit occurs, i ends at 100, so the target sits at the full search depth
                    // of 1.0 below the start.
                    targetPlayerPosition = goTo + i * challengedDirection.toVector3();


                    // Uses the Body probe from CollisionParts rather than the polygon in
                    // Colliders.
                    collider = player.CollisionParts[(int)CollisionPartType.Body];

                    i = 0;
                    challengedDirection =
                        new Vector2(player.moveDirection == Player.MoveDirection.Left ? -.01f : .01f, 0);
                    for (i = 0; i < 50; i++)
                    {
                        collider.Position = targetPlayerPosition.toVector2() + i * challengedDirection;
                        bool _IsHittingWall = Level.Get.collideWithLevelBody(collider);
                        if (_IsHittingWall)
                        {
                            break;
                        }
                    }
                    targetPlayerPosition = targetPlayerPosition + i * challengedDirection.toVector3() + new Vector3(.01f * player.getDirectionFactor(), .02f, 0);
                }
                #endregion 
                #region Update
                public override void Update(TimeSpan timeSpan)
                {
                    player.avatarComponent.PlayAnimation(AvatarComponent.AnimationType.HangingLoop, .8f);
                    FindTargetPosition();

                    player.position.X = MathHelper.Lerp(player.position.X, targetPlayerPosition.X, 0.5f);
                    if (targetPlayerPositionReached)
                    {
                        player.UpdateJumpInput();
                    }
                    else
                    {
                        if (player.Position.Y < targetPlayerPosition.Y)
                        {
                            player.position.Y = targetPlayerPosition.Y;
                            targetPlayerPositionReached = true;
                            // Turning gravity off and zeroing velocity holds the player still at
                            // the ledge height.
                            player.IsAffectedByGravity = false;
                            player.movementVector = Vector3.Zero;
                        }
                    }

                    if (!player.WereCollisionsWithParts[
                        player.moveDirection == Player.MoveDirection.Right ? (int)CollisionPartType.OnRight : (int)CollisionPartType.OnLeft])
                    {
                        Shift(typeof(StateFalling));
                    }

                    base.Update(timeSpan);
                }
                #endregion
            }
            #endregion
            #region OnWall
            /// <summary>
            /// Wall slide: gravity off and a steady downward speed of 1.2. X is pulled halfway
            /// toward the wall each frame. The player can jump off, land, or let go by holding away
            /// from the wall for more than 0.2 s.
            /// </summary>
            public class StateOnWall : PlayerState
            {
                #region Constructor
                public StateOnWall(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion

                public Vector3 targetPlayerPosition;
                private bool targetPlayerPositionReached;
                private float releaseTime = 0f;
                #region OnEnter
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);

                    player.IsAffectedByGravity = false;
                    player.movementVector.Y = -1.2f;
                }

                /// <summary>
                /// Only a horizontal search. The body probe steps 0.01 toward the facing side, up
                /// to 50 steps, until it touches a wall. The result gets the same 0.01 forward and
                /// 0.02 up nudge as the hanging state.
                /// </summary>
                void FindTargetPosition()
                {
                    Vector3 goTo = player.position + new Vector3(0, 0, 0);
                    targetPlayerPosition = goTo;

                    Polygon collider = player.CollisionParts[(int)CollisionPartType.Body];

                    int i = 0;
                    Vector2 challengedDirection =
                        new Vector2(player.moveDirection == Player.MoveDirection.Left ? -.01f : .01f, 0);
                    for (i = 0; i < 50; i++)
                    {
                        collider.Position = targetPlayerPosition.toVector2() + i * challengedDirection;
                        bool _IsHittingWall = Level.Get.collideWithLevelBody(collider);
                        if (_IsHittingWall)
                        {
                            break;
                        }
                    }
                    targetPlayerPosition = targetPlayerPosition + i * challengedDirection.toVector3() + new Vector3(.01f * player.getDirectionFactor(), .02f, 0);
                }
                #endregion 
                #region Update
                public override void Update(TimeSpan timeSpan)
                {
                    player.avatarComponent.PlayAnimation(AvatarComponent.AnimationType.OnWallLoop, 1f);
                    FindTargetPosition();

                    player.position.X = MathHelper.Lerp(player.position.X, targetPlayerPosition.X, 0.5f);

                if (machine.TimeInActiveState >= 0 &&
                        (InputModule.Get.MainController != null && InputModule.Get.MainController.getBool (Action.Jump, true)))
                    {
                        // Locking movement input for 0.33 s stops ProcessMovementInput from
                        // immediately pulling the velocity back toward the wall.
                        player.lockMovementTime = 0.33f;
                        Shift(typeof(StateJumping));
                        // Set after Shift, so the push away from the wall, at runSpeed sideways
                        // and 7 upward, is the velocity the jump starts with.
                        player.movementVector = new Vector3(player.getDirectionFactor() * -runSpeed, 7 , 0);
                        player.moveDirection = player.moveDirection == Player.MoveDirection.Left ? Player.MoveDirection.Right : Player.MoveDirection.Left;
                    }
                    
                    if (player.FeetOnGround)
                    {
                        Shift(typeof(StateStanding));
                    }
                    // Positive only when the input direction opposes the facing direction. For
                    // example, facing right (1) with input -0.5 gives -1 × 1, which is below zero.
                    if(Math.Sign(player.PlayerMovementInput) * player.getDirectionFactor() < 0)
                    {
                        releaseTime += timeSpan.TotalSecondsF();
                    }
                    else
                        releaseTime = 0;

                    // Letting go after 0.2 s of pushing away, or losing contact on the facing side
                    // probe, starts a fall.
                    if (releaseTime > 0.2f || !player.WereCollisionsWithParts[
                        player.moveDirection == Player.MoveDirection.Right ? (int)CollisionPartType.OnRight : (int)CollisionPartType.OnLeft])
                    {
                        Shift(typeof(StateFalling));
                    }

                    base.Update(timeSpan);
                }
                #endregion
            }
            #endregion
            #region Fail
            public class StateFail : PlayerState
            {
                #region Constructor
                public StateFail(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion
                #region OnEnter
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    // Collision is off so the death arc passes through level geometry. The
                    // velocity throws the player up at 7 and toward +Z at 4.
                    player.CollisionEnabled = false;
                    player.movementVector = new Vector3(0, 7, 4);
                    player.moveDirection = Player.MoveDirection.Left;
                    player.IsAffectedByGravity = true;
                    player.avatarComponent.PlayAnimation(AvatarComponent.AnimationType.FallLoop);
                }
                #endregion
                #region Update
                public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);
                    // Past Z 0.5, the depth speed drops to 1.
                    if (player.position.Z > 0.5f)
                        player.movementVector.Z = 1;
                    player.PosRotScaleComponent.Rotation = new Vector3(0, MathHelper.PiOver2, 0);

                    // The screen goes black at the first threshold, and at the second the black is
                    // removed and the player respawns. The options are saved first when the best
                    // distance equals the current distance.
                    if (AfterOnce (2))
                        TheGame.Get.gameUI.uiComponent.PlayAnimationSet("showBlackScreen");

                    if (AfterOnce (2.5f))
                    {
                        TheGame.Get.gameUI.uiComponent.PlayAnimationSet("hideBlackScreen");
                        if (Level.Get.bestDistance == Level.Get.currentDistance)
                            TheGame.SaveOptions();
                        TheGame.Get.RespawnPlayer();
                    }
                    
                }
                #endregion
            }
            #endregion
            #region PlayingIntro
            public class StatePlayingIntro : PlayerState
            {
                #region Constructor
                public StatePlayingIntro(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion
                #region OnEnter
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                }
                #endregion
                #region OnLeave
                /// <summary>
                /// The speech group is hidden whenever the intro state is left, whatever state
                /// comes next.
                /// </summary>
                public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);

                    TheGame.Get.gameUI.speechGroup.IsHidden = true;
                }
                #endregion
                #region Update
                public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);
                    // With a zero threshold, the intro hands over to StateStanding and marks the
                    // level's intro as finished.
                    if (AfterOnce(0))
                    {
                        Shift(typeof(StateStanding));
                        Level.Get.introFinished = true;
                    }
                }
                #endregion
            }
            #endregion
            #region Congratulations
            /// <summary>
            /// Adds nothing to the base state.
            /// </summary>
            public class StateCongratulations : PlayerState
            {
                #region Constructor
                public StateCongratulations(PlayerStateMachine machine)
                    : base(machine)
                {
                }
                #endregion
            }
            #endregion
        }
    }
}
