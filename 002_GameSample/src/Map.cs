/*
 * Builds and holds one level's map of 40 columns by 18 rows: tree decorations, the monsters and a
 * background model, either generated at random or rebuilt from a saved XML element. Random
 * generation runs placeDecorations and then placeMonsters, and both mark taken cells in the shared
 * state array. checkIfIsOkay accepts the layout only if a free path links the entrance to the
 * goal; otherwise everything is discarded and generated again. Draw renders the nearby trees
 * through one reused model component. SaveToXElement and LoadFromXElement write and read the same
 * decoration and monster attributes.
 */
using System;
using IndieEngine;
using IndieEngine.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace GameSample
{
    public class Map : GameObject, GraphicsModule.DrawableCustom3D
    {
        #region ============================== DATA MEMBERS ==============================
        private ModelComponent bgModelComponent;
        private int level;
        /// <summary>
        /// chanceForATree is a percent chance per cell. maxMonsters is both the number of monsters
        /// placed and the grid width of 40 columns.
        /// </summary>
        private const int chanceForATree = 21, maxMonsters = 40;
        public List<Decoration> decorations = new List<Decoration>();
        public Player player;
        public List<Monster> monsters = new List<Monster>();
        /// <summary>
        /// Occupancy grid indexed [column - 1][row - 1] for 1-based map positions, 40 columns by 18
        /// rows; true means a tree or a monster is on that cell.
        /// </summary>
        public bool[][] state;

        // Draw variables
        private PosRotScaleComponent decorationPSRC;
        private ModelComponent decorationMC;

        /// <summary>
        /// One tree: a grid position, a random turn around Z and a random size factor; it is drawn
        /// with the level's tree model.
        /// </summary>
        public class Decoration
        {
            public float scale;
            public Vector3 rotation;
            public Model model;
            public Vector3 position;
        }
        #endregion

        #region ============================== CONSTRUCTORS ==============================
        public Map(int level_, XElement xElement)
        {
            this.level = level_;
            this.state = new bool[maxMonsters][];
            for (int i = 0; i < maxMonsters; i++)
            {
                state[i] = new bool[18];
            }

            GameObject backgroundBlock = new GameObject();
            // Levels 1 and 2 each have their own background, and any other level uses the third
            // one; the tree model below is picked the same way.
            this.bgModelComponent = new ModelComponent(backgroundBlock, TheGame.Get.Content.Load<Model>(level == 1 ? "LevelItems/background" : (level == 2 ? "LevelItems/background2" : "LevelItems/background3")));
            backgroundBlock.Name = "Background";

            // Without a saved map, generation repeats until checkIfIsOkay finds a path. The
            // monsters of a failed try are removed from the game before the lists are cleared.
            // state needs no reset here because placeDecorations clears it first.
            if (xElement == null)
            {
                bool okay = false;
                do
                {
                    placeDecorations();
                    placeMonsters();

                    okay = checkIfIsOkay();

                    if (!okay)
                    {
                        decorations.Clear();
                        foreach (Monster monster in monsters)
                        {
                            TheGame.Get.RemoveGameObject(monster);
                        }
                        monsters.Clear();
                    }
                }
                while (!okay);
            }
            else
            {
                LoadFromXElement(xElement);
            }

            this.decorationPSRC = new PosRotScaleComponent(this);
            // Parks the shared tree component at x = -100, off the grid, while no tree is being
            // drawn.
            decorationPSRC.Position = new Vector3(-100.0f, 0.0f, 0.0f);
            this.decorationMC = new ModelComponent(this, TheGame.Get.Content.Load<Model>(level == 1 ? "LevelItems/tree" : (level == 2 ? "LevelItems/tree2" : "LevelItems/tree3") ));

            // Registering makes the graphics module call Draw for this map.
            GraphicsModule.Get.AddDrawableCustom3D(this);
        }
        #endregion

        #region ============================== INTERESTING FUNCTIONS =====================
        private void placeDecorations()
        {
            for (int i = 0; i < maxMonsters; i++)
            {
                for (int j = 0; j < 18; j++)
                {
                    state[i][j] = false;
                }
            }

            Decoration decoration = null;

            // Rows are filled from 18 down to 1 and columns from 1 to 39.
            for (int posy = 18; posy >= 1; posy--)
            {
                for (int posx = 1; posx < maxMonsters; posx++)
                {
                    // A cell gets a tree with a 21 in 100 chance, and always on the top and bottom
                    // rows, and on level 3 always in column 39.
                    if (CommonTools.Random.Next() % 100 < chanceForATree || posy == 1 || posy == 18 || (level == 3 && posx == 39))
                    {
                        // Column 1 gets trees only on the border rows, which leaves the entrance
                        // column open.
                        if (posx > 1 || posy == 1 || posy == 18)
                        {
                            decoration = new Decoration();
                            decoration.position.X = posx;
                            decoration.position.Y = posy;
                            // The size factor is 0.7 plus 0.3 times randomFloat.
                            decoration.scale = CommonTools.Random.randomFloat() * 0.3f + 0.7f;
                            decoration.rotation = new Vector3(0, 0, CommonTools.Random.randomFloat() * (float)Math.PI * 2);
                            decorations.Add(decoration);
                            state[posx - 1][posy - 1] = true;
                        }
                    }                  
                }
            }
            // Marks the four corner cells as taken.
            this.state[39][0] = this.state[39][17] = this.state[0][17] = this.state[0][0] = true;
        }

        private void placeMonsters()
        {
            // Keeps drawing random cells until all 40 monsters have a free one; cells that are
            // already taken are simply redrawn.
            int number = maxMonsters;

            while (number > 0)
            {
                // Column index 3 to 36 and row index 0 to 16 become map positions 4 to 37 and 1 to
                // 17 after the + 1 below, so monsters never sit in the outer columns or on row 18.
                int newPosX = CommonTools.Random.Next() % 34 + 3;
                int newPosY = CommonTools.Random.Next() % 17;
                if (state[newPosX][newPosY] == false)
                {
                    Monster monster = null;
                    int monsterType;
                    Model questionMark = TheGame.Get.Content.Load<Model>("LevelItems/questionMark");
                    if (level == 1)
                    {
                        // Level 1 picks Goblin, Zombie or Dragon Wasp with equal odds; level 2
                        // does the same with Orc, Ghost and Skeleton.
                        monsterType = CommonTools.Random.Next() % 3;
                        if (monsterType == 0)
                            monster = new Monster(newPosX + 1, newPosY + 1, questionMark, 10, 50, 15, 10, 20, "Goblin", "Goblin", 1, 150, TheGame.Get.Content.Load<Texture2D>("Enemies/goblin"), Color.Green);
                        if (monsterType == 1)
                            monster = new Undead(newPosX + 1, newPosY + 1, questionMark, 15, 70, 8, 10, 10, "Zombie", "Zombie", 1, 100, TheGame.Get.Content.Load<Texture2D>("Enemies/Zombie"), new Color(70, 70, 70));
                        if (monsterType == 2)
                            monster = new Monster(newPosX + 1, newPosY + 1, questionMark, 10, 30, 15, 15, 30, "Dragon Wasp", "Dragon Wasp", 1, 100, TheGame.Get.Content.Load<Texture2D>("Enemies/DragonFly"), new Color(255, 168, 72));
                        
                    }
                    if (level == 2)
                    {
                        monsterType = CommonTools.Random.Next() % 3;
                        if (monsterType == 0)
                            monster = new Monster(newPosX + 1, newPosY + 1, questionMark, 30, 150, 25, 20, 30, "Orc", "Orc", 1, 1250, TheGame.Get.Content.Load<Texture2D>("Enemies/Ork"), Color.Green);
                        if (monsterType == 1)
                            monster = new Magical(newPosX + 1, newPosY + 1, questionMark, 15, 120, 20, 20, 30, "Ghost", "Ghost", 10, 1000, TheGame.Get.Content.Load<Texture2D>("Enemies/Ghost"), Color.White);
                        if (monsterType == 2)
                            monster = new Undead(newPosX + 1, newPosY + 1, questionMark, 22, 100, 20, 20, 30, "Skeleton", "Skeleton", 10, 750, TheGame.Get.Content.Load<Texture2D>("Enemies/Skeleton"), new Color(80, 80, 80));
                    }
                    if (level == 3)
                    {
                        // On level 3 the last monster placed is always The Witch, with attackType
                        // 20. The other 39 are Red Dragon or Vampire with a 2 in 5 chance each, or
                        // Ancient Dragon with a 1 in 5 chance.
                        if (number > 1)
                        {
                            monsterType = CommonTools.Random.Next() % 5;
                            if (monsterType == 0 || monsterType == 1)
                                monster = new Monster(newPosX + 1, newPosY + 1, questionMark, 80, 750, 40, 50, 35, "Red Dragon", "Red Dragon", 10, 10000, TheGame.Get.Content.Load<Texture2D>("Enemies/Dragon_01"), Color.Red);
                            if (monsterType == 2 || monsterType == 3)
                                monster = new Magical(newPosX + 1, newPosY + 1, questionMark, 60, 500, 50, 40, 40, "Vampire", "Vampire", 10, 7500, TheGame.Get.Content.Load<Texture2D>("Enemies/Vampire"), Color.DarkGray);
                            if (monsterType == 4)
                                monster = new Undead(newPosX + 1, newPosY + 1, questionMark, 120, 1000, 80, 80, 60, "Ancient Dragon", "Ancient Dragon", 10, 15000, TheGame.Get.Content.Load<Texture2D>("Enemies/Dragon_02"), Color.Purple);
                        }
                        else
                        {
                            monster = new Magical(newPosX + 1, newPosY + 1, questionMark, 150, 5000, 100, 100, 50, "The Witch", "The Witch", 20, 100000, TheGame.Get.Content.Load<Texture2D>("Enemies/Witch"), Color.Gold);
                        }
                    }
                    // In hardcore mode, attack, defense and strength are multiplied by 1.5 on
                    // levels 1 and 2 and by 1.3 on level 3, then truncated: a Goblin's attack of
                    // 15 becomes (int)22.5 = 22.
                    if (TheGame.Get.IsHardcore)
                    {
                        float multiplier = 1.0f;
                        if (level == 3)
                        {
                            multiplier = 1.3f;
                        }
                        else
                        {
                            multiplier = 1.5f;
                        }
                        monster.setAttack((int)(monster.getAttack() * multiplier));
                        monster.setDefense((int)(monster.getDefense() * multiplier));
                        monster.setStrength((int)(monster.getStrength() * multiplier));
                    }
                    // Every monster carries one random item of this level as its treasure.
                    monster.setTreasure(Item.createRandom(level));
                    monsters.Add(monster);
                    state[newPosX][newPosY] = true;
                    number--;
                }
            }
        }

        private bool checkIfIsOkay()
        {
            // Flat grid of cells indexed X * 18 + Y, seeded with every tree and monster position
            // as blocked.
            bool[] occupied = new bool[779];

            foreach (Decoration decoration in decorations)
            {
                occupied[(int)decoration.position.X * 18 + (int)decoration.position.Y] = true;
            }

            foreach(Monster monster in monsters)
            {
                occupied[monster.getPositionX() * 18 + monster.getPositionY()] = true;
            }

            // Breadth-first flood fill starting at (0, 7). The goal is (39, 7) unless a monster
            // with attackType 20 exists; in that case its cell becomes the goal and is unblocked
            // so the search can reach it.
            List<Vector2> vectorsToCheck = new List<Vector2>();
            vectorsToCheck.Add(new Vector2(0, 7));
            Vector2 goal = new Vector2(39, 7);
            foreach (Monster monster in monsters)
            {
                if (monster.getAttackType() == 20)
                {
                    goal = new Vector2(monster.getPositionX(), monster.getPositionY());
                    occupied[(int)goal.X * 18 + (int)goal.Y] = false;
                }
            }
            while (vectorsToCheck.Count > 0)
            {
                // Taking from the front keeps the search breadth-first.
                Vector2 temp = vectorsToCheck.First();
                vectorsToCheck.RemoveAt(0);
                if (temp == goal)
                {
                    return true;
                }
                // Each free neighbour inside columns 0 to 39 and rows 0 to 17 is queued and marked
                // at once. No cell is queued twice, so the loop ends once the reachable area is
                // used up.
                if (temp.X > 0 && !occupied[((int)temp.X - 1) * 18 + ((int)temp.Y)])
                {
                    vectorsToCheck.Add(temp + new Vector2(-1, 0));
                    occupied[((int)temp.X - 1) * 18 + ((int)temp.Y)] = true;
                }
                if (temp.Y > 0 && !occupied[((int)temp.X) * 18 + ((int)temp.Y - 1)])
                {
                    vectorsToCheck.Add(temp + new Vector2(0, -1));
                    occupied[((int)temp.X) * 18 + ((int)temp.Y - 1)] = true;
                }
                if (temp.X < 39 && !occupied[((int)temp.X + 1) * 18 + ((int)temp.Y)])
                {
                    vectorsToCheck.Add(temp + new Vector2(1, 0));
                    occupied[((int)temp.X + 1) * 18 + ((int)temp.Y)] = true;
                }
                if (temp.Y < 17 && !occupied[((int)temp.X) * 18 + ((int)temp.Y + 1)])
                {
                    vectorsToCheck.Add(temp + new Vector2(0, 1));
                    occupied[((int)temp.X) * 18 + ((int)temp.Y + 1)] = true;
                }
            }
            // The queue ran empty without reaching the goal, so the constructor throws this layout
            // away and generates a new one.
            return false;
        }

        /// <summary>
        /// Only monster models and the background are switched here; trees are not scene objects
        /// and are gated in Draw by the current level.
        /// </summary>
        public void SetObjectsEnabled(bool enabled)
        {
            foreach (RPGObject rpg in this.monsters)
            {
                rpg.FindComponentByType<ModelComponent>().Enabled = enabled;
            }

            this.bgModelComponent.Enabled = enabled;
        }

        public void Draw(DrawParameters drawParameters)
        {
            // Several maps can be registered at once, and only the one matching currentLevel + 1
            // draws.
            if (TheGame.Get.currentLevel + 1 != level)
            {
                return;
            }
            List<Decoration> decorations = new List<Decoration>();
            foreach (Decoration decoration in this.decorations)
            {
                // Skips trees more than 13 columns or 8 rows away from the camera target.
                if (!(Math.Abs(decoration.position.X - TheGame.Get.cameraTargetPosition.X) > 13) && !(Math.Abs(decoration.position.Y - TheGame.Get.cameraTargetPosition.Y) > 8))
                {
                    decorations.Add(decoration);
                }
            }
            foreach (Decoration decoration in decorations)
            {
                // Trees above row 2 on levels 1 and 2 use alpha testing; the bottom two rows and
                // every tree on level 3 draw solid.
                if (decoration.position.Y > 2 && level < 3)
                {
                    drawParameters.transparencyMode = DrawParameters.TransparencyMode.AlphaTesting;
                }
                else
                {
                    drawParameters.transparencyMode = DrawParameters.TransparencyMode.Solid;
                }
                this.decorationPSRC.Position = decoration.position;
                this.decorationPSRC.Rotation = decoration.rotation;
                this.decorationPSRC.Scale = new Vector3(decoration.scale);
                // The shared transform has to be copied to the scene object before each draw, or
                // this tree would render at the previous tree's place.
                this.decorationMC.CopyPosRotScaleToSceneObject();
                this.decorationMC.Draw(drawParameters);
            }
            // Puts the shared component back at its parked spot after the pass.
            this.decorationPSRC.Position = new Vector3(-100.0f, 0.0f, 0.0f);
            this.decorationMC.CopyPosRotScaleToSceneObject();
        }
        #endregion

        #region ==========SAVE AND LOAD==========
        public XElement SaveToXElement()
        {
            XElement xMap = new XElement("Map");
            TheGame.AddAttribute(xMap, level, "level");
            // Only position, Z rotation and scale are stored for each tree, which is all that
            // placeDecorations varies.
            foreach (Decoration decoration in this.decorations)
            {
                XElement xDeco = new XElement("Decoration");
                TheGame.AddAttribute(xDeco, decoration.position.X, "posX");
                TheGame.AddAttribute(xDeco, decoration.position.Y, "posY");
                TheGame.AddAttribute(xDeco, decoration.position.Z, "posZ");
                TheGame.AddAttribute(xDeco, decoration.rotation.Z, "rotZ");
                TheGame.AddAttribute(xDeco, decoration.scale, "scale");
                xMap.Add(xDeco);
            }
            foreach (Monster monster in monsters)
            {
                XElement xMonster = monster.SaveToXElement();
                xMap.Add(xMonster);
            }
            return xMap;
        }

        public void LoadFromXElement(XElement xMap)
        {
            // Rebuilds both lists from the saved elements and marks their cells in state with the
            // same position - 1 indexing used in generation. It relies on the constructor having
            // allocated state first.
            foreach (XElement xDeco in xMap.Descendants("Decoration"))
            {
                Decoration decoration = new Decoration();
                decoration.position.X = TheGame.GetAttributeFloat(xDeco, "posX");
                decoration.position.Y = TheGame.GetAttributeFloat(xDeco, "posY");
                decoration.position.Z = TheGame.GetAttributeFloat(xDeco, "posZ");
                decoration.rotation.Z = TheGame.GetAttributeFloat(xDeco, "rotZ");
                decoration.scale = TheGame.GetAttributeFloat(xDeco, "scale");
                decorations.Add(decoration);
                state[(int)decoration.position.X - 1][(int)decoration.position.Y - 1] = true;
            }
            foreach (XElement xMonster in xMap.Descendants("Monster"))
            {
                Monster monster = Monster.LoadFromXElement(xMonster);
                monsters.Add(monster);
                state[monster.getPositionX() - 1][monster.getPositionY() - 1] = true;
            }
        }
        #endregion
    }
}
