/*
 * Holds the one active play area: its static scene model, a 21 by 21 grid of unit cells that sorts
 * physical objects by floored position, the fading floating texts, the enemy list and the
 * day/night lighting blend. The constructor publishes the new level through Get and uses the
 * static models, so loadContent has to run first; Clear sets that reference back to null. Objects
 * are put into cells with addToCollisionGrid and taken out with removeFromCollisionGrid. Both
 * getPossibleCollisions overloads gather nearby cells into one reused list, and
 * updatePhysicalObjects drops objects marked for removal from every cell. The per-frame update
 * ages the floating strings, while blendToLighting steps the ambient, diffuse and lamp values
 * toward day or night targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using IndieEngine;
using Microsoft.Xna.Framework.Graphics;

namespace GameSample.Zombies
{
    public class Level : GameObject
    {
        private PhysicalObject levelBody;
        public PhysicalObject LevelBody
        {
            get { return levelBody; }
            set { levelBody = value; }
        }

        static Level instance;

        static Model levelModel;
        static Model lampModel;


        float darkness = 1f;

        #region MovingPointCollision Trackers

        /// <summary>
        /// Indexed as [column][row]; each cell holds the objects whose floored position falls in
        /// that unit square.
        /// </summary>
        List<List<List<PhysicalObject>>> collisionGrid;
        int collisionGridColumns;
        int collisionGridRows;
        /// <summary>
        /// Both getPossibleCollisions overloads return this same buffer and clear it on entry, so a
        /// caller must be done with a result before making the next query.
        /// </summary>
        private List<PhysicalObject> possibleCollisionsList = new List<PhysicalObject>();
        #endregion
        
        public float Darkness {
            get
            {
                return darkness;
            }
            set
            {
                // Values outside 0..1 are clamped, so blendToLighting's night ambient target, 0.25
                // - 0.15 * darkness, stays between 0.1 and 0.25.
                darkness = MathHelper.Clamp(value, 0, 1f);
            }
        }

        Vector3 currentAmbient;

        public static Level Get
        {
            get
            {
                return instance;
            }
        }

        #region setters & getters

        public List<FloatingString> FloatingStrings
        {
            get { return floatingStrings; }
            set { floatingStrings = value; }
        }


        private Vector3 currentDiffuse;
        private Vector2 size;
        private Character streetLight;
        /// <summary>
        /// Raised once per segment search and written into collisionGridFieldsVisited, so the
        /// visited marks never need resetting; the array starts at 0 and the first search uses 1.
        /// </summary>
        private int possibleCollisionSearchID;
        int[][] collisionGridFieldsVisited;

        List<FloatingString> floatingStrings = new List<FloatingString>();

        public List<Enemy> Enemies
        {
            get { return enemies; }
            set { enemies = value; }
        }
        List<Enemy> enemies = new List<Enemy>();

        #endregion


        public Level()
        {
            instance = this;
            LevelBody = new PhysicalObject();
            LevelBody.setModel(levelModel);
            levelBody.modelComponent.SceneObject.ObjectType = SynapseGaming.LightingSystem.Core.ObjectType.Static;

            size = new Vector2(20, 20);


            PhysicalObject lamp = new PhysicalObject();
            lamp.setModel(lampModel);
            lamp.Position = new Vector2(10, 10);
            lamp.modelComponent.SceneObject.Visibility = SynapseGaming.LightingSystem.Core.ObjectVisibility.Rendered;
            lamp.modelComponent.SceneObject.ObjectType = SynapseGaming.LightingSystem.Core.ObjectType.Static;


            // With the fixed 20 by 20 size this gives 21 columns and 21 rows, so floored positions
            // 0 through 20 on each axis all have a cell.
            collisionGridColumns = (int)Math.Ceiling(Size.X+1);
            collisionGridRows = (int)Math.Ceiling(Size.Y + 1);
            collisionGrid = new List<List<List<PhysicalObject>>>();
            collisionGridFieldsVisited = new int[collisionGridColumns][];

            for (int i = 0; i < collisionGridColumns; i++)
            {
                collisionGrid.Add(new List<List<PhysicalObject>>());
                collisionGridFieldsVisited[i] = new int[collisionGridRows];

                for (int j = 0; j < collisionGridRows; j++)
                {
                    collisionGrid[i].Add(new List<PhysicalObject>());
                    // Capacity is preset so that adding a few objects to a cell does not
                    // reallocate.
                    collisionGrid[i][j].Capacity = 10;                  
                }
            }



            possibleCollisionsList.Capacity = 40;


            streetLight = new Character();
            streetLight.Position = new Vector2(10, 10);
            streetLight.CollisionRadius = 0.1f;
            streetLight.IsDead = true;

            // The street light is entered as a dead character with a 0.1 radius in cell (10,10),
            // so grid queries near the lamp return it.
            addToCollisionGrid(streetLight, Extensions.floor(streetLight.Position));
        }

        public void removeFromCollisionGrid(PhysicalObject physicalObject, Vector2 position)
        {
            // A position with both coordinates negative is treated as "no cell", so nothing is
            // removed.
            if (position.X < 0 && position.Y < 0) return;
            collisionGrid[(int)position.X][(int)position.Y].Remove(physicalObject);
        }

        public void addToCollisionGrid(PhysicalObject physicalObject, Vector2 position)
        {
            // The position must already be floored and lie inside the grid; there is no bounds
            // check, so an index outside 0..20 throws from the List indexer.
            collisionGrid[(int)position.X][(int)position.Y].Add(physicalObject);
        }

        public List<PhysicalObject> getPossibleCollisions(Vector2 startPoint, Vector2 endPoint)
        {
            possibleCollisionsList.Clear();
            possibleCollisionSearchID++;
            var length = Vector2.Distance(startPoint, endPoint);
            // The segment is sampled about once per unit of length. For example, from (2.5,3) to
            // (5.5,3) the length is 3, so there are 3 steps and 4 samples at x = 2.5, 3.5, 4.5 and
            // 5.5.
            var steps = (int)Math.Ceiling(length);
            
            for (int i = 0; i <= steps; i++)
            {
                // A zero-length segment gives steps 0, so the single sample is startPoint and the
                // division by steps is avoided.
                var currentPos = steps == 0 ? startPoint : startPoint + (((float) i / steps) * (endPoint - startPoint));

                // Each sample gathers the 3 by 3 block of cells around it, so objects in
                // neighbouring cells are found too. The int cast truncates toward zero, and cells
                // outside the grid are skipped.
                for (int cols = ((int) currentPos.X - 1); cols <= ((int) currentPos.X + 1); cols++)
                {
                    if (cols < 0 || cols >= collisionGrid.Count) continue;
                    var col = collisionGrid[cols];
                    for (int rows = ((int) currentPos.Y - 1); rows <= ((int) currentPos.Y + 1); rows++)
                    {
                        if (rows < 0 || rows >= col.Count) continue;
                        // Samples next to each other share most of their cells, and this stamp
                        // makes each cell's objects go into the list only once per search.
                        if (collisionGridFieldsVisited[cols][rows] == possibleCollisionSearchID)
                            continue;
                        possibleCollisionsList.AddRange(col[rows]);
                        collisionGridFieldsVisited[cols][rows] = possibleCollisionSearchID;
                    }
                }
            }
            
            
            return possibleCollisionsList;
        }

        public List<PhysicalObject> getPossibleCollisions(Vector2 position)
        {
            possibleCollisionsList.Clear();
            // Only one 3 by 3 block is read here, so no cell can repeat and the visited stamps are
            // not needed.
            position = position.floor();
            for (int cols = ((int)position.X - 1); cols <= ((int)position.X + 1); cols++)
            {
                if (cols < 0 || cols >= collisionGrid.Count) continue;
                var col = collisionGrid[cols];
                for (int rows = ((int)position.Y - 1); rows <= ((int)position.Y + 1); rows++)
                {
                    if (rows < 0 || rows >= col.Count) continue;
                    possibleCollisionsList.AddRange(col[rows]);
                }
            }
            return possibleCollisionsList;
        }

        public static void loadContent()
        {
            levelModel = TheGame.Get.Content.Load<Model>("Level/level_zombies");
            lampModel = TheGame.Get.Content.Load<Model>("Level/zombies_lamp");
        }


        public Vector2 Size
        {
            get { return size; }
        }

        List<PhysicalObject> physicalObjects = new List<PhysicalObject>();

        public List<PhysicalObject> PhysicalObjects
        {
            get { return physicalObjects; }
        }

        public void addPhysicalObject(PhysicalObject physicalObject)
        {
            physicalObjects.Add(physicalObject);
        }


        

        private bool isOutsideLevel(Vector2 position)
        {
            return position.X < -5 || position.Y < -5 || position.X > Size.X+5 || position.Y > Size.Y+5;
        }

        PhysicalObject[] physicalObjectsCopy = new PhysicalObject[100];
        public void updatePhysicalObjects(GameTime gameTime)
        {
            float time = gameTime.ElapsedSeconds();
            Profiler.start("Level.updatePhysicalObjects");

            // Entries left from the previous call are nulled so the buffer holds no stale
            // references.
            for (int i = 0; i < physicalObjectsCopy.Length; i++)
            {
                physicalObjectsCopy[i] = null;
            }

            for (int cols = 0; cols < collisionGrid.Count; cols++)
            {
                var col = collisionGrid[cols];
                for (int rows = 0; rows < col.Count; rows++)
                {
                    var count = col[rows].Count;
                    if (count == 0) continue;
                    // The buffer grows to twice the largest cell count when needed, so CopyTo
                    // never overflows it.
                    if (physicalObjectsCopy.Length < count)
                        physicalObjectsCopy = new PhysicalObject[count * 2];
                    // A snapshot of the cell is needed because objects are removed from that same
                    // list while stepping through it.
                    col[rows].CopyTo(physicalObjectsCopy);
                    for (int i = 0; i < count; i++)
                    {
                        PhysicalObject physicalObject = physicalObjectsCopy[i];
                        if (physicalObject.MarkedForRemove)
                        {
                            col[rows].Remove(physicalObject);
                        }
                    }
                }
            }
            Profiler.end("Level.updatePhysicalObjects");
        }


        float lampValue = 0.5f;

        public void update(float time)
        {
            Profiler.start("Level.update");
            PointLight lampLight;
            lampLight = new PointLight();
            lampLight.color = new Vector3(1f, 1f, 1f);
            lampLight.range = 8f;
            lampLight.isOneFrame = true;
            // lampValue is set on the light each frame, so changes made by blendToLighting show up
            // on the next update.
            lampLight.oneFrameValue = lampValue;

            foreach (FloatingString floatingString in FloatingStrings)
            {
                // Each string starts at alpha 1 and loses 0.5 per second, so it lasts 2 seconds
                // and rises 60 units of offset before RemoveAll drops it.
                floatingString.alpha -= time*0.5f;
                floatingString.offset2D += time * 30;
            }
            floatingStrings.RemoveAll(
            (floatingString) => {
                return floatingString.alpha <= 0;
            }
                );

            Profiler.end("Level.update");
        }

        public override void Clear()
        {
            base.Clear();
            instance = null;
        }
        
        public Vector3 LightDirection
        {
            get
            {
                // Normalizing (0,1,1) gives about (0, 0.707, 0.707).
                Vector3 returnDir = new Vector3(0, 1, 1);
                returnDir.Normalize();
                return returnDir;
            }
        }

        public void blendToLighting(bool day, float time)
        {
            Vector3 newAmbient, newDiffuse;

            float newLampValue;

            // sign is +1 toward day, where ambient and diffuse rise and the lamp dims, and -1
            // toward night, where the reverse happens.
            float sign;
            if (day)
            {
                newAmbient = new Vector3(0.4f);
                newDiffuse = new Vector3(0.8f);
                newLampValue = 0;
                sign = 1;
            }
            else
            {
                newAmbient = new Vector3(0.25f - 0.15f * darkness);
                newDiffuse = new Vector3(0);
                newLampValue = 0.6f;
                sign = -1;
            }
            // Ambient moves 0.05 per second, diffuse 0.1 per second and the lamp 0.2 per second.
            currentAmbient += new Vector3(sign * time * 0.05f);
            currentDiffuse += new Vector3(sign * time * 0.1f);
            lampValue -= sign * time * 0.2f;

            if (day)
            {
                // Min caps the rise at the day targets. A value already above its target, such as
                // ambient 0.5, snaps straight down to 0.4 instead of fading.
                currentAmbient = new Vector3(Math.Min(currentAmbient.X, newAmbient.X), Math.Min(currentAmbient.Y, newAmbient.Y), Math.Min(currentAmbient.Z, newAmbient.Z));
                currentDiffuse = new Vector3(Math.Min(currentDiffuse.X, newDiffuse.X), Math.Min(currentDiffuse.Y, newDiffuse.Y), Math.Min(currentDiffuse.Z, newDiffuse.Z));
                lampValue = Math.Max(lampValue, newLampValue);
            }
            else
            {
                currentAmbient = new Vector3(Math.Max(currentAmbient.X, newAmbient.X), Math.Max(currentAmbient.Y, newAmbient.Y), Math.Max(currentAmbient.Z, newAmbient.Z));
                currentDiffuse = new Vector3(Math.Max(currentDiffuse.X, newDiffuse.X), Math.Max(currentDiffuse.Y, newDiffuse.Y), Math.Max(currentDiffuse.Z, newDiffuse.Z));
                // For example, at night with lampValue 0.5 and time 0.5, the lamp rises by 0.1 to
                // 0.6 and is capped at 0.6.
                lampValue = Math.Min(lampValue, newLampValue);
            }
        }


        public class FloatingString
        {
            public string text;
            public Vector3 position3D;
            public float alpha;
            public float offset2D;
            public Color color;
        }

        public void ragdollUpdate(float time)
        {
            foreach (Enemy enemy in Enemies)
            {
                enemy.ragdollUpdate(time);
            }
        }

        public void addFloatingString(string text, Color color, Vector3 position)
        {
            FloatingString floatingString = new FloatingString();
            // The text is passed through makeStringSafe with the "small" font's key before it is
            // stored; alpha starts at 1 so update can fade it out.
            floatingString.text = CommonTools.makeStringSafe(text, Fonts.GetFont("small").Key);
            floatingString.alpha = 1f;
            floatingString.color = color;
            floatingString.position3D = position;
            floatingString.offset2D = 0;
            FloatingStrings.Add(floatingString);
        }
    }
}
