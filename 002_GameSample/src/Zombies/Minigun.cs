/*
 * Defines a rapid-fire weapon that fires fast bullets with muzzle flash, smoke and a continuous
 * shooting sound. loadContent must run before construction, because the constructor and
 * MinigunBullet read its static model and sound. shoot fires extra rounds at higher power levels
 * and advances a rotation value while ammo remains.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine;
using Microsoft.Xna.Framework;

namespace GameSample.Zombies
{
    public class Minigun : ShootingWeapon
    {
        private float minigunRotation;

        public static Model weaponModel;
        private static Model bulletModel;
        static SoundEffect thisShootSound;

        public Minigun()
            : base()
        {
            ammoPerShoot = 0.03f;
            cooldownTime = 0.04f;
            reloadTime = 2f;
            setModel(weaponModel);
            Accuracy = 0.25f;
            shootFlashEnabled = true;
            shootFlashSize = 0.75f;
            smokeOnShootSize = 0.75f;
            doCreateSmokeOnShoot = true;
            effectiveRange = 9f;
            shootSound = thisShootSound;
            IsShootSoundContinuous = true;
            createExpectedBullets(60);
        }

        public static void loadContent()
        {
            weaponModel = TheGame.Get.Content.Load<Model>("Items/Weapons/Minigun");
            bulletModel = TheGame.Get.Content.Load<Model>("Items/Weapons/Pistol_bullet3");
            thisShootSound = TheGame.Get.Content.Load<SoundEffect>("Items/Weapons/Minigun_shoot");
        }

        /// <summary>
        /// Level 1 fires two rounds per call at half the base ammo cost of 0.03. Level 2 fires
        /// three rounds at a third of that cost. Other levels fire one round.
        /// </summary>
        public override void shoot()
        {
            if (powerLevel == 1)
            {
                ammoPerShoot = 0.015f;
                base.shoot();
            }
            if (powerLevel == 2)
            {
                ammoPerShoot = 0.01f;
                base.shoot();
                base.shoot();
            }
            base.shoot();
            // The rotation value advances only while ammo is left.
            if (ammoLeft > 0)
            {
                minigunRotation += 0.6f;
            }
        }

        public override ShootingWeapon.Bullet createBullet()
        {
            return new MinigunBullet();
        }

        class MinigunBullet : Bullet
        {

            /// <summary>
            /// Fast bullets that are removed on their first hit and drawn with the shared bullet
            /// model.
            /// </summary>
            public MinigunBullet()
                : base()
            {
                speed = 110f;
                strikeForce = 0.4f;
                damage = 0.15f;
                RemoveOnHit = true;
                setModel(bulletModel);
                UpdateSteps = 3;
                this.MotionSwingComponent.BaseAlpha = 100;
                this.MotionSwingComponent.SwingRemoveTime = 0.8f;
            }

        }
    }
}
