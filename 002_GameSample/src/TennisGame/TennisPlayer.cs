/*
 * Drives a tennis player's skinned model with two animation controllers: the base controller
 * animates the whole body, and a second controller plays idle, serve and strike clips on the
 * spine, arms and head. Each Update moves the player in X and Z. Movement comes from a
 * controller's input or, when there is no controller, from following a delayed ball position, and
 * it is limited to the player's half of the court. PostUpdate places a racket model on the right
 * wrist of the upper-body pose. LoadContent must run before construction, and Serve and Strike
 * clear CanMove and CanSwing, which the class itself never sets back.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using IndieEngine.Components;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SgMotion;
using IndieEngine;
using SgMotion.Controllers;

namespace GameSample.TennisGame
{
    class TennisPlayer : GameObject
    {
        #region Public Enums

        /// <summary>
        /// Selects which of the six cached strike clips Strike plays, one clip per side and height.
        /// </summary>
        public enum StrikeType
        {
            RightHigh,
            LeftHigh,
            RightMiddle,
            LeftMiddle,
            RightLow,
            LeftLow
        }

        #endregion

        AnimationClip strikeRightMiddle;
        AnimationClip strikeRightLow;
        AnimationClip strikeRightHigh;
        AnimationClip strikeLeftMiddle;
        AnimationClip strikeLeftLow;
        AnimationClip strikeLeftHigh;
        AnimationClip idle;
        AnimationClip serveAnim;


        ModelComponent modelComponent;


        public PosRotScaleComponent PSRC { get { return psrc; } }

        /// <summary>
        /// These models are shared by every player and loaded once by LoadContent; the constructor
        /// reads them.
        /// </summary>
        static Model racketModel;
        static SgMotion.SkinnedModel girlModel;
        static SgMotion.SkinnedModel maleModel;


        public int Score{get;set;}
        public bool CanSwing { get; set; }
        public bool CanMove { get; set; }
        public bool CanMoveZOnly { get; set; }
        public bool IsOnTheOtherSide { get; set; }
        public Vector3 BallPosition { get; set; }
        public IndieEngine.Controller Controller { get; set; }
        /// <summary>
        /// Delay buffer for BallPosition that the AI reads from index 0. With length N, index 0
        /// holds the value from N-1 updates earlier, so length 1 gives the current value.
        /// </summary>
        Vector3[] ballPositionDelay = new Vector3[1];


        public static void LoadContent()
        {
            girlModel = TheGame.Get.Content.Load<SgMotion.SkinnedModel>("Characters/girl");
            maleModel = TheGame.Get.Content.Load<SgMotion.SkinnedModel>("Characters/guy/guy");

            racketModel = TheGame.Get.Content.Load<Model>("Items/racket/racket");


        }


        ModelComponent racketModelComponent;
        PosRotScaleComponent psrc;
        LegsControllerComponent legsController;
        AnimationController upperBodyAnimationController;



        public TennisPlayer(bool isFemale)
        {
            modelComponent = new ModelComponent(this, isFemale ? girlModel : maleModel);
            // Speed and orientation interpolation are set on the base controller at index 0 only.
            modelComponent.AnimationControllers[0].Speed = 3f;
            modelComponent.AnimationControllers[0].OrientationInterpolation = SgMotion.Controllers.InterpolationMode.Short;
            psrc = FindComponentByType<PosRotScaleComponent>();
            
            legsController = new LegsControllerComponent(this);

            // After the Add this controller sits at index 1. PostUpdate and GetLeftHandTransform
            // read bone transforms from index 1, so the order of the controllers matters.
            upperBodyAnimationController = new AnimationController(modelComponent.AnimatedModel.SkeletonBones);
            modelComponent.AnimationControllers.Add(upperBodyAnimationController);

            upperBodyAnimationController.AddControlledBone("body_bone_1");

            upperBodyAnimationController.RemoveFromControlledBonesList("body_bone_1");
            upperBodyAnimationController.AddControlledBone("body_bone_2");
            
            upperBodyAnimationController.AddControlledBone("left_hand_root");
            upperBodyAnimationController.AddControlledBone("left_hand_bone_1");
            upperBodyAnimationController.AddControlledBone("left_hand_bone_2");
            upperBodyAnimationController.AddControlledBone("left_wrist_bone");
            upperBodyAnimationController.AddControlledBone("left_wrist_root");
            

            upperBodyAnimationController.AddControlledBone("right_hand_root");
            upperBodyAnimationController.AddControlledBone("right_hand_bone_1");
            upperBodyAnimationController.AddControlledBone("right_hand_bone_2");
            upperBodyAnimationController.AddControlledBone("right_wrist_bone");
            upperBodyAnimationController.AddControlledBone("right_wrist_root");
            

            upperBodyAnimationController.AddControlledBone("head_root");
            upperBodyAnimationController.AddControlledBone("head_bone");


            upperBodyAnimationController.StartClip(modelComponent.AnimatedModel.AnimationClips["idle"]);
            upperBodyAnimationController.SetParentControllerHalfSkinnedBoneTransforms(modelComponent.AnimationControllers[0].GetHalfSkinnedBoneTransforms());
            upperBodyAnimationController.LoopEnabled = true;
            
            
             // The clips are cached once so that Update, Serve and Strike can switch between them
             // directly.
             strikeRightMiddle = modelComponent.AnimatedModel.AnimationClips["strike_right_middle"];
             strikeRightLow = modelComponent.AnimatedModel.AnimationClips["strike_right_low"];
             strikeRightHigh = modelComponent.AnimatedModel.AnimationClips["strike_right_high"];
             strikeLeftMiddle = modelComponent.AnimatedModel.AnimationClips["strike_left_middle"];
             strikeLeftLow = modelComponent.AnimatedModel.AnimationClips["strike_left_low"];
             strikeLeftHigh = modelComponent.AnimatedModel.AnimationClips["strike_left_high"];

             idle = modelComponent.AnimatedModel.AnimationClips["idle"];

             serveAnim = modelComponent.AnimatedModel.AnimationClips["serve"];

             GameObject racket = new GameObject();
             // Racket offset from the wrist bone. racket is never added to the scene hierarchy; the
             // racket is placed in PostUpdate instead.
             new PosRotScaleComponent(racket, new Vector3(-0.798f, 1.599f, -0.033f) + new Vector3(-0.020f, -0.007f, 0), Vector3.Zero, Vector3.One);
             // The racket component's own position offset is applied under the wrist transform
             // that PostUpdate passes in as its parent.
             racketModelComponent = new ModelComponent(racket, racketModel);
        }

        public override void PostUpdate()
        {
            base.PostUpdate();
            // The right wrist transform comes from the upper-body controller at index 1 and is
            // multiplied by the model's world matrix to give the wrist's world pose. That pose
            // then becomes the racket's parent.
            Matrix world = modelComponent.AnimationControllers[1].SkinnedBoneTransforms[modelComponent.AnimatedModel.SkeletonBones["right_wrist_bone"].Index];
            world *= modelComponent.SceneObject.World;
            
            racketModelComponent.SetParentTransform(world);
            racketModelComponent.CopyPosRotScaleToSceneObject();
        }

        public Matrix GetLeftHandTransform()
        {
            // Same composition as the racket in PostUpdate, but for the left wrist bone.
            Matrix world = modelComponent.AnimationControllers[1].SkinnedBoneTransforms[modelComponent.AnimatedModel.SkeletonBones["left_wrist_bone"].Index];
            world *= modelComponent.SceneObject.World;
            return world;
        }

        /// <summary>
        /// A fixed position that does not follow the animation; it is close to the racket offset
        /// with X negated.
        /// </summary>
        public Vector3 GetLeftHandPosBase() { return new Vector3(0.8100f, 1.5750f, -0.0300f); }


        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);

            // Shifts the buffer one slot toward index 0 before the newest ball position goes in
            // the last slot.
            for (int i = 1; i < ballPositionDelay.Length; i++)
			{
                ballPositionDelay[i - 1] = ballPositionDelay[i];
			}

            ballPositionDelay[ballPositionDelay.Length - 1] = BallPosition;

            // Near-side players are turned half a turn about Y every frame; far-side players keep
            // whatever rotation was set elsewhere.
            if (!IsOnTheOtherSide)
            {
                psrc.Rotation = new Vector3(0, MathHelper.Pi, 0);
            }

            //Animacion parte superior del cuerpo
            if (!upperBodyAnimationController.IsPlaying)
            {
                // When a non-looping strike or serve clip ends, the upper body snaps back to a
                // looping idle and Speed returns to 1, undoing the speed of 2 that Strike set.
                upperBodyAnimationController.CrossFade(idle,TimeSpan.FromMilliseconds(0));
                upperBodyAnimationController.LoopEnabled = true;
                upperBodyAnimationController.Speed = 1.0f;
            }

            Vector2 movement = Vector2.Zero;

            if (Controller != null)
            {
                // Human input. X is negated here for the far side and negated again just below, so
                // a far-side controller's X ends up as read; only the AI path is mirrored once.
                movement = Controller.getVector2((int)TheGame.Actions.Movement);
                if (IsOnTheOtherSide)
                {
                    movement.X = movement.X * -1;
                }
            }
            else
            {
                // Hysteresis: a player standing still waits until the ball is more than 1 unit
                // away in X, while a player already moving keeps moving until within 0.3. Example:
                // with the player at X = 5 and the ball at 4.5, a standing player stays, because 5
                // is not above 5.5, but a moving player gets X = 1, because 5 is above 4.8.
                float deadZone = 1;
                if(legsController.Move.X != 0)
                    deadZone = 0.3f;

                Vector3 ballPosition = ballPositionDelay[0];
                if (psrc.Position.X > ballPosition.X + deadZone)
                    movement.X = 1;
				
                if (psrc.Position.X < ballPosition.X - deadZone)
                    movement.X = -1;
            }

            if (IsOnTheOtherSide)
                movement.X = -movement.X;




            // Court bounds: |Z| up to FieldDepth and |X| up to FieldWidth; only movement that points
            // further out is cut.
            if(psrc.Position.Z > TennisGame.FieldDepth)
                movement.Y = Math.Max(movement.Y, 0);
            if (psrc.Position.Z < -TennisGame.FieldDepth)
                movement.Y = Math.Min(movement.Y, 0);

            if (psrc.Position.X > TennisGame.FieldWidth)
                movement.X = Math.Min(movement.X, 0);
            if (psrc.Position.X < -TennisGame.FieldWidth)
                movement.X = Math.Max(movement.X, 0);

            // Positive Y lowers Z, so these two checks keep a near-side player at Z of about 1 or
            // more and a far-side player at about -1 or less, with the net in between.
            if (psrc.Position.Z < 1 && !this.IsOnTheOtherSide)
                movement.Y = Math.Min(movement.Y, 0);
            if (psrc.Position.Z > -1 && this.IsOnTheOtherSide)
                movement.Y = Math.Max(movement.Y, 0);
                

            // CanMove false, which Serve sets, cancels all movement; CanMoveZOnly drops only the Y
            // input, which is the motion along Z.
            if (!CanMove)
                movement = Vector2.Zero;

            if (CanMoveZOnly)
                movement.Y = 0;

            // The legs receive the movement with X negated for the far side, while the position
            // update below uses the unmirrored value.
            legsController.Move = movement;

            if (IsOnTheOtherSide)
                legsController.Move *= new Vector2(-1, 1);

            // Full input moves 0.465 * 0.1 * 1.5 * 60 = 4.185 units per second. Z uses negated Y,
            // so positive Y moves the player toward smaller Z.
            psrc.Position += new Vector3(movement.X * 0.465f * 0.1f * 1.5f * 60 * timeSpan.TotalSecondsF(), 0, 0);
            psrc.Position += new Vector3(0, 0, movement.Y * -0.465f * 0.1f * 1.5f * 60 * timeSpan.TotalSecondsF());
        }

        /// <summary>
        /// Makes Serve one-shot; nothing in this class clears it.
        /// </summary>
        public bool Served;
        public void Serve()
        {
            if (!Served)
            {
                // The serve cross-fades in over 200 ms without looping; once it ends, Update falls
                // back to idle.
                upperBodyAnimationController.CrossFade(serveAnim, TimeSpan.FromMilliseconds(200));
                upperBodyAnimationController.LoopEnabled = false;
                Served = true;
               
                CanMove = false;
            }
        }

        public void Strike(StrikeType strikeType)
        {
            // A swing starts only when CanSwing is true and then clears it, so repeated calls do
            // nothing until it is set again.
            if (CanSwing)
            {
                AnimationClip strike = null;
                switch (strikeType)
                {
                    case StrikeType.RightHigh:
                        strike = strikeRightHigh;
                        break;
                    case StrikeType.RightMiddle:
                        strike = strikeRightMiddle;
                        break;
                    case StrikeType.RightLow:
                        strike = strikeRightLow;
                        break;
                    case StrikeType.LeftHigh:
                        strike = strikeLeftHigh;
                        break;
                    case StrikeType.LeftMiddle:
                        strike = strikeLeftMiddle;
                        break;
                    case StrikeType.LeftLow:
                        strike = strikeLeftLow;
                        break;
                }

                // The strike plays at speed 2 until Update's idle fallback resets the speed to 1.
                upperBodyAnimationController.CrossFade(strike,TimeSpan.FromMilliseconds(200));
                upperBodyAnimationController.LoopEnabled = false;
                upperBodyAnimationController.Speed = 2f;
                CanSwing = false;
            }
        }

    }
}
