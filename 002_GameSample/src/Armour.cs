/*
 * Equippable armour that adds its defense modifier to the player while worn, one body slot per
 * piece. use toggles it on or off, and before putting it on it takes off any worn armour in the
 * same slot. The modifier, slot and worn flag round-trip through the XML attribute hooks inherited
 * from Item.
 */
using Microsoft.Xna.Framework;
using IndieEngine; using System.Xml.Linq;
using TheGame;

namespace GameSample
{
    public class Armour : Item
    {
        private int defenseModifier;
        /// <summary>
        /// Slot number in the Item constants' numbering: 0 head, 1 body, 2 left hand, 5 legs. It is
        /// public because other armour reads it when freeing a slot.
        /// </summary>
        public int place;
        /// <summary>
        /// True while the modifier is applied to the player. It must match the player's defense so
        /// that taking off subtracts exactly what putting on added.
        /// </summary>
        private bool used;

        public Armour(string name_, int defenseModifier_, int place_)
            : base(name_)
        {
            defenseModifier = defenseModifier_;
            place = place_;
            used = false;
        }

        public override int use(Player player)
        {
            // Worn: take it off by reversing the defense bonus and freeing the slot.
            if (used)
            {
                player.setDefense(player.getDefense() - defenseModifier);
                used = false;
                player.setLocation(place, false);
            }
            else
            {
                // Slot taken: call use on each worn armour in that slot, which takes it off
                // through the branch above before this piece's bonus is added.
                if (player.getLocation(place) == true)
                {
                    foreach (Item item in player.items)
                    {
                        if (item is Armour && item.getUsed() && ((Armour)item).place == place)
                        {
                            item.use(player);
                        }
                    }
                }
                player.setDefense(player.getDefense() + defenseModifier);
                used = true;
                player.setLocation(place, true);              
            }

            // Always 0, so a caller that removes items returning 1 keeps armour in the list.
            return 0;
        }

        public override string describe()
        {
            string ret = name;
            ret += " (Def +" + defenseModifier;
            ret += ")";

            return ret;
        }

        public override void AddItemAttributes(XElement xElement)
        {
            base.AddItemAttributes(xElement);
            xElement.AddAttribute("Armour", "type");

            xElement.AddAttribute(defenseModifier, "defenseModifier");
            xElement.AddAttribute(place, "place");
            xElement.AddAttribute(used, "used");
        }

        public override void LoadItemAttributes(XElement element)
        {
            base.LoadItemAttributes(element);

            defenseModifier = element.GetAttributeInt("defenseModifier");
            place = element.GetAttributeInt("place");
            used = element.GetAttributeBool("used");
        }

        public override bool getUsed()
        {
            return used;
        }
    }
}
