/*
 * Consumable that restores a fixed number of hit points, capped at the player's maximum, and
 * reports the outcome in the inventory screen's item text. Only hitPoints is added to the saved
 * XML beside the base name.
 */
using System.Xml.Linq;
using IndieEngine;
using TheGame;

namespace GameSample
{
    public class HealingPotion : Item
    {
        private int hitPoints;

		public HealingPotion(string name_, int hitPoints_):base(name_)
		{
            hitPoints = hitPoints_;			
		}

        public override int use(Player player)
        {
            // Stays 0 when nothing was healed. A result of 1 is what makes Inventory remove the
            // potion.
            int ret = 0;
            int oldHP = player.getCurrentHP();

            string usedText = "";
            if (player.getCurrentHP() == player.getMaxHP())
            {
                usedText = "You are at full health already.";
            }
            else
            {
                // Capped at max: with 80 of 100 HP and 45 hitPoints, 125 is not below 100, so HP
                // becomes 100 and the message reports 20.
                player.setCurrentHP((player.getCurrentHP() + hitPoints < player.getMaxHP()) ? player.getCurrentHP() + hitPoints : player.getMaxHP());
                usedText = "You have used healing potion! You regained " + (player.getCurrentHP() - oldHP) + " hit points.";

                ret = 1;
            }

            TheGame.Get.gameModeMachine.FindStateByType<TheGame.GameModeMachine.InventoryState>().Inventory.SetItemText(usedText);
            return ret;
        }

        public override string describe()
        {
            string ret = name;
            ret += " (+" + hitPoints;
            ret += " HP)";

            return ret;
        }

        public override void AddItemAttributes(XElement xElement)
        {
            base.AddItemAttributes(xElement);
            xElement.AddAttribute("HealingPotion", "type");

            xElement.AddAttribute(hitPoints, "hitPoints");
        }

        public override void LoadItemAttributes(XElement element)
        {
            base.LoadItemAttributes(element);

            hitPoints = element.GetAttributeInt("hitPoints");
        }
    }
}
