/*
 * A weapon pickup that chooses one of four weapon types with equal chance and shows that weapon's
 * model. When collected, a weapon the player already has gains one power level, capped at 2, and
 * becomes the selected weapon. Otherwise a weapon is created by id for the machine gun,
 * flamethrower and rocket launcher types, given the player as owner, appended to the player's list
 * and selected.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine;
using SynapseGaming.LightingSystem.Rendering;

namespace GameSample.Zombies
{
    class WeaponItem : Item
    {
        /// <summary>
        /// The weapon type enum value stored as an int, which is the ID passed to FindWeaponByID
        /// and createWeaponById.
        /// </summary>
        private int type;

        public static void loadContent()
        {
        }

        public WeaponItem()
        {
            float random = CommonTools.Random.randomFloat();
            // Splits the random value into quarter bands: below 0.25 shotgun, then machine gun,
            // then rocket launcher, then flamethrower.
            if (random < 0.25f)
                type = (int)GameData.WeaponTypes.SHOTGUN;
            else if (random < 0.50f)
                type = (int)GameData.WeaponTypes.MACHINEGUN;
            else if (random < 0.75f)
                type = (int)GameData.WeaponTypes.ROCKET_LAUNCHER;
            else
                type = (int)GameData.WeaponTypes.FLAMETHROWER;

            // Uses each weapon class's static model, which must be loaded before construction;
            // exactly one branch matches, which fits setModel's single-call assertion.
            if (type == (int)GameData.WeaponTypes.SHOTGUN)
                setModel(Shotgun.weaponModel);
            if (type == (int)GameData.WeaponTypes.MACHINEGUN)
                setModel(Minigun.weaponModel);
            if (type == (int)GameData.WeaponTypes.ROCKET_LAUNCHER)
                setModel(RocketLauncher.weaponModel);
            if (type == (int)GameData.WeaponTypes.FLAMETHROWER)
                setModel(Flamethrower.weaponModel);
        }

        public override void collect(Player collectingPlayer)
        {
            // Removes the pickup's scene object before the reward is applied.
            base.collect(collectingPlayer);

            // FindWeaponByID returns -1 when the player does not own the type, and otherwise the
            // weapon's index.
            if (collectingPlayer.FindWeaponByID(type) != -1)
            {
                Weapon ownedWeapon = collectingPlayer.weapons[collectingPlayer.FindWeaponByID(type)];
                ownedWeapon.powerLevel++;
                // Power goes from 1 to 2, and from 2 to 3, which is clamped back to 2.
                if (ownedWeapon.powerLevel > 2)
                    ownedWeapon.powerLevel = 2;
                collectingPlayer.changeWeapon(collectingPlayer.FindWeaponByID(type));
            }
            else
            {
                Weapon weapon = null;
                if (type == (int)GameData.WeaponTypes.MACHINEGUN)
                    weapon = Weapon.createWeaponById((int)GameData.WeaponTypes.MACHINEGUN);
                if (type == (int)GameData.WeaponTypes.FLAMETHROWER)
                    weapon = Weapon.createWeaponById((int)GameData.WeaponTypes.FLAMETHROWER);
                if (type == (int)GameData.WeaponTypes.ROCKET_LAUNCHER)
                    weapon = Weapon.createWeaponById((int)GameData.WeaponTypes.ROCKET_LAUNCHER);

                collectingPlayer.weapons.Add(weapon);
                weapon.Owner = collectingPlayer;
                // The new weapon was appended, so it sits at the last index.
                collectingPlayer.changeWeapon(collectingPlayer.weapons.Count - 1);
            }
        }
    }
}
