/*
 * Base item type holding a name and virtual hooks for use, description and XML attributes, plus a
 * random loot factory for levels 1 to 3. Items save to a single "Item" element. Subclasses
 * override use and getUsed for equipping or consuming, and they write a "type" attribute.
 * LoadFromXElement reads that attribute back to pick the concrete class before handing the element
 * to that class's LoadItemAttributes.
 */
using System;
using System.Xml.Linq;
using IndieEngine;
using TheGame;

namespace GameSample
{
    public class Item
    {
        /// <summary>
        /// Slot numbers. Armour.place uses this numbering, and Weapon's fixed slot 3 equals
        /// rightHand.
        /// </summary>
        public const int head = 0;
        public const int body = 1;
        public const int leftHand = 2;
        public const int rightHand = 3;
        public const int belt = 4;
        public const int legs = 5;

        public string name;

        public Item(string name_)
        {
            name = name_;
        }

        public string getName()
        {
            return name;
        }

        static int rand()
        {
            return CommonTools.Random.Next();
        }
        /// <summary>
        /// Default for items that cannot be equipped; Armour and Weapon return their worn flag
        /// instead.
        /// </summary>
        public virtual bool getUsed()
        {
            return false;
        }
        /// <summary>
        /// Returns null for any level other than 1, 2 or 3. Every if compares the same randValue,
        /// so at most one branch picks the item.
        /// </summary>
        public static Item createRandom(int level)
        {
            Item item = null;

            if (level == 1)
            {
                // Of the results 0 to 17, values 0 to 11 give the twelve weapons and armour
                // pieces, and 12 to 17 all give a potion.
                int randValue = rand() % 18;
                if (randValue == 0)
                {
                    item = new Weapon("Heavy hammer", rand() % 3 + 3, rand() % 3 + 3, 2);
                }
                if (randValue == 1)
                {
                    // Each rand() call is separate, so damage and attack are drawn independently,
                    // each 5 to 9 here.
                    item = new Weapon("Sharp sword", rand() % 5 + 5, rand() % 5 + 5, 1);
                }
                if (randValue == 2)
                {
                    item = new Weapon("Rusty sword", rand() % 2 + 1, rand() % 2 + 1, 1);
                }
                if (randValue == 3)
                {
                    item = new Armour("Rusty helmet", rand() % 2 + 1, 0);
                }
                if (randValue == 4)
                {
                    item = new Armour("Helmet", rand() % 3 + 2, 0);
                }
                if (randValue == 5)
                {
                    item = new Armour("Rusty chain mail", rand() % 4 + 1, 1);
                }
                if (randValue == 6)
                {
                    item = new Armour("Chain mail", rand() % 5 + 2, 1);
                }
                if (randValue == 7)
                {
                    item = new Armour("Rusty chain greaves", rand() % 2 + 1, 5);
                }
                if (randValue == 8)
                {
                    item = new Armour("Chain greaves", rand() % 2 + 3, 5);
                }
                if (randValue == 9)
                {
                    item = new Armour("Rotten wooden shield", rand() % 2 + 1, 2);
                }
                if (randValue == 10)
                {
                    item = new Armour("Wooden shield", rand() % 2 + 3, 2);
                }
                if (randValue == 11)
                {
                    item = new Weapon("Battlehammer", rand() % 7 + 1, rand() % 7 + 1, 2);
                }
                // Heal amount 40 to 59.
                if (randValue > 11)
                {
                    item = new HealingPotion("Small healing potion", rand() % 20 + 40);
                }
            }

            if (level == 2)
            {
                int randValue = rand() % 18;
                if (randValue == 0)
                {
                    item = new Weapon("Dwarven Wrath Axe", rand() % 5 + 25, rand() % 5 + 10, 10);
                }
                if (randValue == 1)
                {
                    item = new Weapon("Elven Dancer's Blade", rand() % 5 + 10, rand() % 5 + 25, 10);
                }
                if (randValue == 2)
                {
                    // Fixed attack of 30 with a random damage of 10 to 14.
                    item = new Weapon("Precise Strike Sword", rand() % 5 + 10, 30, 10);
                }
                if (randValue == 3)
                {
                    item = new Armour("Dwarven helmet", rand() % 3 + 8, 0);
                }
                if (randValue == 4)
                {
                    item = new Armour("Great helmet", rand() % 3 + 5, 0);
                }
                if (randValue == 5)
                {
                    item = new Armour("Elven chain mail", rand() % 5 + 8, 1);
                }
                if (randValue == 6)
                {
                    item = new Armour("Breast plate", rand() % 10 + 5, 1);
                }
                if (randValue == 7)
                {
                    item = new Armour("Elven greaves", rand() % 3 + 5, 5);
                }
                if (randValue == 8)
                {
                    item = new Armour("Dwarven greaves", rand() % 6 + 2, 5);
                }
                if (randValue == 9)
                {
                    item = new Armour("Dwarven armor", rand() % 5 + 8, 1);
                }
                if (randValue == 10)
                {
                    item = new Armour("Tower shield", rand() % 10 + 2, 2);
                }
                if (randValue == 11)
                {
                    item = new Weapon("Holy Mace", 30, rand() % 5 + 10, 10);
                }
                if (randValue > 11)
                {
                    // Heal amount 160 to 199.
                    item = new HealingPotion("Medium healing potion", rand() % 40 + 160);
                }
            }

            if (level == 3)
            {
                // Only 14 outcomes here: 0 to 7 are equipment, and 8 to 13 give the fixed
                // 1000-point potion.
                int randValue = rand() % 14;
                if (randValue == 0)
                {
                    // Both modifiers range over 10 to 129, drawn independently.
                    item = new Weapon("Sword of Chaos", rand() % 120 + 10, rand() % 120 + 10, 10);
                }
                if (randValue == 1)
                {
                    item = new Weapon("The Equalizer", 75, 75, 10);
                }
                if (randValue == 2)
                {
                    item = new Weapon("Hell's Fury", rand() % 50 + 40, rand() % 50 + 40, 10);
                }
                if (randValue == 3)
                {
                    item = new Weapon("Skull Crusher", rand() % 50 + 90, rand() % 20 + 30, 10);
                }
                if (randValue == 4)
                {
                    item = new Armour("Mithril helmet", rand() % 10 + 20, 0);
                }
                if (randValue == 5)
                {
                    item = new Armour("Mithril armor", rand() % 10 + 30, 1);
                }
                if (randValue == 6)
                {
                    item = new Armour("Mithril greaves", rand() % 10 + 20, 5);
                }
                if (randValue == 7)
                {
                    item = new Armour("Mithril shield", rand() % 10 + 20, 2);
                }
                if (randValue > 7)
                {
                    item = new HealingPotion("Great healing potion", 1000);
                }
            }

            return item;
        }

