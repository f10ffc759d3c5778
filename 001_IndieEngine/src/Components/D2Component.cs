/*
 * Holds a tree of 2D elements under a root D2Group, draws it through GraphicsModule as either a
 * game-world drawable or a UI drawable, and runs D2Animation objects against it. Each frame,
 * PreUpdate applies the pending hidden flag, starts queued animations and forwards to the tree.
 * Update then advances running animations and drops the finished ones, and Draw renders the root
 * unless the component is hidden or disabled. Animations can be kept by name in a dictionary and
 * grouped into named sets that are played together. The element tree and the animation collections
 * can each be written to XML and read back, using invariant-culture numbers and element tags that
 * match runtime type names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using IndieEngine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using IndieEngine.Components.D2;
using System.Globalization;

namespace IndieEngine.Components{

    public class D2Component : GameObjectComponent, GraphicsModule.Drawable2D
    {
        /// <summary>
        /// Root of the element tree; it has no parent and the constructor names it "Root".
        /// StoreElementsToFile writes only its children, not its own properties.
        /// </summary>
        private D2Group root = new D2Group(null);

        /// <summary>
        /// Get the root of the element hierarchy of this component
        /// </summary>
        public D2Group Root
        {
            get { return root; }
        }

        /// <summary>
        /// Decides which GraphicsModule list the component is registered in and removed from; fixed
        /// at construction.
        /// </summary>
        private bool isUIComponent;

        /// <summary>
        /// Draw reads isHidden, while the IsHidden setter writes willBeHidden; PreUpdate copies one
        /// into the other, so a hide or show request takes effect at the next PreUpdate rather than
        /// mid-frame.
        /// </summary>
        private bool isHidden;
        private bool willBeHidden;
        /// <summary>
        /// Set once the UI component has been registered in PreUpdate, so that registration happens
        /// only once.
        /// </summary>
        private bool addedToGraphicsModule = false;

        /// <summary>
        /// Get or Set wether this element is hidden
        /// </summary>
        public bool IsHidden
        {
            get { return isHidden; }
            // Reading IsHidden right after setting it still returns the old value until PreUpdate
            // runs.
            set { willBeHidden = value; }
        }

        /// <summary>
        /// Animations requested by PlayAnimation or PlayAnimationSet, waiting for the next
        /// PreUpdate to start them.
        /// </summary>
        private List<D2Animation> animationsToBePlayed = new List<D2Animation>();
        /// <summary>
        /// Animations that Update currently advances; protected so subclasses can check whether any
        /// are still running.
        /// </summary>
        protected List<D2Animation> playedAnimations = new List<D2Animation>();
        /// <summary>
        /// Named animations, filled by LoadAnimationsFromFile and written by SaveAnimationsToFile;
        /// saved set entries refer to these by name.
        /// </summary>
        private Dictionary<string, D2Animation> animations = new Dictionary<string, D2Animation>();
        private Dictionary<string, List<D2Animation>> animationSets = new Dictionary<string, List<D2Animation>>();
        /// <summary>
        /// Parallax factor for the root: 1 leaves Root.Position alone, and any other value makes
        /// PreUpdate follow the 2D camera offset partially.
        /// </summary>
        public float ScrollingSpeedFactor { get; set; }

        public Dictionary<string, List<D2Animation>> AnimationSets
        {
            get { return animationSets; }
        }

        public Dictionary<string, D2Animation> Animations
        {
            get { return animations; }
        }

        /// <summary>
        /// True if this component is playing any animations
        /// </summary>
        public bool IsPlayingAnimation
        {
            get 
            {
                // Queued animations count as playing, so this is true from the moment
                // PlayAnimation is called, before PreUpdate starts them.
                return playedAnimations.Count > 0 || animationsToBePlayed.Count > 0;
            }
        }


        /// <summary>
        /// Construct a D2Component
        /// </summary>
        /// <param name="owner">The owner of this component</param>
        /// <param name="isUIComponent">True if the components needs to be added to the UI list of drawables. Adding it there results in the component being bahind all other game objects</param>
        public D2Component(GameObject owner, bool isUIComponent)
            : base(owner)
        {
            this.isUIComponent = isUIComponent;

            // A UI root is sized from the viewport's title safe area and centered; a game root
            // covers the full viewport.
            if (isUIComponent)
            {
                Rectangle titleSafeRectangle = GraphicsModule.Get.GraphicsDevice.Viewport.TitleSafeArea;

                // Outside Xbox the safe area shrinks by 10% on each side. Example for a 1280x720
                // area at (0,0): X becomes 128, Y becomes 72, Width becomes 1280-256=1024 and
                // Height becomes 720-144=576. Width and Height subtract twice the new X and Y,
                // which include the area's own offset.
                if (!PlatformModule.IsXbox)
                {
                    titleSafeRectangle = GraphicsModule.Get.GraphicsDevice.Viewport.TitleSafeArea;
                    titleSafeRectangle.X = titleSafeRectangle.X + (int)(titleSafeRectangle.Width * 0.1);
                    titleSafeRectangle.Y = titleSafeRectangle.Y + (int)(titleSafeRectangle.Height * 0.1);
                    titleSafeRectangle.Width = titleSafeRectangle.Width - titleSafeRectangle.X * 2;
                    titleSafeRectangle.Height = titleSafeRectangle.Height - titleSafeRectangle.Y * 2;
                }

                Root.Size = new Vector2(titleSafeRectangle.Width, titleSafeRectangle.Height);
                root.VerticalAlignment = D2Group.VerticalAlignmentType.Center;
                root.HorizontalAlignment = D2Group.HorizontalAlignmentType.Center;
            }
            else
            {
                Root.Size = GraphicsModule.Get.ViewportSize;

                // A game component with an owner is registered for drawing at once; the static
                // loader passes null here and registers it afterwards. UI components register in
                // PreUpdate instead.
                if (owner != null)
                {
                    GraphicsModule.Get.AddDrawableGame2D(this);
                }
            }

            Root.Name = "Root";
            ScrollingSpeedFactor = 1;
        }




        /// <summary>
        /// Update the components, start animations and call PreUpdate of all children
        /// </summary>
        public override void PreUpdate()
        {
            base.PreUpdate();

            // UI registration waits for the first PreUpdate instead of happening in the
            // constructor; addedToGraphicsModule keeps it from being added twice.
            if (isUIComponent && !addedToGraphicsModule)
            {
                GraphicsModule.Get.AddDrawableUI2D(this);
                addedToGraphicsModule = true;

            }

            // Parallax: the root is shifted by the part of the camera offset it should not follow.
            // Example: factor 0.5 with camera offset (200, 0) gives Root.Position (100, 0).
            if (ScrollingSpeedFactor != 1)
            {
                Root.Position = GraphicsModule.Get.D2CameraOffset * (1f - ScrollingSpeedFactor);
            }

            isHidden = willBeHidden;

            foreach (D2Animation animation in animationsToBePlayed)
            {

                // An animation that is already running is left alone rather than restarted, and an
                // animation queued twice in one frame is started only once.
                if (!playedAnimations.Contains(animation))
                {//animation not already playing
                    animation.Restart();
                    playedAnimations.Add(animation);
                }
            }

            animationsToBePlayed.Clear();
            // The element tree's PreUpdate runs after this frame's animations have been started.
            root.PreUpdate();
        }


        /// <summary>
        /// Call PostUpdate of all children
        /// </summary>
        public override void PostUpdate()
        {
            base.PostUpdate();
            root.PostUpdate();
        }



        /// <summary>
        /// Add the given animation to a set of animations, e.g. a menu set
        /// </summary>
        /// <param name="animation">animation to be added</param>
        /// <param name="animationSetName">the animation set to be added to</param>
        public void AddAnimationToSet(D2Animation animation, String animationSetName)
        {
            if (!animationSets.ContainsKey(animationSetName))
            {//create animated set
                // A set is created the first time its name is used; the list accepts the same
                // animation more than once.
                animationSets.Add(animationSetName, new List<D2Animation>());
            }
            animationSets[animationSetName].Add(animation);
        }

        /// <summary>
        /// Play the animations in the given animation set
        /// </summary>
        /// <param name="name">Name of set to be played</param>
        public void PlayAnimationSet(String name)
        {
            // The set indexer throws KeyNotFoundException if no set has this name. Animations are
            // only queued here and start at the next PreUpdate.
            foreach (D2Animation animation in animationSets[name])
            {
                animationsToBePlayed.Add(animation);
            }
        }

        /// <summary>
        /// Stop all played animations
        /// </summary>
        public void StopAllAnimations()
        {
            // Only running animations are dropped; anything queued since the last PreUpdate still
            // starts.
            playedAnimations.Clear();
        }

        /// <summary>
        /// Play the given animation
        /// </summary>
        /// <param name="animation">animation to play</param>
        public void PlayAnimation(D2Animation animation)
        {
            // Queued, not started; PreUpdate restarts it unless it is already in playedAnimations.
            animationsToBePlayed.Add(animation);
        }



        /// <summary>
        /// Update all played animations
        /// </summary>
        /// <param name="timeSpan">time passed since last frame</param>
        public override void Update(TimeSpan timeSpan)
        {
            // All running animations advance first, and a second pass removes the finished ones.
            foreach (D2Animation animation in playedAnimations)
            {
                animation.Update(timeSpan);
            }

            for (int i = 0; i < playedAnimations.Count; i++)
            {
                D2Animation animation = playedAnimations[i];
                if (animation.IsFinished)
                {
                    playedAnimations.RemoveAt(i);
                    // Step back after RemoveAt so the element that moved into slot i is not
                    // skipped.
                    i--;

                }
            }

        }




        /// <summary>
        /// Draw all elements in hierachy
        /// </summary>
        /// <param name="screenOffset">offset based on camera position</param>
        public virtual void Draw(Vector2 screenOffset)
        {
            // Uses the hidden state latched in PreUpdate together with the component's Enabled
            // flag.
            if (!isHidden && Enabled)
                Root.Draw(screenOffset);
        }


        /// <summary>
        /// Remove the component from its owner, etc.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            // Removes the component from the same list that the constructor or PreUpdate added it
            // to.
            if (isUIComponent)
            {
                GraphicsModule.Get.RemoveDrawableUI2D(this);
            }
            else
                GraphicsModule.Get.RemoveDrawableGame2D(this);
        }

        /// <summary>
        /// Clear all animations
        /// </summary>
        public void ClearAnimations()
        {
            // Clears the sets, the running animations and the named animations; the pending queue
            // is left as it is.
            animationSets.Clear();
            playedAnimations.Clear();
            animations.Clear();
        }




        #region methods to store and load elements



        /// <summary>
        /// Adds the given element to the XDocument
        /// </summary>
        /// <param name="element">element to be added</param>
        /// <param name="parent">parent element of the XDocument</param>
        private void AddElementToDocument(D2Element element, XElement parent)
        {

            // The XML tag is the runtime type name, which ProcessElement compares against when
            // loading.
            XElement xmlElement = new XElement(element.GetType().Name);

            parent.Add(xmlElement);

            // An image's texture path is written only when it is set, while a D2Text always gets a
            // text attribute.
            if (element is D2Image)
            {
                D2Image image = (D2Image)element;
                if (image.TexturePath != null)
                    xmlElement.SetAttributeValue("texturePath", image.TexturePath);
            }
            if (element is D2Text)
            {
                D2Text text = (D2Text)element;
                xmlElement.SetAttributeValue("text", text.Text);
            }
            // Numeric attributes equal to 0, and a White color, are left out, so loading leaves
            // those properties at whatever the element's constructor sets. Numbers use invariant
            // culture, so 1.5 is written as "1.5" whatever the machine's locale.
            if (element.Size.X != 0)
                xmlElement.SetAttributeValue("sizeX", element.Size.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (element.Size.Y != 0)
                xmlElement.SetAttributeValue("sizeY", element.Size.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (element.Name != null)
                xmlElement.SetAttributeValue("name", element.Name);
            if (element.Position.X != 0)
                xmlElement.SetAttributeValue("positionX", element.Position.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (element.Position.Y != 0)
                xmlElement.SetAttributeValue("positionY", element.Position.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (element.Rotation != 0)
                xmlElement.SetAttributeValue("rotation", element.Rotation.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (element.RotationPivot.X != 0)
                xmlElement.SetAttributeValue("rotationPivotX", element.RotationPivot.X.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (element.RotationPivot.Y != 0)
                xmlElement.SetAttributeValue("rotationPivotY", element.RotationPivot.Y.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (element.Scale != 0)
                xmlElement.SetAttributeValue("scale", element.Scale.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // Color is stored as its packed 32-bit value and unpacked with
            // CommonTools.UnpackColorValue on load.
            if (element.Color != Color.White)
                xmlElement.SetAttributeValue("color", element.Color.PackedValue.ToString(CultureInfo.InvariantCulture.NumberFormat));
            if (element.Depth != 0)
                xmlElement.SetAttributeValue("depth", element.Depth.ToString(CultureInfo.InvariantCulture.NumberFormat));


            // Groups recurse, so each child is nested inside its group's XML element in Children
            // order.
            if (element is D2Group)
            {
                D2Group group = (D2Group)element;

                foreach (D2Element nextElement in group.Children)
                {
                    AddElementToDocument(nextElement, xmlElement);
                }
            }

        }


        /// <summary>
        /// Store all elements to an xml file at the given path
        /// </summary>
        /// <param name="filePath">a absolute path</param>
        public void StoreElementsToFile(String filePath)
        {
            // FileMode.Create replaces any existing file at this path.
            System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);

            XDocument xmlDoc = new XDocument(new XElement("Root"));
            xmlDoc.Declaration = new XDeclaration("1.0", "", "");
            // The component's scrolling factor is stored on the XML root, where
            // LoadElementsFromFile reads it back.
            xmlDoc.Root.SetAttributeValue("scrollingSpeedFactor", ScrollingSpeedFactor.ToString(CultureInfo.InvariantCulture.NumberFormat));

            // Only Root's children are written; loading adds them under the receiving component's
            // Root.
            foreach (D2Element element in root.Children)
            {
                AddElementToDocument(element, xmlDoc.Root);
            }


            xmlDoc.Save(stream);
            stream.Close();
        }


        /// <summary>
        /// Recursive method to construct a D2Element based on the given xml element
        /// </summary>
        /// <param name="xElement">element xml element</param>
        /// <param name="parentElement">The parent element</param>
        private static void ProcessElement(XElement xElement, D2Group parentElement)
        {
            D2Element element = null;

            // The tag is compared with the type names D2Group, D2Text and D2Image, as written by
            // AddElementToDocument; each new element gets parentElement in its constructor.
            if (xElement.Name.ToString().Equals(typeof(D2Group).Name))
            {
                element = new D2Group(parentElement);
            }
            if (xElement.Name.ToString().Equals(typeof(D2Text).Name))
            {
                element = new D2Text(parentElement);
            }
            if (xElement.Name.ToString().Equals(typeof(D2Image).Name))
            {
                element = new D2Image(parentElement);
            }


            //copy all attributes to element
            foreach (XAttribute attribute in xElement.Attributes())
            {


                // Attributes are applied in document order. SetX and SetY replace one component of
                // the vector and keep the other, so for example sizeX and sizeY may appear in
                // either order.
                if (attribute.Name.ToString().Equals("name"))
                {
                    element.Name = attribute.Value;
                }
                if (attribute.Name.ToString().Equals("sizeX"))
                {
                    element.Size = element.Size.SetX(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
                }
                if (attribute.Name.ToString().Equals("sizeY"))
                {
                    element.Size = element.Size.SetY(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
                }
                if (attribute.Name.ToString().Equals("positionX"))
                {
                    element.Position = element.Position.SetX(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
                }
                if (attribute.Name.ToString().Equals("positionY"))
                {
                    element.Position = element.Position.SetY(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
                }
                if (attribute.Name.ToString().Equals("rotation"))
                {
                    element.Rotation = float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat);
                }
                if (attribute.Name.ToString().Equals("rotationPivotX"))
                {
                    element.RotationPivot = element.RotationPivot.SetX(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));

                }
                if (attribute.Name.ToString().Equals("rotationPivotY"))
                {
                    element.RotationPivot = element.RotationPivot.SetY(float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));

                }
                if (attribute.Name.ToString().Equals("scale"))
                {
                    element.Scale = float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat);
                }
                if (attribute.Name.ToString().Equals("color"))
                {
                    // The color is parsed as an unsigned packed value, matching the PackedValue
                    // written on save.
                    element.Color = CommonTools.UnpackColorValue(uint.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat));
                }
                if (attribute.Name.ToString().Equals("depth"))
                {
                    element.Depth = float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat);
                }
                // The path is kept on the image, and the texture is loaded through
                // IndieGame.Get.Content using that path as the asset name.
                if (element is D2Image && attribute.Name.ToString().Equals("texturePath"))
                {
                    D2Image image = (D2Image)element;
                    string path = attribute.Value;
                    image.TexturePath = path;
                    image.Image = IndieGame.Get.Content.Load<Texture2D>(path);
                }
                if (element is D2Text && attribute.Name.ToString().Equals("text"))
                {
                    D2Text text = (D2Text)element;
                    text.SetText(attribute.Value);
                }
            }

            // Only groups read nested XML elements; any child tags under a text or image element
            // are not read.
            if (element is D2Group)
            {

                foreach (XElement n in xElement.Elements())
                {
                    ProcessElement(n, element as D2Group);
                }

            }

        }

        /// <summary>
        /// Creates a reader for the given stream that does not process document type definitions
        /// </summary>
        /// <param name="stream">stream to be read</param>
        private static XmlReader CreateSafeReader(System.IO.Stream stream)
        {
            // DtdProcessing.Prohibit makes the reader throw an XmlException when it meets a
            // DOCTYPE declaration; IgnoreWhitespace drops whitespace-only nodes between elements.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.IgnoreWhitespace = true;
            return XmlReader.Create(stream, settings);
        }

        /// <summary>
        /// Load all specified elements to the root of this component
        /// </summary>
        /// <param name="filePath">path of the file to be loaded</param>
        public void LoadElementsFromFile(String filePath)
        {
            XDocument xmlDocument;
            // The stream and reader are disposed once the whole document is in memory;
            // FileShare.None keeps the file from being opened elsewhere while it is read.
            using (System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
            using (XmlReader reader = CreateSafeReader(stream))
                xmlDocument = XDocument.Load(reader);

            // Only scrollingSpeedFactor is read from the root; any other root attribute is
            // ignored.
            foreach (XAttribute attribute in xmlDocument.Root.Attributes())
            {
                if (attribute.Name.ToString().Equals("scrollingSpeedFactor"))
                {
                    ScrollingSpeedFactor = float.Parse(attribute.Value, CultureInfo.InvariantCulture.NumberFormat);
                }
            }

            // Loaded elements are added to the existing Root, and earlier children remain.
            foreach (XElement elm in xmlDocument.Root.Elements())
            {
                ProcessElement(elm, Root);
            }
        }

        /// <summary>
        /// Loads the elements from the given file into a new component
        /// </summary>
        /// <param name="filePath">the path of the file</param>
        /// <param name="gameObject">The owner for the new component</param>
        /// <param name="isUIComponent">True if the component should be an ui-Component. False if it's in the scene</param>
        /// <returns>the new component</returns>
        public static D2Component LoadElementsFromFile(String filePath, GameObject gameObject, bool isUIComponent)
        {
            // The component is built without an owner so that the constructor does not register
            // it. A game component is registered below once the owner is set; a UI component
            // registers itself in its first PreUpdate.
            D2Component component = new D2Component(null, isUIComponent);
            component.LoadElementsFromFile(filePath);
            component.Owner = gameObject;
            gameObject.AddComponent(component);
            if (!isUIComponent)
                GraphicsModule.Get.AddDrawableGame2D(component);
            return component;
        }


        public void SaveAnimationsToFile(string filePath)
        {
            // FileMode.Create overwrites any existing file.
            System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);

            XDocument xmlDoc = new XDocument(new XElement("Root"));
            xmlDoc.Declaration = new XDeclaration("1.0", "", "");


            // Every named animation writes itself under Root first, so its element comes before
            // any AnimationSet that names it.
            foreach (D2Animation animation in animations.Values)
            {
                animation.SaveToXMLElement(xmlDoc.Root);
            }

            string[] animationSetNames = AnimationSets.Keys.ToArray();
            for (int i = 0; i < animationSetNames.Length; i++)
            {
                // Each set becomes an AnimationSet element whose Animation entries store only the
                // animation's Name; loading resolves that name again through the animations
                // dictionary.
                XElement setElement = new XElement("AnimationSet");
                xmlDoc.Root.Add(setElement);
                setElement.SetAttributeValue("name", animationSetNames[i]);

                foreach (D2Animation animation in animationSets[animationSetNames[i]])
                {
                    XElement animationElement = new XElement("Animation");
                    setElement.Add(animationElement);
                    animationElement.SetAttributeValue("name", animation.Name);
                }
            }

            xmlDoc.Save(stream);
            stream.Close();
        }





        public void LoadAnimationsFromFile(string filePath)
        {
            XDocument xmlDocument;
            using (System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
            using (XmlReader reader = CreateSafeReader(stream))
                xmlDocument = XDocument.Load(reader);

            // Named animations are replaced, but animationSets is not cleared, so sets read from
            // the file are appended to any sets already present.
            animations.Clear();

            foreach (XElement elm in xmlDocument.Root.Elements())
            {
                // Dictionary.Add throws ArgumentException when two animations share a name.
                if (elm.Name.ToString().Equals("D2Animation"))
                {
                    D2Animation animation = D2Animation.LoadFromXMLElement(elm, this);
                    animations.Add(animation.Name, animation);
                }

                // Set entries look names up in the dictionary as it stands at this point, so each
                // referenced D2Animation element must come earlier in the file, which is the order
                // SaveAnimationsToFile writes. An unknown name throws KeyNotFoundException.
                if (elm.Name.ToString().Equals("AnimationSet"))
                {
                    // First() throws InvalidOperationException when the set element has no name
                    // attribute.
                    String animationSetName = elm.Attributes("name").First().Value;

                    foreach (XElement animationElement in elm.Elements())
                    {
                        if (animationElement.Name.ToString().Equals("Animation"))
                        {
                            AddAnimationToSet(animations[animationElement.Attribute("name").Value], animationSetName);
                        }
                    }
                }

            }
        }



        #endregion

    }
}
