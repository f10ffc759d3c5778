/*
 * Drives the player character: it picks a male or female skinned model, layers an upper-body
 * animation controller over the arm and head bones, and starts with one weapon. Each Update reads
 * movement and aim vectors from the assigned Controller and applies a 0.2 dead zone. It then sets
 * MovementVector, blends Rotation toward the aim or movement direction, places the weapon handle
 * for the current weapon type and fires that weapon. animate chooses idle or a running clip from
 * the angle between movement and facing. The static loadContent must run before any Player is
 * constructed, and Controller must be set before Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine;
using Microsoft.Xna.Framework.Audio;
using IndieEngine.Box2D;
using JigLibX.Collision;
using JigLibX.Geometry;
using SgMotion;
using SgMotion.Controllers;
using IndieEngine.SceneManaging;

namespace GameSample.Zombies 
{
	public class Player : Character, IWeaponHandler
	{
		public const float CameraDistance = 10.0f;
		public const float CrosshairDistance = 2.0f;

        /// <summary>
        /// Handle position in model space, recomputed on every Update from the weapon type plus the
        /// current height of the body bone.
        /// </summary>
        private Microsoft.Xna.Framework.Vector3 currentWeaponHandlePosition;
        public Microsoft.Xna.Framework.Vector3 CurrentWeaponHandlePosition
        {
            get { return currentWeaponHandlePosition; }
            set { currentWeaponHandlePosition = value; }
        }

		/// <summary>
		/// Turn rate for weaponAngle in radians per second, equal to 200 degrees.
		/// </summary>
		private float targetingSpeed = 3.4906585f;
        private float reloadingSpeed = 3.0f;

        public float ReloadingSpeed
        {
            get { return reloadingSpeed; }
            set { reloadingSpeed = value; }
        }

		private bool inputDisabled;
        public bool InputDisabled
        {
            get { return inputDisabled; }
            set { inputDisabled = value; }
        }

        private AnimationController upperBodyAnimationController;

		private static SoundEffect hitSound;

        private static SkinnedModel maleModel;
        private static SkinnedModel femaleModel;

		private GameObject crosshair;

		private Dictionary<Weapon.Type, Vector3> weaponsHandlePositions = new Dictionary<Weapon.Type, Vector3>();

		public List<Weapon> weapons = new List<Weapon>();
        private float weaponAngle;
        private Controller controller;
        /// <summary>
        /// Index into weapons; changeWeapon and every accessor use it without a range check, so it
        /// must stay within the list.
        /// </summary>
        private int currentWeapon;

		public Player (bool isFemale)
		{
			crosshair = new GameObject();
			
			currentWeapon = 0;

			lifePoints = 4;

            if (isFemale)
                setAnimatedModel(femaleModel);
            else
                setAnimatedModel(maleModel);
			
			// The upper-body controller joins the model's controller list and receives controller
			// 0's bone transforms as its parent, so its bones play their own clip on top of the
			// base animation.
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

			// Weapon id 7 is the starting weapon, and it gets this player as owner, just as
			// addWeapon sets the owner for later weapons.
			weapons.Add(Weapon.createWeaponById(7));
			weapons[0].Owner = this;
		}
        public static void loadContent() 
        {
            hitSound = TheGame.Get.Content.Load<SoundEffect>("Characters/hit");

            maleModel = TheGame.Get.Content.Load<SkinnedModel>("Characters/guy/guy");
            femaleModel = TheGame.Get.Content.Load<SkinnedModel>("Characters/girl");
		}

        private void target(float time)
        {
            if (!inputDisabled)
            {
                Vector2 targetingVector =  Vector2.Zero;

                if (targetingVector.Length() > 0.2f)
                {
                    float previousAngle = weaponAngle;

                    targetingVector.Normalize();

                    targetingVector.X = Math.Abs(targetingVector.X);

                    float targetAngle = targetingVector.angleFrom();
                    float signum = weaponAngle < targetAngle ? 1.0f : -1.0f;

                    weaponAngle += signum * targetingSpeed * time;
                    
                    if ((weaponAngle - targetAngle) * (previousAngle - targetAngle) <= 0.0f)
                        weaponAngle = targetAngle;
                }
            }

            // Whatever happens above, weaponAngle ends clamped to the range [-π/2, π/2].
            weaponAngle = Math.Min(weaponAngle, MathHelper.PiOver2);
            weaponAngle = Math.Max(weaponAngle, -MathHelper.PiOver2);
        }

		public Vector2 getShootDirection()
		{
			return getShootDirection(true);
		}
		/// <summary>
		/// The spread is a random offset centred by subtracting 0.5 and scaled by the current
		/// weapon's accuracy; with affectedByAccuracy false the angle is exactly Rotation. The unit
		/// X vector rotated by that angle is the result.
		/// </summary>
		public Vector2 getShootDirection(bool affectedByAccuracy)
		{
            float angle = Rotation + (CommonTools.Random.randomFloat() - 0.5f) *
				((!affectedByAccuracy) ? 0 : getCurrentWeaponAccuracy());

			return Vector2.Transform(new Vector2(1, 0), Matrix.CreateRotationZ(angle));
		}
		public float getShootAngle()
		{
			return Rotation;
		}

        public float WeaponAngle
        {
            get { return weaponAngle; }
            set { weaponAngle = value; }
        }

        public Controller Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        public override void animate()
        {
            base.animate();

            // Idle plays on the base controller only when the player stands still and is alive.
            if (MovementVector == Vector2.Zero && !IsDead)
                blendToAnimation(modelComponent.AnimationControllers[0], "idle", 0.3f, true);

            if (isWalking)
            {
                float movementAngle = MovementVector.angleFrom();

                // Movement more than 135° from the facing plays run_backward, and less than 45°
                // plays run_forward; anything in between, e.g. 100°, picks a strafe clip.
                if (movementAngle.angleDistance(Rotation) > MathHelper.Pi - MathHelper.PiOver4)
                    blendToAnimation(modelComponent.AnimationControllers[0], "run_backward", 0.25f, true, 2.0f);
                else if (movementAngle.angleDistance(Rotation) < MathHelper.PiOver4)
                    blendToAnimation(modelComponent.AnimationControllers[0], "run_forward", 0.25f, true, 2.0f);
                else
                {
                    // The angle 90° past the movement direction decides the side: if the facing is
                    // within 90° of it, run_left plays, otherwise run_right.
                    float leftAngle = movementAngle + MathHelper.Pi / 2.0f;

                    CommonTools.normalizeAngle(ref leftAngle);

                    if (leftAngle.angleDistance(Rotation) < MathHelper.PiOver2)
                        blendToAnimation(modelComponent.AnimationControllers[0], "run_left", 0.25f, true, 2.0f);
                    else
                        blendToAnimation(modelComponent.AnimationControllers[0], "run_right", 0.25f, true, 2.0f);
                }
            }
        }

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			float time = gameTime.ElapsedSeconds();

            // A dead player still runs the base update but skips input, aiming and shooting.
            if (IsDead)
                return;

            float speedFactor = 2.0f;

            // Default handle position, overwritten below by the branch for the weapon type; the
            // rocket launcher sits 0.1 lower than the other non-shotgun weapons.
            currentWeaponHandlePosition = new Vector3(-0.19f, 1.58f, 0.32f);

            if (weapons[currentWeapon] is Shotgun)
            {
                blendToAnimation(upperBodyAnimationController, "shotgun", 0.05f);

                currentWeaponHandlePosition = new Vector3(-0.19f, 1.58f, 0.32f);
            }
            else
            {
                blendToAnimation(upperBodyAnimationController, "weapon", 0.05f);

                currentWeaponHandlePosition = new Vector3(-0.145f, 1.44f, 0.2f);

                if (weapons[currentWeapon] is RocketLauncher)
                    currentWeaponHandlePosition = new Vector3(-0.145f, 1.34f, 0.2f);

			}

            // The origin of body_bone_1 under controller 1's skinned transforms gives that bone's
            // current height, which is added so the handle follows the body's motion.
            Vector3 bodyBone1Position = Vector3.Transform(Vector3.Zero,
                modelComponent.AnimationControllers[1].SkinnedBoneTransforms[modelComponent.AnimatedModel.SkeletonBones["body_bone_1"].Index]);

            currentWeaponHandlePosition.Y += bodyBone1Position.Y;

			// Movement
            Vector2 movementVector = Controller.getVector2(11);

            // The vertical axis is inverted before use, both here and for the aim input.
            movementVector.Y *= -1;

			// A dead zone of 0.2 ignores small input; above it the vector is scaled by 1.4 *
			// speedFactor = 2.8, so an input of length 1 gives a movement vector of length 2.8.
			if (movementVector.Length() > 0.2f)
			{
				MovementVector = movementVector * 1.4f * speedFactor;
			}
			else
			{
				MovementVector = Vector2.Zero;
			}

			// Target
			Vector2 targetingVector = controller.getVector2(14);

            targetingVector.Y *= -1;

            if (targetingVector != Vector2.Zero)
				target(time);

			// The facing turns toward the aim direction while aiming, otherwise toward the walking
			// direction, with a blend rate of time * 9; with neither input it keeps its value.
			if (targetingVector.Length() > 0.2f)
                Rotation = Rotation.blendToAngle(targetingVector.angleFrom(), time * 9);
            else if (MovementVector != Vector2.Zero)
                Rotation = Rotation.blendToAngle(MovementVector.angleFrom(), time * 9);
			
			// Converts the 2D facing angle into the model's yaw by negating it and adding π/2.
			posRotScaleComponent.Rotation = new Vector3(0.0f, -Rotation + (float)Math.PI / 2.0f, 0.0f);

			// Shooting

			Weapon weapon = weapons[currentWeapon];

			// On Xbox, pushing the aim input past the dead zone fires; elsewhere the bool input
			// fires. shoot is called on every frame while this condition holds.
			if ((targetingVector.Length() > 0.2f && PlatformModule.IsXbox)
				|| (controller.getBool(10) && !PlatformModule.IsXbox))
            {
                weapon.shoot();
            }
		}

		private void drawCrosshair()
		{
		}

		public void secondDraw()
		{
		}

		public override void getHit(float damage, Vector3 hitDirection, Vector3 hitPosition)
		{
			base.getHit(damage, hitDirection, hitPosition);

			if (!IsDead)
			{
				// The sound plays only when lastHitSoundTime exceeds 0.15, which then resets it;
				// volume is damage / 0.1 capped at 1, so 0.05 damage plays at 0.5.
				if (damage > 0 && lastHitSoundTime > 0.15f)
				{
					SoundModule.Get.playSingleSound(hitSound, Math.Min(1.0f, damage / 0.1f));

					lastHitSoundTime = 0;
				}

				// Vibration rises linearly from 0.25 at zero damage to 1.0 at 0.5 damage or more;
				// for example, 0.25 damage gives 0.625.
				Controller.SetVibration(0.25f + .75f*(Math.Min(damage, 0.5f) / 0.5f));
			}
		}

        public void addWeapon(Weapon weapon)
        {
            weapon.Owner = this;

            weapons.Add(weapon);
        }

        /// <summary>
        /// Choosing the current index does nothing; otherwise the old weapon is deactivated before
        /// the new one is activated.
        /// </summary>
        public void changeWeapon(int newWeapon)
        {
            if (newWeapon != currentWeapon)
            {
                weapons[currentWeapon].setInactive();

                currentWeapon = newWeapon;

                weapons[newWeapon].setActive();
            }
        }

        public float AmmoBarValue
        {
            get { return weapons[currentWeapon].getAmmoBarValue(); }
        }

        public override void die()
        {
            base.die();

            // The weapon is deactivated before the non-looping death clip crossfades in over 200
            // ms on controller 1.
            if (weapons != null && weapons.Count > 0)
                weapons[currentWeapon].setInactive();

			modelComponent.AnimationControllers[1].CrossFade(modelComponent.AnimatedModel.AnimationClips["die"], new TimeSpan(0, 0, 0, 0, 200));
            modelComponent.AnimationControllers[1].LoopEnabled = false;
        }

		public float getCurrentWeaponAccuracy()
		{
			return weapons[currentWeapon].Accuracy;
		}

		public Weapon getCurrentWeapon() 
		{
			return weapons[currentWeapon];
		}
		/// <summary>
		/// Blends the base controller to idle almost at once and refills every weapon through
		/// ammoCollected.
		/// </summary>
		public override void respawn()
		{
			base.respawn();

			blendToAnimation(modelComponent.AnimationControllers[0], "idle", 0.01f);

            foreach (Weapon weapon in weapons)
                weapon.ammoCollected();
		}

        public float ScreenVisibility
        {
            get { return 1.0f; }
        }

		/// <summary>
		/// Linear search that returns the first index whose weapon id matches, or -1 when none
		/// does.
		/// </summary>
		public int FindWeaponByID(int id)
		{
			for (int i = 0; i < weapons.Count; ++i)
				if (weapons[i].getWeaponId() == id)
					return i;

				return -1;
		}
	}
}
