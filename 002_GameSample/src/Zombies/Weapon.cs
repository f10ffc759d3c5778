/*
 * Base for all weapons plus a static catalog of weapon descriptions. LoadContent() fills the
 * catalog, which getWeaponsByType, getDescriptionById and nextWeapon then read, so it must run
 * first. createWeaponById builds the concrete weapon for an id. An instance gets its model once
 * through setModel, and PostUpdate moves it each frame to its owner's handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine;
using IndieEngine.Components;
using System.Diagnostics;

namespace GameSample.Zombies
{
	public abstract class Weapon : GameObject
	{
        /// <summary>
        /// These ids match the ids given to the catalog entries in LoadContent().
        /// </summary>
        public const int Flamethrower = 3;
        public const int Laser = 4;
        public const int Minigun = 5;
        public const int RocketLauncher = 6;
        public const int Shotgun = 7;
        public const int SniperRifle = 8;
        public const int TeslaCoil = 9;
        public const int Pistol = 11;
        public const int Uzi = 14;

        /// <summary>
        /// Catalog entry: display name, which may hold line breaks, weapon id, and slot type.
        /// </summary>
        public struct WeaponDescription
        {
            public string name;
            public int id;
            public Weapon.Type type;

            public WeaponDescription(string name, int id, Weapon.Type type)
            {
                this.name = name;
                this.id = id;
                this.type = type;
            }
        }

		public enum Type
		{
			Primary,
			Secondary,
			Melee
		}

        private IWeaponHandler owner;
        private Vector2 pivotPosition;
        private float accuracy;
        private bool rotateOnTargeting;
        protected float effectiveRange;
        private int id;

        private static List<WeaponDescription> weaponsDescriptions;

        public PosRotScaleComponent posRotScaleComponent;
        public ModelComponent modelComponent;
        public int powerLevel;

        public float EffectiveRange { get { return effectiveRange; } set { effectiveRange = value; } }

        public abstract void shoot();

        public abstract void ammoCollected();
        
        public abstract float getAmmoBarValue();

        public Weapon()
        {
            RotateOnTargeting = true;
        }

        public IWeaponHandler Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        private static List<WeaponDescription> weaponsByTypeResult = new List<WeaponDescription>();

        /// <summary>
        /// Returns a new list of the entries of the given type in catalog order; isStoryMode is not
        /// used in the filter.
        /// </summary>
        public static List<WeaponDescription> getWeaponsByType(Type type, bool isStoryMode)
        {
            weaponsByTypeResult = new List<WeaponDescription>(weaponsDescriptions.FindAll(delegate(WeaponDescription description)
               {
                   return description.type == type;
               }
                ));

            return weaponsByTypeResult;
        }

        public int getWeaponId()
        {
            return id;
        }

        public static WeaponDescription getDescriptionById(int id)
        {
            // LINQ First throws InvalidOperationException when no entry has the id.
            return weaponsDescriptions.First(new Func<WeaponDescription, bool>(delegate(WeaponDescription description)
            {
                return description.id == id;
            }
            ));
        }

        /// <summary>
        /// Steps through the weapons of the same type as id, wrapping at both ends: from Dynamite,
        /// the first Primary entry, direction -1 gives Tesla Coil, the ninth.
        /// </summary>
        public static int nextWeapon(int id, int direction, bool isStoryMode)
        {
            List<WeaponDescription> list = getWeaponsByType(getDescriptionById(id).type, isStoryMode);
            int i;
            // Terminates because the list is filtered by id's own type, so it contains id.
            for (i = 0; list[i].id != id; i++) ;
            return list[CommonTools.positiveMod(i + direction, list.Count)].id;
        }

        /// <summary>
        /// Builds the concrete weapon for an id; only ids 3, 5, 6 and 7 have a case.
        /// </summary>
        public static Weapon createWeaponById(int id)
        {
            Weapon value = null;
            switch (id) {
                case 3:
                    value = new Flamethrower();
                    break;
                case 5:
                    value = new Minigun();
                    break;
                case 6:
                    value = new RocketLauncher();
                    break;
                case 7:
                    value = new Shotgun();
                    break;
            }
            Trace.Assert(value != null, "Incorrect weapon ID");
            value.id = id;

            return value;
        }

        public virtual Vector3 getOutPosition()
        {
            return Vector3.Zero;
        }

        public virtual void setModel(Model model)
        {
            // A weapon may get its model only once.
            Trace.Assert(modelComponent == null);
            modelComponent = new ModelComponent(this, model);
            posRotScaleComponent = FindComponentByType<PosRotScaleComponent>();

            ModelBone pivotBone;
            if (model.Bones.TryGetValue("PIVOT", out pivotBone))
            {
                Matrix[] transforms = new Matrix[model.Bones.Count];
                model.CopyBoneTransformsTo(transforms);
                // M41 and M42 are the X and Y translation of the PIVOT bone's transform.
                PivotPosition = new Vector2(transforms[pivotBone.Index].M41, transforms[pivotBone.Index].M42); 
            }
        }

        public Vector2 PivotPosition
        {
            get { return pivotPosition; }
            set { pivotPosition = value; }
        }

        public virtual void setActive()
        {
            modelComponent.SceneObject.Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.RenderedAndCastShadows;
        }

        public virtual void setInactive()
        {
            modelComponent.SceneObject.Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.None;
        }

        /// <summary>
        /// Fills the catalog in a fixed order that getWeaponsByType and nextWeapon keep; each id
        /// appears once.
        /// </summary>
        public static void LoadContent()
        {
            weaponsDescriptions = new List<WeaponDescription>();
            weaponsDescriptions.Add(new WeaponDescription("Dynamite", 2, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Flame Thrower", Flamethrower, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Laser", Laser, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Minigun", Minigun, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Grenade", 1, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Rocket Launcher", RocketLauncher, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Shotgun", Shotgun, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Sniper\nRifle", SniperRifle, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Tesla\nCoil", TeslaCoil, Type.Primary));
            weaponsDescriptions.Add(new WeaponDescription("Crossbow", 10, Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Pistol", Pistol, Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Shuriken", 12, Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Throwing\nKnife", 13, Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Uzi", Uzi, Type.Secondary));
            weaponsDescriptions.Add(new WeaponDescription("Battlehammer", 15, Type.Melee));
            weaponsDescriptions.Add(new WeaponDescription("Katana", 16, Type.Melee));
            weaponsDescriptions.Add(new WeaponDescription("Knife", 17, Type.Melee));
            weaponsDescriptions.Add(new WeaponDescription("Spear", 18, Type.Melee));
            weaponsDescriptions.Add(new WeaponDescription("Sword", 19, Type.Melee));
        }

        public Vector2 Position { get; set; }
        public float ZPosition { get; set; }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            float elapsedSeconds = gameTime.ElapsedSeconds();
        }

        /// <summary>
        /// Places the weapon at the owner's handle each frame: the handle offset turns about Y by
        /// PI/2 minus the owner's rotation and is added to the owner's position, so a rotation of
        /// PI/2 leaves it unturned.
        /// </summary>
        public override void PostUpdate()
        {
            base.PostUpdate();
            Matrix rotationMatrix = Matrix.CreateRotationY(- Owner.Rotation + MathHelper.PiOver2);
            // Casts Owner to Player, so only weapons owned by a Player can be positioned here.
            Vector3 position = ((Player)Owner).posRotScaleComponent.Position + Vector3.Transform(Owner.CurrentWeaponHandlePosition, rotationMatrix);
            // The 3D Y axis is height: X and Z form the 2D position and Y becomes ZPosition.
            Position = new Vector2(position.X, position.Z);
            ZPosition = position.Y;
            posRotScaleComponent.Position = position;
            posRotScaleComponent.Rotation = new Vector3(-MathHelper.PiOver2, -Owner.Rotation + 0, 0);
        }

        public float Accuracy
        {
            get { return accuracy; }
            set { accuracy = value; }
        }

        public bool RotateOnTargeting
        {
            get { return rotateOnTargeting; }
            set { rotateOnTargeting = value; }
        }
	}
}
