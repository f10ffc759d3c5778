/*
 * Builds and runs an endless side-scrolling level as a grid of unit-sized blocks keyed by integer
 * column X, together with its collision lookup, drawing, camera follow and procedural generation.
 * Generators and XML loading never insert directly: they queue elements through AddElement, and
 * ProcessQueuedElements later moves them into the simple or advanced lists and their per-column
 * dictionaries. Each Update runs the advanced elements near the view, applies the queues,
 * generates new columns ahead of the first player, then drops every column more than three units
 * behind that player. Draw tiles the background, fixes the startKey/endKey window that the next
 * Update also uses, and renders every instance through a few shared ModelComponents moved by this
 * object's PosRotScaleComponent. The static models dictionary and sounds come from LoadContent,
 * which has to run before a Level is constructed.
 */
namespace GameSample
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using IndieEngine;
    using Microsoft.Xna.Framework.Graphics;
    using System.Xml.Linq;
    using System.IO;
    using IndieEngine.Components;
    using Microsoft.Xna.Framework.Audio;

    /// <summary>
    /// Level object that is also registered with the graphics module as a custom 3D drawable, so
    /// Draw is called with the frame's parameters.
    /// </summary>
    public class Level : GameObject, GraphicsModule.DrawableCustom3D
    {
        public enum ElementType
        {
            BasicBlock,
            Checkpoint,
            HidingBlock,
            CollapsingBlock,
            MovingBlock,
            FireballLauncher,
            Fireball,
            SpikeTrap,
            Door,
            Button,
            NumElements
        }

        /// <summary>
        /// One shared ModelComponent per model, reused for every instance; Draw places each
        /// instance by moving posRotScaleComponent before each draw call. Indexed by an element's
        /// modelIndex for basic blocks.
        /// </summary>
        public ModelComponent[] basicBlockModelComponent;
        public ModelComponent fireballModelComponent, fireballLauncherModelComponent;
        public ModelComponent backgroundModelComponent;
        public ModelComponent checkpointModelComponent;
        public ModelComponent inOutModelComponent;
        public ModelComponent spikeBlockModelComponent;
        public ModelComponent spikesModelComponent;
        public ModelComponent doorModelComponent;
        public ModelComponent buttonModelComponent;
        public ModelComponent collapsingBlockModelComponent;
        public ModelComponent fireballLightModelComponent;
        public PosRotScaleComponent posRotScaleComponent;
        /// <summary>
        /// Checkpoint that Restart clears to null.
        /// </summary>
        public Checkpoint currentCheckpoint;
        public double timeAtCheckpoint;
        public double TotalTime { get { return totalTime; } }
        /// <summary>
        /// Game time in seconds, advanced only after introFinished is set. It is the time value
        /// passed to every advanced element's Update.
        /// </summary>
        public double totalTime;
        public bool introFinished;

        public static Microsoft.Xna.Framework.Audio.SoundEffect bounce;
        public static Microsoft.Xna.Framework.Audio.SoundEffect collapse;
        public static Microsoft.Xna.Framework.Audio.SoundEffect flapping;
        public static Microsoft.Xna.Framework.Audio.SoundEffectInstance rock;
        public static Microsoft.Xna.Framework.Audio.SoundEffectInstance spike;
        public static Microsoft.Xna.Framework.Audio.SoundEffectInstance fireball;
        public static Microsoft.Xna.Framework.Audio.SoundEffectInstance fire;
        public static Microsoft.Xna.Framework.Audio.SoundEffectInstance run;

        /// <summary>
        /// Static, so it is shared by every Level instance rather than reset with a new one.
        /// </summary>
        public static bool boxShot = false;
        /// <summary>
        /// Point the camera looks at; PostUpdate rewrites X and Y every frame, so the initial value
        /// only matters before the first PostUpdate.
        /// </summary>
        public Vector3 cameraTarget = new Vector3(4.0f, 2.25f, 0.0f);
        public IndieEngine.Camera camera;

        /// <summary>
        /// Column window written by Draw (camera target X - 6 up to + 9) and read by the next
        /// Update, so Update always works from the previous frame's window. Both stay 0 until the
        /// first Draw.
        /// </summary>
        private int startKey;
        private int endKey;

        /// <summary>
        /// Weighted pattern generators, filled by InitGeneration in ascending rangeStart order;
        /// Generate's weighted pick depends on that order.
        /// </summary>
        private List<GenerationFunction> generationFunctions = new List<GenerationFunction>();
        /// <summary>
        /// Simple elements grouped by their integer column key, so drawing and culling only touch
        /// the columns they need.
        /// </summary>
        private Dictionary<int, List<Element>> simpleElementsByX = new Dictionary<int, List<Element>>();
        private Dictionary<int, List<AdvancedElement>> advancedElementsByX = new Dictionary<int, List<AdvancedElement>>();
        private List<Element> simpleElements = new List<Element>();
        public List<AdvancedElement> advancedElements = new List<AdvancedElement>();
        /// <summary>
        /// Advanced elements flagged isAlwaysUpdated; they skip the per-column dictionary and are
        /// updated and drawn every frame wherever they are.
        /// </summary>
        private List<AdvancedElement> alwaysUpdatedAdvancedElements = new List<AdvancedElement>();
        /// <summary>
        /// Queues for deferred insertion and removal, applied in ProcessQueuedElements so the lists
        /// and dictionaries do not change while Update is enumerating them.
        /// </summary>
        private List<Element> toBeAddedElements = new List<Element>();
        private List<AdvancedElement> toBeRemovedAddedElements = new List<AdvancedElement>();
        /// <summary>
        /// Level colliders grouped by truncated polygon X, so a collision query only has to scan
        /// three neighbouring columns.
        /// </summary>
        private Dictionary<int, List<Polygon>> collidersByX = new Dictionary<int, List<Polygon>>();
        /// <summary>
        /// Static cache filled by LoadContent and shared by every Level; the constructor reads it
        /// by key and throws KeyNotFoundException if LoadContent has not run.
        /// </summary>
        private static Dictionary<string, Model> models = new Dictionary<string, Model>();
        private List<Player> players = new List<Player>();
        /// <summary>
        /// Static list reused as the return value of collideWithPlayers, so each call overwrites
        /// what the previous call returned.
        /// </summary>
        private static List<Player> result = new List<Player>();
        public float deltaTime;
        /// <summary>
        /// Reset to 0 at the start of each Update, along with the first four point light ranges.
        /// </summary>
        public int freeLightIndex;
        public bool isCongratulations;
        /// <summary>
        /// Furthest column the first player has reached, kept as a running maximum of
        /// currentDistance.
        /// </summary>
        public int bestDistance;
        public int currentDistance;
        /// <summary>
        /// X of the next column to generate. Each generator writes columns starting here and moves
        /// it forward; ResetElements sets it back to 0.
        /// </summary>
        private int generatedRange;
        public bool wasDownPressed = false;
        /// <summary>
        /// Ensures the locked-game door is generated at most once per reset.
        /// </summary>
        private bool wasDoorGenerated = false;

        /// <summary>
        /// Maps an ElementType to a new instance of the matching class. NumElements, or any other
        /// unlisted value, leaves element null and throws.
        /// </summary>
        public Element CreateElementByType(ElementType type)
        {
            Element element = null;
            switch (type)
            {
                case ElementType.BasicBlock:
                    element = new Element(type);
                    break;
                case ElementType.Checkpoint:
                    element = new Checkpoint(type);
                    break;
                case ElementType.HidingBlock:
                    element = new HidingBlock(type);
                    break;
                case ElementType.CollapsingBlock:
                    element = new CollapsingBlock(type);
                    break;
                case ElementType.MovingBlock:
                    element = new MovingBlock(type);
                    break;
                case ElementType.FireballLauncher:
                    element = new FireballLauncher(type);
                    break;
                case ElementType.Fireball:
                    element = new Fireball(type);
                    break;
                case ElementType.SpikeTrap:
                    element = new SpikeTrap(type);
                    break;
                case ElementType.Door:
                    element = new Door(type);
                    break;
                case ElementType.Button:
                    element = new Button(type);
                    break;
            }

            if (element == null)
            {
                throw new Exception("Unknown element type " + type);
            }

            // Written again after construction so the stored type always equals the requested one,
            // whatever the constructor did with it.
            element.elementType = type;

            return element;
        }

        /// <summary>
        /// Writes every element in the simple and advanced lists, except those marked doNotSave, as
        /// an Element node carrying its type name and its own attributes. Elements still waiting in
        /// the add queue are not written. FileMode.Create replaces any existing file.
        /// </summary>
        public void SaveToFile(string filePath)
        {
            FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            XDocument doc = new XDocument(new XElement("Root"));
            doc.Declaration = new XDeclaration("1.0", "", "");

            List<Element> allElements = new List<Element>();
            allElements.AddRange(simpleElements);
            foreach (AdvancedElement advElement in advancedElements)
            {
                allElements.Add(advElement);
            }

            foreach (Element element in allElements)
            {
                if (!element.doNotSave)
                {
                    XElement xmlElement = new XElement("Element");
                    xmlElement.SetAttributeValue("type", element.elementType.ToString());
                    element.SaveAttributes(xmlElement);
                    doc.Root.Add(xmlElement);
                }
            }

            doc.Save(stream);

            stream.Close();
        }

        /// <summary>
        /// Reverses SaveToFile: parses each Element node's type name case-sensitively, builds the
        /// element, lets it read its attributes, initializes it and queues it. Loaded elements only
        /// become part of the level at the next ProcessQueuedElements.
        /// </summary>
        private void LoadFromFile(string filePath)
        {
            XDocument doc;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                doc = XDocument.Load(stream);

            foreach (XAttribute attrib in doc.Root.Attributes())
            {

            }

            foreach (XElement element in doc.Root.Elements())
            {
                // Child nodes with any other name are skipped.
                if (element.Name.ToString().Equals("Element"))
                {
                    // Reading .Value throws when the node has no type attribute, and Enum.Parse
                    // throws on a name that is not an ElementType.
                    ElementType type = (ElementType)Enum.Parse(typeof(ElementType), element.Attribute("type").Value, false);

                    Element newElement = CreateElementByType(type);
                    newElement.LoadAttributes(element);
                    newElement.Initialize();
                    AddElement(newElement);
                }              
            }
        }

        /// <summary>
        /// Only queues the element; it is inserted, and simple ones get a collider, when
        /// ProcessQueuedElements runs during Update.
        /// </summary>
        public void AddElement(Element element)
        {
            toBeAddedElements.Add(element);
        }

        /// <summary>
        /// Registers itself as the game's current level first, so Level.Get works for everything
        /// called afterwards. It then builds the shared model components and the camera, registers
        /// the generators, and empties all element state. Calling ResetElements with
        /// double.MinValue passes every key test, so every element is reset before the lists are
        /// cleared.
        /// </summary>
        public Level()
        {
            TheGame.Get.CurrentLevel = this;          

            GraphicsModule.Get.AddDrawableCustom3D(this);

            posRotScaleComponent = new PosRotScaleComponent(this);

            basicBlockModelComponent = new ModelComponent[3];
            basicBlockModelComponent[0] = new ModelComponent(this, models["basicBlock"]);
            basicBlockModelComponent[1] = new ModelComponent(this, models["forestBlock"]);
            fireballModelComponent = new ModelComponent(this, models["fireball"]);
            fireballLauncherModelComponent = new ModelComponent(this, models["fireballLauncher"]);
            backgroundModelComponent = new ModelComponent(this, models["background"]);
            // The background is a large tiled model, so it is drawn without the boundary check the
            // other model components use.
            backgroundModelComponent.DoNotCheckBoundaries = true;
            checkpointModelComponent = new ModelComponent(this, models["checkpoint"]);
            // Reuses the basic block model under a separate component.
            inOutModelComponent = new ModelComponent(this, models["basicBlock"]);
            spikeBlockModelComponent = new ModelComponent(this, models["spikeBlock"]);
            spikesModelComponent = new ModelComponent(this, models["spikes"]);
            doorModelComponent = new ModelComponent(this, models["door"]);
            fireballLightModelComponent = new ModelComponent(this, models["fireball_light_model"]);
            buttonModelComponent = new ModelComponent(this, models["button"]);
            collapsingBlockModelComponent = new ModelComponent(this, models["collapsingBlock"]);


            camera = new Camera();

            camera.FieldOfView = 35f;

            GraphicsModule.Get.AddCamera(camera);
            GraphicsModule.Get.SetActiveCamera(camera);

            InitGeneration();
            ResetElements(double.MinValue);
        }

        public static Level CreateLevel()
        {
            return new Level();
        }

        public static Level Get
        {
            get { return TheGame.Get.CurrentLevel; }
        }

        /// <summary>
        /// Loads every level model under LevelItems into the static models cache, and the sounds.
        /// The looping effects become single SoundEffectInstances with IsLooped set, so each plays
        /// as one continuous shared sound, while bounce, collapse and flapping stay plain
        /// SoundEffects.
        /// </summary>
        public static void LoadContent()
        {
            string[] modelsToLoad = new string[]
            {
                "basicBlock",
                "background",
                "checkpoint",
                "fireball",
                "spikeBlock",
                "spikes",
                "door",
                "button",
                "collapsingBlock",
                "fireball_light_model",
                "fireballLauncher",
                "forestBlock"
            };

            foreach (string model in modelsToLoad)
            {
                models[model] = TheGame.Get.Content.Load<Model>("LevelItems/" + model);
            }

            bounce = TheGame.Get.Content.Load<SoundEffect>("Sounds/bounce");
            collapse = TheGame.Get.Content.Load<SoundEffect>("Sounds/collapse");
            flapping = TheGame.Get.Content.Load<SoundEffect>("Sounds/flapping");
            fireball = TheGame.Get.Content.Load<SoundEffect>("Sounds/fireball").CreateInstance();
            fireball.IsLooped = true;
            fire = TheGame.Get.Content.Load<SoundEffect>("Sounds/fire").CreateInstance();
            fire.IsLooped = true;
            rock = TheGame.Get.Content.Load<SoundEffect>("Sounds/rock").CreateInstance();
            rock.IsLooped = true;
            spike = TheGame.Get.Content.Load<SoundEffect>("Sounds/spike").CreateInstance();
            spike.IsLooped = true;
            run = TheGame.Get.Content.Load<SoundEffect>("Sounds/run").CreateInstance();
            run.IsLooped = true;
        }

        public List<Player> Players
        {
            get { return players; }
            set { players = value; }
        }
        #region World Collision

        private List<Polygon> collisionList = new List<Polygon>();

        /// <summary>
        /// Gathers the level colliders from the column of the first collider's truncated X and the
        /// columns on either side, and tests the given colliders against that set. With unit-square
        /// blocks centred on integer X, a collider near X = 10.7 gets columns 9, 10 and 11.
        /// collisionList is a reused field, so no list is allocated per call.
        /// </summary>
        public List<Vector2> collideWithLevelBody(List<Polygon> colliders)
        {
            int x = (int)colliders[0].Position.X;

            collisionList.Clear();

            for (int i = x - 1; i <= x + 1; i++)
            {
                if (collidersByX.ContainsKey(i))
                {
                    List<Polygon> currentColliders = collidersByX[i];

                    for (int j = 0; j < currentColliders.Count; j++)
                    {
                        collisionList.Add(currentColliders[j]);
                    }
                }
            }

            return Polygon.polygonListsCollision(colliders, collisionList);
        }

        private List<Polygon> singleCollisionList = new List<Polygon>();
        /// <summary>
        /// Single-polygon wrapper that reuses singleCollisionList and reports only whether the
        /// list-based test found anything.
        /// </summary>
        public bool collideWithLevelBody(Polygon collider)
        {
            singleCollisionList.Clear();
            singleCollisionList.Add(collider);
            return collideWithLevelBody(singleCollisionList).Count > 0;
        }

        public Dictionary<int, List<Polygon>> Colliders { get { return collidersByX; } }

        #endregion

        #region Players

        /// <summary>
        /// Returns every player whose colliders touch the given polygons. The returned list is the
        /// shared static result, so it is only valid until the next call.
        /// </summary>
        public List<Player> collideWithPlayers(List<Polygon> colliders)
        {
            result.Clear();
            foreach (Player player in players)
            {
                if (Polygon.polygonListsCollision(colliders, player.Colliders).Count > 0)
                {
                    result.Add(player);
                }

            }

            return result;

        }

        private void updatePlayers(float time)
        {

        }

        #endregion

        public Vector2 Size
        {
            get;
            set;
        }

        /// <summary>
        /// Per-frame step. The order matters: lights are cleared, elements near the view are
        /// updated, queued additions and removals are applied, new columns are generated ahead of
        /// the first player, and finally columns that player has left behind are discarded.
        /// </summary>
        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
            deltaTime = timeSpan.TotalSecondsF();

            freeLightIndex = 0;
            for (int i = 0; i < 4; ++i)
            {
                ModelComponent.PointLightsRanges[i] = 0.0f;
            }


 

                // Time only advances after the intro, so timed elements stay still until then.
                if (Get.introFinished)
                {
                    totalTime += timeSpan.TotalSecondsF();
                }

                // Updates advanced elements in the window from the previous Draw, extended two
                // columns to the right. For a camera target X of 20, Draw used columns 14 to 28
                // and this loop covers 14 to 30.
                for (int i = startKey; i < endKey + 2; i++)
                {
                    if (advancedElementsByX.ContainsKey(i))
                        foreach (AdvancedElement advancedElement in advancedElementsByX[i])
                        {
                            advancedElement.Update(totalTime);
                        }
                }

                foreach (AdvancedElement advancedElement in alwaysUpdatedAdvancedElements)
                {
                    advancedElement.Update(totalTime);
                }


                // Applied after the element updates, so anything those updates queued lands this
                // frame. Elements queued by the Generate call below only land on the next Update.
                ProcessQueuedElements();

                // Generate and the culling below both rely on players[0], so at least one player
                // must exist before Update runs.
                Generate();

                currentDistance = (int)players[0].Position.X;
                bestDistance = Math.Max(bestDistance, currentDistance);

                {
                    // Culls every column whose key is more than three units behind the first
                    // player; at player X 40.2 that means keys below 37.2, so key 37 survives and
                    // 36 goes. Keys are gathered in toRemove and deleted after the loops, because
                    // removing a key while foreach enumerates the same dictionary throws
                    // InvalidOperationException.
                    List<int> toRemove = new List<int>();

                    foreach (int key in simpleElementsByX.Keys)
                    {
                        if (key < Players[0].Position.X - 3.0f)
                        {
                            foreach (Element simpleElement in simpleElementsByX[key])
                            {
                                simpleElements.Remove(simpleElement);
                            }
                            simpleElementsByX[key].Clear();

                            if (!toRemove.Contains(key))
                            {
                                toRemove.Add(key);
                            }
                        }
                    }

                    foreach (int key in advancedElementsByX.Keys)
                    {
                        if (key < Players[0].Position.X - 3.0f)
                        {
                            foreach (AdvancedElement advancedElement in advancedElementsByX[key])
                            {
                                advancedElements.Remove(advancedElement);
                            }
                            advancedElementsByX[key].Clear();

                            if (!toRemove.Contains(key))
                            {
                                toRemove.Add(key);
                            }
                        }
                    }

                    // Index loop with i-- so that RemoveAt does not skip the element that shifts
                    // into slot i.
                    for (int i = 0; i < alwaysUpdatedAdvancedElements.Count; i++)
                    {
                        if (alwaysUpdatedAdvancedElements[i].GetKey() < Players[0].Position.X - 3.0f)
                        {
                            alwaysUpdatedAdvancedElements.RemoveAt(i);
                            i--;
                        }
                    }

                    // Collider buckets are culled against the same threshold, keeping collision
                    // lookups in step with the element columns.
                    foreach (int key in collidersByX.Keys)
                    {
                        if (key < Players[0].Position.X - 3.0f)
                        {
                            collidersByX[key].Clear();

                            if (!toRemove.Contains(key))
                            {
                                toRemove.Add(key);
                            }
                        }
                    }

                    // A key may be present in any of the three dictionaries, so each is checked
                    // before removal.
                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        if (simpleElementsByX.ContainsKey(toRemove[i])) simpleElementsByX.Remove(toRemove[i]);

                        if (advancedElementsByX.ContainsKey(toRemove[i])) advancedElementsByX.Remove(toRemove[i]);

                        if (collidersByX.ContainsKey(toRemove[i])) collidersByX.Remove(toRemove[i]);
                    }
                }
        }

        /// <summary>
        /// Moves queued elements into the level: non-advanced ones go to the simple lists and get a
        /// collider, advanced ones go to the per-column dictionary or the always-updated list. Then
        /// it drops queued removals from the same containers, choosing the container by
        /// isAlwaysUpdated.
        /// </summary>
        public void ProcessQueuedElements()
        {
            foreach (Element element in toBeAddedElements)
            {
                if (!(element is AdvancedElement))
                {
                    AddSimpleElement(element);
                }
                else
                {
                    AddAdvancedElement(element as AdvancedElement);
                }
            }
            toBeAddedElements.Clear();

            foreach (AdvancedElement advancedElement in toBeRemovedAddedElements)
            {
                advancedElements.Remove(advancedElement);

                if (!advancedElement.isAlwaysUpdated)
                {
                    // Indexing the column needs the element's key to be present; a removal queued
                    // for an element whose column was culled or reset throws KeyNotFoundException.
                    advancedElementsByX[advancedElement.GetKey()].Remove(advancedElement);
                }
                else
                {
                    alwaysUpdatedAdvancedElements.Remove(advancedElement);
                }
            }
            toBeRemovedAddedElements.Clear();
        }

        /// <summary>
        /// Keeps the camera on a fixed height and depth while tracking the first player
        /// horizontally. With the player at X 12, the target becomes (16, 3.5, 0) and the camera
        /// sits at (16, 3.5, 10.4), looking straight along Z.
        /// </summary>
        public override void PostUpdate()
        {
            base.PostUpdate();

            cameraTarget.X = Players[0].FindComponentByType<PosRotScaleComponent>().Position.X + 4.0f;

            cameraTarget.Y = 3.5f;
            Vector3 target = cameraTarget;
            camera.SetTarget(target);

            camera.PosRotScaleComponent.Position = target + new Vector3(0.0f, 0.0f, 10.400001f);
        }

        /// <summary>
        /// Truncates toward zero, so polygons at X 0.4 and -0.4 both land in column 0.
        /// </summary>
        public static int GetKeyForPolygon(Polygon polygon)
        {
            return (int)polygon.Position.X;
        }

        /// <summary>
        /// Creates the column's bucket on first use.
        /// </summary>
        public void AddCollider(Polygon polygon)
        {
            int key = GetKeyForPolygon(polygon);

            if (!collidersByX.ContainsKey(key))
            {
                collidersByX[key] = new List<Polygon>();
            }
            collidersByX[key].Add(polygon);
        }

        /// <summary>
        /// Assumes the polygon's column bucket exists; indexing a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        public void RemoveCollider(Polygon polygon)
        {
            collidersByX[GetKeyForPolygon(polygon)].Remove(polygon);
        }

        /// <summary>
        /// Adds the element to the flat list and its column, then builds its collider and registers
        /// it with the level, so every simple element blocks movement.
        /// </summary>
        public void AddSimpleElement(Element element)
        {
            simpleElements.Add(element);

            int key = element.GetKey();

            if (!simpleElementsByX.ContainsKey(key))
            {
                simpleElementsByX[key] = new List<Element>();
            }

            simpleElementsByX[key].Add(element);

            element.collider = CreateCollider(element, true);
        }

        /// <summary>
        /// Builds a four-point collider around the element's base position: a diamond of radius
        /// 0.125 for fireballs, a 0.2-wide strip from 0.5 above to 0.6 below for doors, and a unit
        /// square for every other type. With addToLevel false, the polygon is returned without
        /// being entered into the column lookup.
        /// </summary>
        public Polygon CreateCollider(Element element, bool addToLevel)
        {
            Polygon collider = new Polygon();

            if (element.elementType == ElementType.Fireball)
            {
                collider.numPoints = 4;
                collider.setPoint(0, new Vector2(0.0f, 0.125f));
                collider.setPoint(1, new Vector2(0.125f, 0.0f));
                collider.setPoint(2, new Vector2(0.0f, -0.125f));
                collider.setPoint(3, new Vector2(-0.125f, -0.0f));
            }
            else if (element.elementType == ElementType.Door)
            {
                collider.numPoints = 4;

                collider.setPoint(0, new Vector2(-0.1f, 0.5f));
                collider.setPoint(1, new Vector2(0.1f, 0.5f));
                collider.setPoint(2, new Vector2(0.1f, -0.6f));
                collider.setPoint(3, new Vector2(-0.1f, -0.6f));
            }
            else
            {
                collider.numPoints = 4;
                collider.setPoint(0, new Vector2(-0.5f, 0.5f));
                collider.setPoint(1, new Vector2(0.5f, 0.5f));
                collider.setPoint(2, new Vector2(0.5f, -0.5f));
                collider.setPoint(3, new Vector2(-0.5f, -0.5f));
            }

            if (collider.Points == null)
            {
                throw new Exception("Missing collider type");
            }

            // Only X and Y of the base position are kept; collision works in the 2D plane.
            collider.Position = element.basePosition.toVector2();

            if (addToLevel)
            {
                AddCollider(collider);
            }

            return collider;
        }

        /// <summary>
        /// Removes every element whose position lies within 0.25 of the given point, straight from
        /// the lists rather than through the queues. Simple elements also lose their level
        /// collider; advanced elements get OnRemove before removal. The index loops step back after
        /// each RemoveAt so the next element is not skipped.
        /// </summary>
        public void RemoveElements(Vector3 position)
        {
            for (int i = 0; i < simpleElements.Count; i++)
            {
                Vector3 diff = (simpleElements[i].basePosition - position);
                if (diff.Length() < 0.25f)
                {
                    Element elementToRemove = simpleElements[i];
                    RemoveCollider(simpleElements[i].collider);
                    simpleElements.RemoveAt(i);
                    i--;

                    int key = elementToRemove.GetKey();
                    simpleElementsByX[key].Remove(elementToRemove);
                }
            }

            for (int i = 0; i < advancedElements.Count; i++)
            {
                // Advanced elements are matched on their current position, not on basePosition as
                // simple elements are.
                Vector3 diff = (advancedElements[i].position - position);
                if (diff.Length() < 0.25f)
                {
                    AdvancedElement elementToRemove = advancedElements[i];
                    elementToRemove.OnRemove();
                    advancedElements.RemoveAt(i);
                    i--;

                    int key = elementToRemove.GetKey();
                    if (!elementToRemove.isAlwaysUpdated)
                        advancedElementsByX[key].Remove(elementToRemove);
                    else
                        alwaysUpdatedAdvancedElements.Remove(elementToRemove);
                }
            }
        }

        public List<AdvancedElement> GetElements(Vector3 position)
        {
            return null;
        }

        /// <summary>
        /// Always-updated elements go into their own list instead of a column, so they are neither
        /// limited to the view window nor culled by column.
        /// </summary>
        public void AddAdvancedElement(AdvancedElement advancedElement)
        {
            advancedElements.Add(advancedElement);

            if (!advancedElement.isAlwaysUpdated)
            {
                int key = advancedElement.GetKey();

                if (!advancedElementsByX.ContainsKey(key))
                {
                    advancedElementsByX[key] = new List<AdvancedElement>();
                }

                advancedElementsByX[key].Add(advancedElement);
            }
            else
            {
                alwaysUpdatedAdvancedElements.Add(advancedElement);
            }
        }

        /// <summary>
        /// Deferred; the element stays in place until the next ProcessQueuedElements.
        /// </summary>
        public void RemoveAdvancedElement(AdvancedElement advancedElement)
        {
            toBeRemovedAddedElements.Add(advancedElement);
        }

        public Vector3 LightDirection
        {
            get;
            set;
        }

        /// <summary>
        /// Draws, in order, two background tiles, the simple elements in the view window, the
        /// advanced elements in that window, and every always-updated element. It also fixes
        /// startKey and endKey for the next Update.
        /// </summary>
        public void Draw(DrawParameters drawParameters)
        {
            for (int i = 0; i < 2; i++)
            {
                // Picks the 550-unit background tile holding (player X - 100) and draws it along
                // with the next one. At player X 800, (800 - 100) / 550 floors to 1, so tiles at
                // 550 and 1100 are drawn. At X 50 the result is -1, giving tiles at -550 and 0.
                int key = (int)Math.Floor((Players[0].Position.X - 100) / 550.0f);

                posRotScaleComponent.Position = new Vector3(550 * (i + key), 0, 0);
                posRotScaleComponent.Rotation = Vector3.Zero;
                backgroundModelComponent.draw(drawParameters);
            }

            // Camera target X 20 gives columns 14 through 28, since the loops stop before endKey.
            startKey = (int)(camera.GetTarget().X - 6);
            endKey = (int)(camera.GetTarget().X + 9);

            for (int i = startKey; i < endKey; i++)
            {
                if (simpleElementsByX.ContainsKey(i))
                {
                    foreach (Element element in simpleElementsByX[i])
                    {
                        ModelComponent modelComponent = null;
                        if (element.elementType == ElementType.BasicBlock)
                        {
                            // The block's modelIndex picks its model variant from
                            // basicBlockModelComponent.
                            modelComponent = basicBlockModelComponent[element.modelIndex];
                        }

                        modelComponent.Transparency = 1.0f;

                        // The shared transform is rewritten before each draw, so one model
                        // component can render every block instance.
                        posRotScaleComponent.Position = element.basePosition;
                        posRotScaleComponent.Rotation = Vector3.Zero;
                        modelComponent.draw(drawParameters);
                    }
                }
            }

            for (int i = startKey; i < endKey; i++)
            {
                if (advancedElementsByX.ContainsKey(i))
                {
                    foreach (AdvancedElement advancedElement in advancedElementsByX[i])
                    {
                        advancedElement.Draw(drawParameters);
                    }
                }
            }

            foreach (AdvancedElement advancedElement in alwaysUpdatedAdvancedElements)
            {
                advancedElement.Draw(drawParameters);
            }
        }

        /// <summary>
        /// Calls Reset on every element whose key is greater than minY, and on everything in both
        /// queues. It then empties every list, dictionary and queue, and restarts generation from
        /// column 0 with the door not yet placed.
        /// </summary>
        public void ResetElements(double minY)
        {
            foreach (Element element in simpleElements)
            {
                if (element.GetKey() > minY)
                {
                    element.Reset();
                }
            }
            foreach (AdvancedElement advancedElement in advancedElements)
            {
                if (advancedElement.GetKey() > minY)
                {
                    advancedElement.Reset();
                }
            }
            foreach (Element element in toBeAddedElements)
            {
                element.Reset();
            }
            foreach (AdvancedElement advancedElement in toBeRemovedAddedElements)
            {
                advancedElement.Reset();
            }
            simpleElements.Clear();
            simpleElementsByX.Clear();
            advancedElements.Clear();
            advancedElementsByX.Clear();
            Colliders.Clear();
            collidersByX.Clear();
            alwaysUpdatedAdvancedElements.Clear();
            toBeAddedElements.Clear();
            toBeRemovedAddedElements.Clear();
            generatedRange = 0;
            wasDoorGenerated = false;
            GC.Collect();
        }

        /// <summary>
        /// Marks the intro as finished so totalTime starts advancing, forgets the current
        /// checkpoint, respawns the player and restarts music at a fixed volume.
        /// </summary>
        public void Restart()
        {

            Get.introFinished = true;
            Get.currentCheckpoint = null;

            TheGame.Get.RespawnPlayer();

            IndieEngine.MusicModule.Get.playRandomFromCurrentSet();
            IndieEngine.MusicModule.Get.GameMusicVolume = 0.37f;
        }
        #region Generation

        /// <summary>
        /// Generates whole patterns until generatedRange passes 13 columns ahead of the first
        /// player; a pattern can overshoot that target. The first pass lays 12 plain
        /// floor-and-ceiling columns. From column 200, while the full game is locked, a door
        /// section is added once before the usual pick. Columns 500 to 544 are plain corridor, one
        /// column per pass.
        /// </summary>
        public void Generate()
        {
            int key = (int)(Players[0].Position.X + 13);

            while (generatedRange < key)
            {
                if (generatedRange == 0)
                {
                    GenerateTopBottom(12);
                }
                else
                {
                    if (generatedRange >= 200 && !wasDoorGenerated && !PlatformModule.IsFullGameUnlocked)
                    {
                        GenerateDoor();
                        wasDoorGenerated = true;
                    }

                    if (generatedRange >= 500 && generatedRange < 545)
                    {
                        GenerateTopBottom(1);
                    }
                    else
                    {
                        // Weighted random pick among generators whose rangeStart has been reached.
                        // Because the list is sorted by rangeStart, those form a prefix, so rand
                        // never reaches a locked one. At range 120 the eligible weights are 100,
                        // 25 and 25, making max 150. A rand of 110 passes the hole (110 - 100 =
                        // 10) and, since 10 < 25, selects the spiked hole.
                        int max = 0;

                        foreach (GenerationFunction genFunc in generationFunctions)
                        {
                            if (generatedRange >= genFunc.rangeStart)
                                max += genFunc.maxChance;
                            
                        }

                        int rand = CommonTools.Random.Next(0, max);

                        foreach (GenerationFunction genFunc in generationFunctions)
                        {
                            if (rand >= genFunc.maxChance)
                            {
                                rand -= genFunc.maxChance;
                            }
                            else
                            {
                                genFunc.function();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One pattern generator, with the first column at which it may be chosen and its relative
        /// weight in the random pick.
        /// </summary>
        private class GenerationFunction
        {
            public int rangeStart;
            public int maxChance;
            public Function function;
            public delegate void Function();

            public GenerationFunction(Function function, int rangeStart, int maxChance)
            {
                this.function = function;
                this.rangeStart = rangeStart;
                this.maxChance = maxChance;
            }
        }

        /// <summary>
        /// Registers the patterns with unlock column and weight. Later patterns unlock every 50
        /// columns, and the plain hole remains the heaviest throughout.
        /// </summary>
        private void InitGeneration()
        {
            generationFunctions.Add(new GenerationFunction(GenerateHole, 0, 100));
            generationFunctions.Add(new GenerationFunction(GenerateSpikedHole, 50, 25));
            generationFunctions.Add(new GenerationFunction(GenerateTunnelDown, 100, 25));
            generationFunctions.Add(new GenerationFunction(GenerateFireballLauncher, 150, 50));
            generationFunctions.Add(new GenerationFunction(GenerateLongSpikedHole, 200, 15));
            generationFunctions.Add(new GenerationFunction(GenerateTriFireballLauncher, 250, 15));
            generationFunctions.Add(new GenerationFunction(GenerateMovingWall, 300, 50));
            generationFunctions.Add(new GenerationFunction(GenerateStaris, 350, 15));
            generationFunctions.Add(new GenerationFunction(GenerateMovingHole, 400, 15));
        }

        /// <summary>
        /// Three moving blocks in one column, at heights 1, 4 and 5, with target offsets +1, -1 and
        /// +1 and a shared time offset so they move in step. Four floor-and-ceiling columns follow,
        /// the first of which is the moving column.
        /// </summary>
        private void GenerateMovingHole()
        {
            // Random.Next(12) yields 0 to 11, so the offset is 0.0 to 1.1 seconds in steps of 0.1.
            float offset = (CommonTools.Random.Next(12)/10.0f);
            for (int i = 0; i < 3; ++i)
            {
                MovingBlock movingBlock = new MovingBlock(ElementType.MovingBlock);
                movingBlock.basePosition = new Vector3(generatedRange, i == 0 ? 1 : i == 1 ? 4 : 5, 0.0f);
                movingBlock.targetOffset = new Vector3(0, i == 1 ? -1 : 1, 0);
                movingBlock.waitTime = 0.4f;
                movingBlock.Initialize();
                movingBlock.Reset();
                movingBlock.timeOffset = offset;
                AddElement(movingBlock);
            }

            GenerateTopBottom(4);
        }

        /// <summary>
        /// A three-block moving wall filling heights 1 to 3, each block with a target offset of +3
        /// and the same time offset so the wall moves as one piece, followed by four
        /// floor-and-ceiling columns.
        /// </summary>
        private void GenerateMovingWall()
        {
            float offset = (CommonTools.Random.Next(12)/10.0f);
            for (int i = 1; i < 4; ++i)
            {
                MovingBlock movingBlock = new MovingBlock(ElementType.MovingBlock);
                movingBlock.basePosition = new Vector3(generatedRange, i, 0.0f);
                movingBlock.targetOffset = new Vector3(0, 3, 0);
                movingBlock.waitTime = 0.4f;
                movingBlock.Initialize();
                movingBlock.Reset();
                movingBlock.timeOffset = offset;
                AddElement(movingBlock);
            }

            GenerateTopBottom(4);
        }

        /// <summary>
        /// Three adjacent launchers all facing the same random direction. Each is offset 0.2
        /// seconds from the previous, in a random order. With a base offset of 0.5 and order -1,
        /// the offsets are 0.5, 0.3 and 0.1. A Down launcher takes the ceiling cell at y 7 and a
        /// Left launcher the floor cell at y 0. A basic block fills the other end of the column, so
        /// generatedRange is advanced per column before the three plain columns that follow.
        /// </summary>
        private void GenerateTriFireballLauncher()
        {
            AdvancedElement.ElementDirection dir =
                CommonTools.Random.Next(0, 2) == 0 ? AdvancedElement.ElementDirection.Down : AdvancedElement.ElementDirection.Left;

            int order = CommonTools.Random.Next(2) == 0 ? -1 : 1;
            float timeOffset = (CommonTools.Random.Next(12)/10.0f);
            for (int i = 0; i < 3; i++)
            {
                FireballLauncher fireballLauncher = new FireballLauncher(ElementType.FireballLauncher);
                fireballLauncher.direction = dir;

                fireballLauncher.basePosition = new Vector3(generatedRange, fireballLauncher.direction == AdvancedElement.ElementDirection.Down ? 7 : 0, 0.0f);
                AddElement(fireballLauncher);
                fireballLauncher.waitTime = 1.2f;
                fireballLauncher.timeOffset = i*0.2f * order + timeOffset;
                fireballLauncher.Initialize();
                fireballLauncher.Reset();

                Element basicBlock = CreateElementByType(ElementType.BasicBlock);
                basicBlock.basePosition = new Vector3(generatedRange, fireballLauncher.direction == AdvancedElement.ElementDirection.Down ? 0 : 7, 0.0f);
                AddElement(basicBlock);

                generatedRange++;
            }

            GenerateTopBottom(3);
        }

        /// <summary>
        /// Single-launcher version of the above: the launcher sits in the ceiling or floor cell
        /// according to its random direction, a block closes the opposite end, and three plain
        /// columns follow.
        /// </summary>
        private void GenerateFireballLauncher()
        {
            FireballLauncher fireballLauncher = new FireballLauncher(ElementType.FireballLauncher);
            fireballLauncher.direction =
                CommonTools.Random.Next(0, 2) == 0 ? AdvancedElement.ElementDirection.Down : AdvancedElement.ElementDirection.Left;

            fireballLauncher.basePosition = new Vector3(generatedRange, fireballLauncher.direction == AdvancedElement.ElementDirection.Down ? 7 : 0, 0.0f);
            AddElement(fireballLauncher);
            fireballLauncher.waitTime = 0.9f;
            fireballLauncher.Initialize();
            fireballLauncher.Reset();
            fireballLauncher.timeOffset = (CommonTools.Random.Next(12)/10.0f);

            Element basicBlock = CreateElementByType(ElementType.BasicBlock);
            basicBlock.basePosition = new Vector3(generatedRange, fireballLauncher.direction == AdvancedElement.ElementDirection.Down ? 0 : 7, 0.0f);
            AddElement(basicBlock);

            generatedRange++;

            GenerateTopBottom(3);
        }

        /// <summary>
        /// Queues a basic block at (generatedRange + x, y) without moving generatedRange, so
        /// pattern cells are placed relative to the pattern's first column.
        /// </summary>
        private void PlaceBlock(int x, int y)
        {
            Element element = CreateElementByType(ElementType.BasicBlock);
            element.basePosition = new Vector3(generatedRange + x, y, 0.0f);
            AddElement(element);
        }

        /// <summary>
        /// A wall column with a three-cell gap starting at a random height of 1 to 4, plus spike
        /// traps on the cells just above (pointing down) and just below (pointing up) the gap. For
        /// spike = 2, blocks fill heights 1, 5 and 6, the gap is 2 to 4, and traps sit at 5 and 1,
        /// sharing those cells with the blocks.
        /// </summary>
        private void GenerateSpikedHole()
        {
            int spike = CommonTools.Random.Next(1, 5);
            for (int i = 1; i < 7; i++)
            {
                if (i != spike && i != spike + 1 && i != spike + 2)
                {
                    Element element = CreateElementByType(ElementType.BasicBlock);
                    element.basePosition = new Vector3(generatedRange, i, 0.0f);
                    AddElement(element);
                }
            }

            SpikeTrap spikeTrap = (SpikeTrap)CreateElementByType(ElementType.SpikeTrap);
            spikeTrap.basePosition = new Vector3(generatedRange, spike + 3, 0.0f);
            spikeTrap.baseDirection = AdvancedElement.ElementDirection.Down;
            spikeTrap.Initialize();
            spikeTrap.Reset();
            AddElement(spikeTrap);

            SpikeTrap spikeTrapUp = (SpikeTrap)CreateElementByType(ElementType.SpikeTrap);
            spikeTrapUp.basePosition = new Vector3(generatedRange, spike - 1, 0.0f);
            spikeTrapUp.baseDirection = AdvancedElement.ElementDirection.Up;
            spikeTrapUp.Initialize();
            spikeTrapUp.Reset();
            AddElement(spikeTrapUp);

            GenerateTopBottom(4);
        }

        /// <summary>
        /// Six pairs of blocks in every other column, each pair one cell higher than the previous
        /// and wrapping back down. The 14 plain columns that follow supply the floor and ceiling
        /// for the whole staircase.
        /// </summary>
        private void GenerateStaris()
        {
            PlaceBlock(0, 1);
            PlaceBlock(0, 4);
            PlaceBlock(2, 2);
            PlaceBlock(2, 5);
            PlaceBlock(4, 3);
            PlaceBlock(4, 6);
            PlaceBlock(6, 4);
            PlaceBlock(6, 1);
            PlaceBlock(8, 5);
            PlaceBlock(8, 2);
            PlaceBlock(10, 6);
            PlaceBlock(10, 3);

            GenerateTopBottom(14);
        }

        /// <summary>
        /// A fixed block layout around a door at column offset 6 and height 3, spanning ten columns
        /// whose floor and ceiling come from the closing GenerateTopBottom.
        /// </summary>
        private void GenerateDoor()
        {
            PlaceBlock(0, 1);
            PlaceBlock(0, 2);
            PlaceBlock(0, 5);
            PlaceBlock(0, 6);

            PlaceBlock(1, 2);
            PlaceBlock(1, 5);

            PlaceBlock(2, 2);
            PlaceBlock(2, 5);

            PlaceBlock(3, 2);
            PlaceBlock(3, 5);

            PlaceBlock(4, 4);
            PlaceBlock(5, 4);
            PlaceBlock(6, 4);

            Door door = (Door)CreateElementByType(ElementType.Door);
            door.basePosition = new Vector3(generatedRange + 6, 3, 0.0f);
            door.Initialize();
            door.Reset();
            AddElement(door);

            PlaceBlock(4, 2);
            PlaceBlock(4, 5);

            PlaceBlock(5, 2);

            PlaceBlock(6, 1);
            PlaceBlock(6, 2);
            PlaceBlock(6, 5);
            PlaceBlock(6, 6);

            GenerateTopBottom(10);
        }

        /// <summary>
        /// Like GenerateSpikedHole, but the gap stays at the same height for three consecutive
        /// columns and the trap pair sits in the middle one. Each wall column is added before
        /// GenerateTopBottom(1) advances generatedRange, so the three columns land side by side,
        /// followed by four plain columns.
        /// </summary>
        private void GenerateLongSpikedHole()
        {
            int spike = CommonTools.Random.Next(1, 5);
            SpikeTrap spikeTrap = (SpikeTrap)CreateElementByType(ElementType.SpikeTrap);
            spikeTrap.basePosition = new Vector3(generatedRange + 1, spike + 3, 0.0f);
            spikeTrap.baseDirection = AdvancedElement.ElementDirection.Down;
            spikeTrap.Initialize();
            spikeTrap.Reset();
            AddElement(spikeTrap);

            SpikeTrap spikeTrapUp = (SpikeTrap)CreateElementByType(ElementType.SpikeTrap);
            spikeTrapUp.basePosition = new Vector3(generatedRange + 1, spike - 1, 0.0f);
            spikeTrapUp.baseDirection = AdvancedElement.ElementDirection.Up;
            spikeTrapUp.Initialize();
            spikeTrapUp.Reset();
            AddElement(spikeTrapUp);

            for (int j = 0; j < 3; j++)
            {
                for (int i = 1; i < 7; i++)
                {
                    if (i != spike && i != spike + 1 && i != spike + 2)
                    {
                        Element element = CreateElementByType(ElementType.BasicBlock);
                        element.basePosition = new Vector3(generatedRange, i, 0.0f);
                        AddElement(element);
                    }
                }
                GenerateTopBottom(1);
            }

            GenerateTopBottom(4);
        }

        /// <summary>
        /// A gap two cells high that steps down one cell per column over three columns. For
        /// position 5, the open heights are 5 and 4 in column 0, 4 and 3 in column 1, and 3 and 2
        /// in column 2. Columns are offset by j rather than by advancing generatedRange, so the six
        /// plain columns after cover the tunnel columns as well.
        /// </summary>
        private void GenerateTunnelDown()
        {
            int position = CommonTools.Random.Next(4, 7);
            for (int j = 0; j < 3; j++)
            {
                for (int i = 1; i < 7; i++)
                {
                    if (i != position - j && i != position - j - 1)
                    {
                        Element element = CreateElementByType(ElementType.BasicBlock);
                        element.basePosition = new Vector3(generatedRange + j, i, 0.0f);
                        AddElement(element);
                    }
                }
            }

            GenerateTopBottom(6);
        }

        private void GenerateHole()
        {
            // Next(1, 6) gives 1 to 5, so the two-cell gap at holePosition and holePosition + 1
            // always stays within heights 1 to 6.
            int holePosition = CommonTools.Random.Next(1, 6);
            for (int i = 1; i < 7; ++i)
            {
                if (i != holePosition && i != holePosition + 1)
                {
                    Element element = CreateElementByType(ElementType.BasicBlock);
                    element.basePosition = new Vector3(generatedRange, i, 0.0f);
                    AddElement(element);
                }
            }

            // Half the time a checkpoint is placed in the lower cell of the gap.
            if (CommonTools.Random.Next(0, 2) == 0)
            {
                Checkpoint element = (Checkpoint)CreateElementByType(ElementType.Checkpoint);
                element.basePosition = new Vector3(generatedRange, holePosition, 0.0f);
                element.Initialize();
                element.Reset();
                AddElement(element);
            }

            GenerateTopBottom(4);
        }

        /// <summary>
        /// Places a floor block at y 0 and a ceiling block at y 7 for each of the next count
        /// columns, then moves generatedRange past them. Every pattern ends with this call, which
        /// is the only way most patterns advance generatedRange.
        /// </summary>
        private void GenerateTopBottom(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Element element1 = CreateElementByType(ElementType.BasicBlock);
                element1.basePosition = new Vector3(generatedRange + i, 0.0f, 0.0f);
                AddElement(element1);

                Element element2 = CreateElementByType(ElementType.BasicBlock);
                element2.basePosition = new Vector3(generatedRange + i, 7, 0.0f);
                AddElement(element2);
            }

            generatedRange += count;
        }

        #endregion
    }
}
