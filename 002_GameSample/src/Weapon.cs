/*
 * Weapon that adds attack and damage modifiers to the player while wielded and sets the player's
 * attack type. use toggles wielding in slot 3, first unwielding any other wielded weapon. The
 * modifiers, type and wielded flag are saved and loaded through the Item XML hooks.
 */
using System.Xml.Linq;
using IndieEngine;
using TheGame;

namespace GameSample
{
    public class Weapon : Item
    {
        private int damageModifier;
        private int attackModifier;
        /// <summary>
        /// Given to the player as the attack type while wielded; Item.createRandom passes 1, 2 or
        /// 10.
        /// </summary>
        public int damageType;
        /// <summary>
        /// True while the bonuses are applied. Unwielding subtracts exactly what wielding added, so
        /// this flag must match the player's stats.
        /// </summary>
        private bool used;

        //damageType=1 - sword; =2 - hammer
        public Weapon(string name_, int damageModifier_, int attackModifier_, int damageType_)
            : base(name_)
        {
            damageModifier = damageModifier_;
            attackModifier = attackModifier_;
            damageType = damageType_;
            used = false;
        }

        public override int use(Player player)
        {
            if(used)
            {
                player.setAttack(player.getAttack() - attackModifier);
                player.setStrength(player.getStrength() - damageModifier);
                // Unwielding sets attack type 0 and frees slot 3, the value of Item.rightHand.
                player.setAttackType(0);
                used = false;
                player.setLocation(3, false);
            }
            else
            {
                // Unlike Armour, this loop matches any wielded weapon rather than a particular
                // slot. Each match is unwielded through the branch above before the new bonuses
                // apply.
                if (player.getLocation(3) == true)
                {
                    foreach (Item item in player.items)
                    {
                        if (item is Weapon && item.getUsed())
                        {
                            item.use(player);
                        }
                    }
                }
                player.setAttack(player.getAttack() + attackModifier);
                player.setStrength(player.getStrength() + damageModifier);
                player.setAttackType(damageType);
                used = true;
                player.setLocation(3, true);            
            }
        // Always 0, so the weapon stays in the item list after use.
        return 0;
        }

        public override void AddItemAttributes(XElement xElement)
        {
            base.AddItemAttributes(xElement);
            xElement.AddAttribute("Weapon", "type");

            xElement.AddAttribute(attackModifier, "attackModifier");
            xElement.AddAttribute(damageModifier, "damageModifier");
            xElement.AddAttribute(damageType, "damageType");
            xElement.AddAttribute(used, "used");
        }

        public override void LoadItemAttributes(XElement element)
        {
            base.LoadItemAttributes(element);

            attackModifier = element.GetAttributeInt("attackModifier");
            damageModifier = element.GetAttributeInt("damageModifier");
            damageType = element.GetAttributeInt("damageType");
            used = element.GetAttributeBool("used");
        }


        public override string describe()
        {
            string ret = name;
            ret += " (Att +" + attackModifier;
            ret += ", Str +" + damageModifier;
            ret += ")";

            return ret;
        }

        public override bool getUsed()
        {
            return used;
        }
    }
}
