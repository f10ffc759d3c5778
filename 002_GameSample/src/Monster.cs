/*
 * Represents a monster on the map: a Creature with a combat picture, an experience reward, a
 * treasure item and a tinted model that bobs up and down while the game is in map mode. Undead and
 * Magical change only getHit, so a monster's class decides which attack types hurt it.
 * SaveToXElement writes a monster, its subclass and its treasure as XML. The static
 * LoadFromXElement builds a placeholder of the saved subclass, overwrites its fields from the
 * attributes and picks the combat picture by the saved name.
 */
using System;
using IndieEngine;
using IndieEngine.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using System.Linq;

namespace GameSample
{
    public class Monster : Creature
    {
        #region ============================== DATA MEMBERS ==============================
        public Texture2D combatImage;
        /// <summary>
        /// Phase of the bobbing motion, in seconds.
        /// </summary>
        private float lifeTime;
        private Item treasure;
        private int experience;
        #endregion
        #region ============================== CONSTRUCTORS ==============================
        public Monster(int positionX_, int positionY_, Model model, int strength_, int maxHP_, int attack_, int defense_,
            int agility_, string name_, string accusative_, int attackType_, int experience_, Texture2D combatImage, Color color)
            : base(positionX_, positionY_, model, strength_, maxHP_, attack_, defense_, agility_, name_, accusative_, attackType_)
        {
            this.experience = experience_;
            // Places the model at the given grid position before the first Update.
            updatePosition();

            this.combatImage = combatImage;
            this.modelComponent.Color = color;
            // A random start phase, so that monsters do not all bob in step.
            lifeTime = CommonTools.Random.randomFloat() * (float)Math.PI * 2;
        }
        #endregion

        #region ============================== GETTER AND SETTER =========================
        /// <summary>
        /// Besides clearing the modifiers, refills hit points, so each fight against this monster
        /// starts at full health.
        /// </summary>
        public override void initCombat()
        {
            base.initCombat();
            setCurrentHP(getMaxHP());
        }

        public int getExperience() { return experience; }
        public Item getTreasure() { return treasure; }

        public void setTreasure(Item newTreasure)
        {
            this.treasure = newTreasure;
        }
        #endregion

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
            updatePosition();

            // Time advances only in map mode, so the bob freezes in every other mode.
            if (TheGame.Get.gameModeMachine.CurrentState is TheGame.GameModeMachine.MapModeState)
            {
                lifeTime += (float)timeSpan.TotalSeconds;
            }

            // The height swings 0.15 above and below zero, with one cycle about every 1.76 seconds
            // (2π / 3.57).
            positionZ = 0.0f + (0.15f * (float)Math.Sin(lifeTime * 3.57f));
        }

        #region ==========SAVE AND LOAD==========
        public XElement SaveToXElement()
        {
            XElement xMonster = new XElement("Monster");
            TheGame.AddAttribute(xMonster, this.name, "name");
            TheGame.AddAttribute(xMonster, this.accusative, "accusative");
            // Undead and Magical are tested before the base type, because an Undead or Magical
            // object is also a Monster.
            if (this is Undead)
            {
                TheGame.AddAttribute(xMonster, "Undead", "type");
            }
            else if (this is Magical)
            {
                TheGame.AddAttribute(xMonster, "Magical", "type");
            }
            else
            {
                TheGame.AddAttribute(xMonster, "Monster", "type");
            }
            TheGame.AddAttribute(xMonster, this.getPositionX(), "posX");
            TheGame.AddAttribute(xMonster, this.getPositionY(), "posY");
            TheGame.AddAttribute(xMonster, this.getAttack(), "attack");
            TheGame.AddAttribute(xMonster, this.getDefense(), "defense");
            TheGame.AddAttribute(xMonster, this.getStrength(), "strength");
            TheGame.AddAttribute(xMonster, this.getAgility(), "agility");
            TheGame.AddAttribute(xMonster, this.getMaxHP(), "maxHP");
            TheGame.AddAttribute(xMonster, this.experience, "experience");
            TheGame.AddAttribute(xMonster, this.getAttackType(), "attackType");
            // The color channels are stored as ints from 0 to 255 and cast back to byte on load.
            TheGame.AddAttribute(xMonster, (int)this.modelComponent.Color.R, "colorR");
            TheGame.AddAttribute(xMonster, (int)this.modelComponent.Color.G, "colorG");
            TheGame.AddAttribute(xMonster, (int)this.modelComponent.Color.B, "colorB");

            // The treasure is nested as a child Item element.
            XElement xItem = this.treasure.SaveToXElement();
            xMonster.Add(xItem);

            return xMonster;
        }

