/*
 * Fires a spread of pooled pellets on each shot. The constructor sets the weapon's stats and asks
 * the base class for 20 bullets. createBullet supplies ShotgunBullet as the bullet type. shoot
 * raises the pellet count and Accuracy by powerLevel, spends ammo and starts the cooldown. It then
 * reuses a pooled bullet for every pellet. loadContent has to run first, because the constructor
 * and ShotgunBullet read its static model and sound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using IndieEngine.Components;
using IndieEngine;
using TheGame;

namespace GameSample.Zombies
{
    public class Shotgun : ShootingWeapon
    {
        static SoundEffect thisShootSound;
        public static Model weaponModel;
        static Model bulletModel;
        /// <summary>
        /// This is the pellet count at power level 0. shoot raises it, and nothing here lowers it
        /// again.
        /// </summary>
        int numBullets = 8;
        ShootingWeapon.Bullet[] bullets = new Bullet[24];

        public Shotgun()
            : base()
        {
            this.ammoPerShoot = 0.5f;
            this.cooldownTime = .5f;
            this.Accuracy = .35f;
            this.reloadTime = 2.4f;
            this.setModel(weaponModel);
            this.shootFlashEnabled = true;
            this.shootFlashSize = .5f;
            this.doCreateSmokeOnShoot = true;
            this.smokeOnShootSize = 4f;
            this.effectiveRange = 6f;
            this.shootSound = thisShootSound;
            createExpectedBullets(20);
        }

        public override void shoot()
        {
            // Level 1 gives 16 pellets and level 2 gives 24. The new values stay on the field
            // after the shot.
            if (powerLevel == 1)
            {
                numBullets = 16;
                Accuracy = .55f;
            }
            if (powerLevel == 2)
            {
                numBullets = 24;
                Accuracy = .75f;
            }
            // At 0.5 ammo per shot, one unit of ammoLeft pays for two shots.
            if (ammoLeft > 0 && cooldown <= 0)
            {
                ammoLeft -= ammoPerShoot;
                cooldown = cooldownTime;
                playShootSound();

                for (int i = 0; i < numBullets; i++)
                {
                    // The array is not filled here, so this starts as null. The first bullet in
                    // bulletsList marked for removal is reconstructed, and if none is marked, a
                    // random pooled bullet is taken.
                    Bullet bullet = bullets[0];
                    foreach (Bullet bul in bulletsList)
                    {
                        if (bul.MarkedForRemove)
                        {
                            bullet = bul;
                            bullet.construct();
                            break;
                        }
                    }
                    if (bullet == null)
                    {
                        int j = CommonTools.Random.Next() % bulletsList.Count;
                        bullet = bulletsList[j];
                        bullet.construct();
                    }
                    setPositionOnShoot(bullet);
                    bullet.shoot(Owner);
                    // Each pellet's speed is multiplied by 0.7 plus 0.3 times randomFloat, which
                    // spreads the pellets along their path.
                    bullet.MovementVector *= (CommonTools.Random.randomFloat() * .3f) + .7f;
                }

                didShoot = true;
                createShootFlash();
                createSmokeOnShoot();
            }
        }

        public static void loadContent()
        {
            weaponModel = TheGame.Get.Content.Load<Model>("Items/Weapons/Shotgun");
            bulletModel = TheGame.Get.Content.Load<Model>("Items/Weapons/pistol_bullet3");
            thisShootSound = TheGame.Get.Content.Load<SoundEffect>("Items/Weapons/Shotgun_shoot");
        }

        public override ShootingWeapon.Bullet createBullet()
        {
            return new ShotgunBullet();
        }

        /// <summary>
        /// Each pellet is weak, so damage comes from the count. For example, 24 pellets at 0.15
        /// each deal 3.6 in total if all of them hit.
        /// </summary>
        class ShotgunBullet : Bullet
        {
            public ShotgunBullet()
                : base()
            {
                this.speed = 40f;
                this.strikeForce = 8f;
                this.damage = 0.15f;
                this.RemoveOnHit = true;
                this.setModel(bulletModel);
                this.MotionSwingComponent.BaseAlpha = 30;
                this.MotionSwingComponent.SwingRemoveTime = 1.8f;
                this.UseMovingPointCollision = true;
            }
        }
    }
}