        /// <summary>
        /// Default does nothing and returns 0. An override returns 1 when the item was consumed, as
        /// HealingPotion does.
        /// </summary>
        public virtual int use(Player player)
        {
            return 0;
        }

        public virtual string describe()
        {
            return "";
        }

        public virtual void AddItemAttributes(XElement element)
        {

        }

        public virtual void LoadItemAttributes(XElement element)
        {

        }

        /// <summary>
        /// The name is written here, before the subclass attributes, so AddItemAttributes overrides
        /// add only "type" and their own fields.
        /// </summary>
        public XElement SaveToXElement()
        {
            XElement xItem = new XElement("Item");

            xItem.AddAttribute(name, "name");
            AddItemAttributes(xItem);

            return xItem;
        }

        /// <summary>
        /// Reverses SaveToXElement. The "type" attribute selects the class, and the saved name and
        /// subclass fields then replace the placeholder constructor values.
        /// </summary>
        public static Item LoadFromXElement(XElement xItem)
        {
            Item item = null;

            string type = xItem.GetAttributeString("type");
            if (type.Equals("Weapon"))
                item = new Weapon("", 0, 0, 0);
            if (type.Equals("Armour"))
                item = new Armour("", 0, 0);
            if (type.Equals("HealingPotion"))
                item = new HealingPotion("", 0);

            // Name is set here rather than in LoadItemAttributes, mirroring SaveToXElement.
            item.name = xItem.GetAttributeString("name");
            item.LoadItemAttributes(xItem);

            return item;
        }
    }
}