        /// <summary>
        /// Creates an object of the saved class with dummy stats and then overwrites them.
        /// currentHP is not stored: it stays at the constructor value of 1 until initCombat refills
        /// it from the loaded maxHP.
        /// </summary>
        public static Monster LoadFromXElement(XElement xMonster)
        {
            Monster monster = null;
            string type = TheGame.GetAttributeString(xMonster, "type");
            Model model = TheGame.Get.Content.Load<Model>("LevelItems/basicBlock");
            if (type.Equals("Magical"))
            {
                monster = new Magical(1, 1, model, 1, 1, 1, 1, 1, "", "", 1, 1, null, Color.White);
            }
            if (type.Equals("Undead"))
            {
                monster = new Undead(1, 1, model, 1, 1, 1, 1, 1, "", "", 1, 1, null, Color.White);
            }
            if (type.Equals("Monster"))
            {
                monster = new Monster(1, 1, model, 1, 1, 1, 1, 1, "", "", 1, 1, null, Color.White);
            }
            monster.name = TheGame.GetAttributeString(xMonster, "name");
            monster.accusative = TheGame.GetAttributeString(xMonster, "accusative");
            monster.setPositionX(TheGame.GetAttributeInt(xMonster, "posX"));
            monster.setPositionY(TheGame.GetAttributeInt(xMonster, "posY"));

            monster.setAttack(TheGame.GetAttributeInt(xMonster, "attack"));
            monster.setDefense(TheGame.GetAttributeInt(xMonster, "defense"));
            monster.setStrength(TheGame.GetAttributeInt(xMonster, "strength"));
            monster.setAgility(TheGame.GetAttributeInt(xMonster, "agility"));
            monster.setMaxHP(TheGame.GetAttributeInt(xMonster, "maxHP"));
            monster.experience = TheGame.GetAttributeInt(xMonster, "experience");
            monster.setAttackType(TheGame.GetAttributeInt(xMonster, "attackType"));
            monster.modelComponent.Color = new Color((byte)TheGame.GetAttributeInt(xMonster, "colorR"), (byte)TheGame.GetAttributeInt(xMonster, "colorG"), (byte)TheGame.GetAttributeInt(xMonster, "colorB"));
            // The placeholder is built with basicBlock and then switched to the questionMark model
            // that map monsters use.
            monster.modelComponent.setModel(TheGame.Get.Content.Load<Model>("LevelItems/questionMark"));
            // combatImage is chosen by the saved name; a name not listed here leaves it null.
            if (monster.name.Equals("Goblin"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/goblin");
            }
            if (monster.name.Equals("Zombie"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/Zombie");
            }
            if (monster.name.Equals("Dragon Wasp"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/DragonFly");
            }
            if (monster.name.Equals("Orc"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/Ork");
            }
            if (monster.name.Equals("Ghost"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/Ghost");
            }
            if (monster.name.Equals("Skeleton"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/Skeleton");
            }
            if (monster.name.Equals("Red Dragon"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/Dragon_01");
            }
            if (monster.name.Equals("Vampire"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/Vampire");
            }
            if (monster.name.Equals("Ancient Dragon"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/Dragon_02");
            }
            if (monster.name.Equals("The Witch"))
            {
                monster.combatImage = TheGame.Get.Content.Load<Texture2D>("Enemies/Witch");
            }

            //Load Item
            monster.setTreasure(Item.LoadFromXElement(xMonster.Descendants("Item").First()));

            return monster;
        }
        #endregion
    }

    class Undead : Monster
    {
        public Undead(int positionX_, int positionY_, Model model, int strength_, int maxHP_, int attack_, int defense_,
            int agility_, string name_, string accusative_, int attackType_, int experience_, Texture2D combatImage, Color color)
            : base(positionX_, positionY_, model, strength_, maxHP_, attack_, defense_, agility_, name_, accusative_, attackType_, experience_, combatImage, color)
        { }

        /// <summary>
        /// Undead take half damage from attackType 1 and a quarter from attackType 0; every other
        /// type, including 2, passes at full strength. Example: 20 damage of type 1 becomes 10.
        /// </summary>
        public override int getHit(int damage, int attackType)
        {
            if (attackType == 1)
            {
                string message = "Weapon not effective, damage dealt to " + name + " reduced by 50%!";
                UICombat.Get.addMessage(message);
                damage /= 2;
            }
            if (attackType == 0)
            {
                string message = "Weapon not effective, damage dealt to " + name + " reduced by 75%!";
                UICombat.Get.addMessage(message);
                damage /= 4;
            }
            return damage;
        }
    }

    public class Magical : Monster
    {
        public Magical(int positionX_, int positionY_, Model model, int strength_, int maxHP_, int attack_, int defense_,
            int agility_, string name_, string accusative_, int attackType_, int experience_, Texture2D combatImage, Color color)
            : base(positionX_, positionY_, model, strength_, maxHP_, attack_, defense_, agility_, name_, accusative_, attackType_, experience_, combatImage, color)
        { }

        /// <summary>
        /// Magical monsters take nothing from any attackType below 10 and full damage from 10 and
        /// above.
        /// </summary>
        public override int getHit(int damage, int attackType)
        {
            if (attackType < 10)
            {
                string message = "Weapon not effective, " + name + " receives no damage at all!";
                UICombat.Get.addMessage(message);
                damage = 0;
            }
            return damage;
        }
    }
}
