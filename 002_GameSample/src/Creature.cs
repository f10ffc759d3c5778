/*
 * Holds the combat stats of one fighter and resolves a single attack between two of them. strike
 * rolls a hit and its damage from the attacker's base stats plus its temporary modifiers. The
 * target's getHit then scales that damage by the attacker's attackType, and setCurrentHP lowers
 * the target's hit points. The result goes to UICombat as a message and a sound, and the
 * controller vibrates when the Player is hit. The public modifier fields and the spellEffects
 * flags hold per-fight changes, which initCombat clears before each fight.
 */
using System;
using IndieEngine;
using IndieEngine.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GameSample
{
    public class Creature : RPGObject
    {
        #region ============================== DATA MEMBERS ==============================
        protected string name;
        /// <summary>
        /// accusative is the name used when this creature is the object of a message, as in "X
        /// damaged &lt;accusative&gt;".
        /// </summary>
        protected string accusative;
        protected int strength = 0, maxHP = 0, currentHP = 0;
        protected int attack = 0, defense = 0, agility = 0;
        protected int attackType;

        /// <summary>
        /// Temporary bonuses added to the base stats during a fight: strike reads strengthMod,
        /// attackMod and the target's defenseMod, and getTotalAgility reads agilityMod.
        /// </summary>
        public int strengthMod = 0, attackMod = 0, agilityMod = 0, defenseMod = 0, magicMod = 0;
        public bool[] spellEffects = new bool[4] { false, false, false, false };
        #endregion

        #region ============================== CONSTRUCTORS ==============================
        public Creature(int positionX_, int positionY_, Model model, int strength_, int maxHP_, int attack_, int defense_,
            int agility_, string name_, string accusative_, int attackType_) : base(positionX_, positionY_, model, true)
        {
            this.strength = strength_;
            this.maxHP = maxHP_;
            this.attack = attack_;
            this.defense = defense_;
            this.agility = agility_;
            this.name = name_;
            this.accusative = accusative_;
            this.attackType = attackType_;
            // A new creature starts at full health.
            this.currentHP = maxHP_;
        }
        #endregion

        #region ============================== COMBAT ====================================
        /// <summary>
        /// Scales the damage of an incoming blow: attackType 2 keeps three quarters, 0 keeps a
        /// quarter, and any other value passes through unchanged. Example: 8 damage of type 2
        /// becomes 24 / 4 = 6. Subclasses replace this table.
        /// </summary>
        public virtual int getHit(int damage, int attackType)
        {
            if (attackType == 2)
            {
                string message = "Weapon not effective, damage dealt to " + name + " reduced by 25%!";
                UICombat.Get.addMessage(message);
                damage *= 3;
                damage /= 4;
            }
            if (attackType == 0)
            {
                string message = "Weapon not effective, damage dealt to " + name + " reduced by 75%!";
                UICombat.Get.addMessage(message);
                damage /= 4;
            }
            return damage;
        }

        /// <summary>
        /// Strike!!!
        /// </summary>
        /// <param name="target"></param>
        public void strike(Creature target)
        {
            // A single roll from 0 to 99 decides both the hit and the damage. The hit chance in
            // percent is the attack's share of attack plus defense, modifiers included: attack 15
            // against defense 10 gives 100 * 15 / 25 = 60, so rolls 0 to 59 hit.
            int randomBonusPercent = CommonTools.Random.Next() % 100;
            if (randomBonusPercent < 100 * (attack + attackMod) /
                         ((attack + attackMod) + (target.defense + target.defenseMod))) // HIT????
            {
                // A lower roll deals more damage: strength 10 with roll 20 gives 10 * 80 / 100 =
                // 8, before the target's getHit scaling.
                int damage = (strength + strengthMod) * (100 - randomBonusPercent) / 100;
                damage = target.getHit(damage, attackType);
                // Goes through setCurrentHP so overrides see the change; hit points may fall below
                // zero here.
                target.setCurrentHP(target.getCurrentHP() - damage);

                string message = "";
                // Green text marks damage done to a monster; it is replaced by red when the Player
                // is the target.
                var c = new Microsoft.Xna.Framework.Color(166, 255, 151);

                if (target is Player)
                {
                    c = new Microsoft.Xna.Framework.Color(255, 150, 150);
                }

                if (target.currentHP > 0)
                {
                    message = name + " damaged ";
                    message += target.accusative;
                    message += " for " + damage;
                    message += " hit points! " + target.currentHP + " hit points left.";
                    UICombat.Get.addMessage(message, c);
                }
                else
                {
                    message = name + " damaged ";
                    message += target.accusative;
                    message += " for " + damage;
                    message += " hit points! " + target.name;
                    // Picks the verb form for the Player's name or for a monster's name.
                    message += target is Player ? " are defeated!" : " is defeated!";
                    UICombat.Get.addMessage(message, c);
                }

                if (target is Player)
                {
                    InputModule.Get.MainController.SetVibration(0.7f);
                }

                SoundModule.Get.playSingleSound(TheGame.soundHit, 1f);
            }
            else
            {
                string message = name + " missed!";
                UICombat.Get.addMessage(message);

                SoundModule.Get.playSingleSound(TheGame.soundMiss, 1f);
            }
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
        }

        /// <summary>
        /// Zur Initalisierung für den nächsten Kampf
        /// </summary>
        public virtual void initCombat()
        {
            // Clears the per-fight state so that no spell effect or modifier carries over from the
            // previous fight.
            for (int i = 0; i < spellEffects.Length; ++i)
            {
                spellEffects[i] = false;
            }
            strengthMod = attackMod = agilityMod = defenseMod = magicMod = 0;
        }

        public string getName() { return name; }
        public string getAccusative() { return accusative; }
        public int getStrength() { return strength; }
        public int getMaxHP() { return maxHP; }
        public int getCurrentHP() { return currentHP; }
        public int getAttack() { return attack; }
        public int getDefense() { return defense; }
        public int getAgility() { return agility; }
        /// <summary>
        /// Agility is the only stat with a getter that adds its modifier.
        /// </summary>
        public int getTotalAgility() { return agility + agilityMod; }
        public int getAttackType() { return attackType; }

        public void setStrength(int newStrength) { strength = newStrength; }
        public virtual void setCurrentHP(int newCurrentHP) { currentHP = newCurrentHP; }
        public void setMaxHP(int newMaxHP) { maxHP = newMaxHP; }
        public void setAttack(int newAttack) { attack = newAttack; }
        public void setDefense(int newDefense) { defense = newDefense; }
        public void setAgility(int newAgility) { agility = newAgility; }
        public void setAttackType(int newAttackType) { attackType = newAttackType; }
        #endregion
    }
}
