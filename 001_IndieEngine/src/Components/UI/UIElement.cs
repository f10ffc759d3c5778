/*
 * Builds a tree of 2D interface nodes. Each element keeps its own scale, position and color, plus
 * separate modifier values that animations write, and combines them with every ancestor through
 * the parent link set in the constructor. PreUpdate freezes the resolved scale, position, color,
 * size and hidden flag into the protected draw fields, and the subclasses' Draw methods read only
 * those. A change made after PreUpdate therefore shows from the next PreUpdate on.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using IndieEngine.Components;

namespace IndieEngine.Components.UI
{
    public abstract class UIElement
    {
        /// <summary>
        /// Center is the first member, so it is the default for both alignment fields, and a new
        /// element is centered in its parent until told otherwise.
        /// </summary>
        public enum HorizontalAlignmentType { Center, Left, Right }
        public enum VerticalAlignmentType { Center, Top, Bottom }

        string name;
        float scale;
        float scaleModifier;
        Vector2 size;
        Vector2 position;
        Vector2 positionModifier;
        Color color;
        Color colorModifier;
        string onSelectAction;
        string onDeselectAction;
        HorizontalAlignmentType horizontalAlignment;
        VerticalAlignmentType verticalAlignment;
        
        UIGroup parent;

        public string Name { get { return name; } set { name = value; } }

        public string OnSelectAction { get { return onSelectAction; } set { onSelectAction = value; } }
        public string OnDeselectAction { get { return onDeselectAction; } set { onDeselectAction = value; } }

        public List<KeyValuePair<int, string>> OnKeyPressedActions { get { return onKeyPressedActions; } }

        /// <summary>
        /// A zero size means fill the container: the getter returns the parent's unscaled Size, or
        /// the viewport size when there is no parent. Because the parent's getter does the same,
        /// the lookup climbs to the first ancestor with a size set.
        /// </summary>
        public virtual Vector2 Size
        {
            get
            {
                if (size == Vector2.Zero)
                {
                    if (parent != null) return parent.Size;
                    return GraphicsModule.Get.ViewportSize;
                }
                return size;
            }
            set
            {
                size = value;
            }
        }

        public float Scale { get { return scale; } set { scale = value; } }
        public float ScaleModifier { get { return scaleModifier; } set { scaleModifier = value; } }

        public Vector2 Position { get { return position; } set { position = value; } }
        public Vector2 PositionModifier { get { return positionModifier; } set { positionModifier = value; } }

        public Color Color { get { return color; } set { color = value; } }
        public byte AlphaModifier { get { return colorModifier.A; } set { colorModifier.A = value; } }
        public Color ColorModifier { get { return colorModifier; } set { colorModifier = value; } }

        public HorizontalAlignmentType HorizontalAlignment { get { return horizontalAlignment; } set { horizontalAlignment = value; } }
        public VerticalAlignmentType VerticalAlignment { get { return verticalAlignment; } set { verticalAlignment = value; } }

        protected float scaleDrawValue;
        protected Vector2 positionDrawValue;
        protected Color colorDrawValue;
        protected Vector2 sizeDrawValue;
        protected bool isHiddenDrawValue;
        protected bool isHidden;
        public bool IsHidden { get { return isHidden; } set { isHidden = value; } }

        /// <summary>
        /// Scale and modifiers start at 1 and white so they are neutral in the products of
        /// GetFinalScale and GetFinalColor. A non-null parent gets this element appended to its
        /// child list, so creating an element is what puts it into the tree.
        /// </summary>
        public UIElement(UIGroup parent)
        {
            scale = 1;
            scaleModifier = 1;
            color = Color.White;
            colorModifier = Color.White;

            if (parent != null)
            {
                parent.AddChild(this);
                this.parent = parent;
            }
        }

        public abstract void Draw();

        // Does preparation that's required per frame
        public virtual void PreUpdate()
        {
            // Calculate drawvalues
            scaleDrawValue = GetFinalScale();
            positionDrawValue = GetFinalPosition();
            colorDrawValue = GetFinalColor();
            sizeDrawValue = Size;
            isHiddenDrawValue = isHidden;
        }

        public virtual UIElement FindElement(string name)
        {
            if (this.name != null && this.name.Equals(name))
                return this;
            return null;
        }

        List<KeyValuePair<int, string>> onKeyPressedActions;
        /// <summary>
        /// The list is created on first use, so OnKeyPressedActions returns null until a pair is
        /// added; adding the same key twice keeps both entries.
        /// </summary>
        public void AddOnKeyPressedAction(int key, string action)
        {
            if (OnKeyPressedActions == null)
                onKeyPressedActions = new List<KeyValuePair<int, string>>();

            onKeyPressedActions.Add( new KeyValuePair<int,string>(key, action) );
        }

        protected UIAnimation selectedAnimation;
        protected UIAnimation deselectedAnimation;

        /// <summary>
        /// The setter makes this element the animation's Target, so the value must not be null.
        /// </summary>
        public UIAnimation SelectedAnimation
        {
            set
            {
                selectedAnimation = value;
                selectedAnimation.Target = this;
            }
            get { return selectedAnimation; }
        }
        public UIAnimation DeselectedAnimation
        {
            set
            {
                deselectedAnimation = value;
                deselectedAnimation.Target = this;
            }
            get { return deselectedAnimation; }
        }

        /// <summary>
        /// Product of the scale chain from the root down: a parent at 0.5 and this element with
        /// Scale 2 and ScaleModifier 1 give 1.
        /// </summary>
        public float GetFinalScale()
        {
            float parentScale = 1;
            if (parent != null)
                parentScale = parent.GetFinalScale();

            return parentScale * scale * scaleModifier;
        }

        public Color GetFinalColor()
        {
            Color parentColor = Color.White;
            if (parent != null)
                parentColor = parent.GetFinalColor();
            
            // Colors are multiplied channel by channel as 0-to-1 vectors, so white is neutral; a
            // white parent and white color with a modifier alpha of 128 give an alpha of about
            // 0.5.
            return new Color( parentColor.ToVector4() * color.ToVector4() * colorModifier.ToVector4() );
        }

        public Vector2 GetFinalPosition()
        {
            Vector2 parentPosition;
            float parentScale;
            Vector2 parentSize;
            if (parent != null)
            {
                parentPosition = parent.GetFinalPosition();
                parentScale = parent.GetFinalScale();
                parentSize = parent.Size * parentScale;
            }
            else
            { 
                parentPosition = Vector2.Zero;
                Viewport viewport = GraphicsModule.Get.GraphicsDevice.Viewport;
                parentSize = new Vector2(viewport.Width, viewport.Height);
                parentScale = 1;
            }

            

            // Alignment works in screen units: the parent box is scaled by the parent's final
            // scale, and this element's size by its own scale, its modifier and that parent scale.
            // With a parent 800 wide at scale 1 and an element 100 wide at scale 1, Center adds
            // 350, Right adds 700 and Left adds nothing.
            Vector2 finalPosition = parentPosition;

            // Horizontal alignment
            if (horizontalAlignment == HorizontalAlignmentType.Center)
                finalPosition.X += (parentSize.X - Size.X * Scale * ScaleModifier * parentScale) * 0.5f;

            if (horizontalAlignment == HorizontalAlignmentType.Right)
                finalPosition.X += (parentSize.X - Size.X * Scale * ScaleModifier * parentScale);

            // Vertical alignment
            if (verticalAlignment == VerticalAlignmentType.Center)
                finalPosition.Y += (parentSize.Y - Size.Y * Scale * ScaleModifier * parentScale) * 0.5f;

            if (verticalAlignment == VerticalAlignmentType.Bottom)
                finalPosition.Y += (parentSize.Y - Size.Y * Scale * ScaleModifier * parentScale);

            // Position and PositionModifier are added last and unscaled, so they are pixel offsets
            // from the aligned spot.
            finalPosition += Position + PositionModifier;

            return finalPosition;
        }
    }
}
