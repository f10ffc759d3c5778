/*
 * D2Element is the abstract base of a 2D element tree whose inner nodes are D2Groups. Each
 * element's scale, rotation, depth, colour, flip and position combine its own value and modifier
 * with its parent's final value, which is found by recursing up the chain. PreUpdate snapshots
 * these final values into the protected draw fields, and subclasses' Draw implementations read
 * from those fields. Passing a parent to the constructor adds the element to that parent's
 * children.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
#endregion

namespace IndieEngine.Components.D2
{
    public abstract class D2Element
    {
        #region Properties/Fields

        public string Name { get { return name; } set { name = value; } }
        public bool IsFlipped { get; set; }
        public string OnSelectAction { get { return onSelectAction; } set { onSelectAction = value; } }
        public string OnDeselectAction { get { return onDeselectAction; } set { onDeselectAction = value; } }
        public List<KeyValuePair<int, string>> OnKeyPressedActions { get { return onKeyPressedActions; } }

        public virtual Vector2 Size
        {
            get
            {
                // A zero size means the element fills its parent, or the viewport when it has no
                // parent.
                if (size == Vector2.Zero)
                {
                    return parent != null ? parent.Size : GraphicsModule.Get.ViewportSize;
                }
                return size;
            }
            set
            {
                size = value;
                // Setting Size recentres the rotation pivot, so any custom RotationPivot must be
                // set after Size.
                rotationPivot = size / 2;
            }
        }

        public float Scale { get { return scale; } set { scale = value; } }
        public float ScaleModifier { get { return scaleModifier; } set { scaleModifier = value; } }

        public Vector2 Position
        {
            get
            {
                return position;
            }

            set
            {
                position = value;
            }
        }

        public float Rotation { get { return rotation; } set { rotation = value; } }
        public float RotationModifier { get { return rotationModifier; } set { rotationModifier = value; } }

        public float Depth { get { return depth; } set { depth = value; } }
        public float DepthModifier { get; set; }

        public Vector2 RotationPivot { get { return rotationPivot; } set { rotationPivot = value; } }
        public Vector2 PositionModifier { get { return positionModifier; } set { positionModifier = value; } }

        public Color Color { get { return color; } set { color = value; } }
        /// <summary>
        /// Reads and writes only the alpha channel of ColorModifier.
        /// </summary>
        public byte AlphaModifier { get { return colorModifier.A; } set { colorModifier.A = value; } }
        public Color ColorModifier { get { return colorModifier; } set { colorModifier = value; } }
        
        private float scale = 1;
        private float scaleModifier = 1;

        private string name;
        private Vector2 size;
        private Vector2 position;
        private Vector2 rotationPivot;
        private float rotation;
        private float rotationModifier;
        private Vector2 positionModifier;
        private float depth;

        private string onSelectAction;
        private string onDeselectAction;

        private Color color = Color.White;
        private Color colorModifier = Color.White;

        public enum HorizontalAlignmentType
        {
            Left,
            Center,
            Right
        }

        public HorizontalAlignmentType HorizontalAlignment { get { return horizontalAlignment; } set { horizontalAlignment = value; } }
        public enum VerticalAlignmentType
        {
            Top,
            Center,
            Bottom
        }
        public VerticalAlignmentType VerticalAlignment { get { return verticalAlignment; } set { verticalAlignment = value; } }

        public bool IsHidden { get { return isHidden; } set { isHidden = value; } }

        // Centred in the parent unless told otherwise; positions are offsets from there.
        private HorizontalAlignmentType horizontalAlignment = HorizontalAlignmentType.Center;
        private VerticalAlignmentType verticalAlignment = VerticalAlignmentType.Center;

        private D2Group parent;

        #region Drawing

        /// <summary>
        /// Snapshots taken in PreUpdate; Draw implementations use these, not the live properties.
        /// </summary>
        protected float scaleDrawValue;
        protected Vector2 positionDrawValue;
        protected float rotationDrawValue;
        protected float depthDrawValue;
        protected Color colorDrawValue;
        protected Vector2 sizeDrawValue;
        protected bool isHiddenDrawValue;
        protected bool isFlippedDrawValue;

        #endregion

        #region Actions

        /// <summary>
        /// Null until the first AddOnKeyPressedAction, so OnKeyPressedActions can return null.
        /// </summary>
        private List<KeyValuePair<int, string>> onKeyPressedActions;

        #endregion

        #region Animations
        protected D2Animation selectedAnimation;
        protected D2Animation deselectedAnimation;
        #endregion

        #region Visibility
        protected bool isHidden;
        #endregion

        #endregion

        #region Base D2 Element Methods
        public abstract void Draw(Vector2 screenOffset);

        /// <summary>
        /// An element with a null name never matches.
        /// </summary>
        public virtual D2Element FindElement(string name)
        {
            if (this.name != null && this.name.Equals(name))
                return this;
            return null;
        }

        public D2Animation SelectedAnimation
        {
            get
            {
                return selectedAnimation;
            }
            set
            {
                // Points the animation at this element; assigning null throws when the setter
                // dereferences it.
                selectedAnimation = value;
                selectedAnimation.Target = this;
            }
        }
        public D2Animation DeselectedAnimation
        {
            get
            {
                return deselectedAnimation;
            }
            set
            {
                deselectedAnimation = value;
                deselectedAnimation.Target = this;
            }
        }

        public D2Group Parent { get { return parent; } }

        public float GetFinalScale()
        {
            float parentScale = 1.0f;
            if (parent != null)
                parentScale = parent.GetFinalScale();
            // Example: parent chain scale 2, own scale 1.5 and modifier 1 give 3.
            return parentScale * scale * scaleModifier;
        }

        public float GetFinalRotation()
        {
            float parentRotation = 0;
            if (parent != null)
            {
                parentRotation = parent.GetFinalRotation();
            }
            // Rotation and depth add up the chain instead of multiplying.
            float finalRotation = parentRotation + rotation + RotationModifier;
            return finalRotation;
        }

        public float GetFinalDepth()
        {
            float parentDepth = 0;
            if (parent != null)
            {
                parentDepth = parent.GetFinalDepth();
            }
            float finalDepth = parentDepth + Depth + DepthModifier;
            return finalDepth;
        }

        public Color GetFinalColor()
        {
            Color parentColor = Color.White;
            if (parent != null)
            {
                parentColor = parent.GetFinalColor();
            }
            
            // Colours multiply channel by channel as floats, so a white parent leaves the child
            // unchanged and a half-alpha parent halves the child's alpha.
            return new Color(parentColor.ToVector4() * color.ToVector4() * colorModifier.ToVector4());
        }

        public bool GetFinalFlip()
        {
            bool isParentFlipped = false;
            if (parent != null)
                isParentFlipped = parent.GetFinalFlip();
            // Flips combine as exclusive-or, so two flips along the chain cancel.
            return isParentFlipped != IsFlipped;
        }

        public Vector2 GetFinalPosition()
        {
            Vector2 parentPosition;
            float parentScale;
            Vector2 parentSize;
            float parentRotation;
            Vector2 parentRotationPivot;
            bool parentFlip;

            if (parent != null)
            {
                parentPosition = parent.GetFinalPosition();
                parentScale = parent.GetFinalScale();
                // The parent's size is scaled by the parent's final scale.
                parentSize = parent.Size * parentScale;
                parentRotation = parent.GetFinalRotation();
                parentRotationPivot = parent.RotationPivot;
                parentFlip = parent.GetFinalFlip();
            }
            else
            {
                parentPosition = Vector2.Zero;
                // With no parent, the frame is the graphics device's viewport at the origin,
                // unrotated and unflipped.
                Viewport viewport = GraphicsModule.Get.GraphicsDevice.Viewport;
                parentSize = new Vector2(viewport.Width, viewport.Height);
                parentScale = 1;
                parentRotation = 0;
                parentRotationPivot = Vector2.Zero;
                parentFlip = false;
            }
            float finalScale = (Scale * ScaleModifier) * parentScale;
            Vector2 finalPosition = parentPosition;
            Vector2 finalPositionModifier = new Vector2(parentFlip != IsFlipped ? -1 : 1, 1);

            if (horizontalAlignment == HorizontalAlignmentType.Center)
                finalPosition.X += (parentSize.X - Size.X * finalScale) / 2.0f;
            // Under a flipped parent, Left and Right swap roles.
            if ((horizontalAlignment == HorizontalAlignmentType.Right && !parentFlip) || (horizontalAlignment == HorizontalAlignmentType.Left && parentFlip))
                finalPosition.X += (parentSize.X - Size.X * finalScale);

            if (verticalAlignment == VerticalAlignmentType.Center)
                finalPosition.Y += (parentSize.Y - Size.Y * finalScale) / 2.0f;
            if (verticalAlignment == VerticalAlignmentType.Bottom)
                finalPosition.Y += (parentSize.Y - Size.Y * finalScale);

            // Scaled position and pivot offsets are rotated by the parent's rotation and corrected
            // by the pivot difference. X is negated when this element's flip differs from its
            // parent's. With zero rotation the pivot terms cancel, leaving (Position +
            // PositionModifier) * parentScale.
            finalPosition += (Vector2.Transform(rotationPivot * finalScale + (Position + PositionModifier) * parentScale - parentRotationPivot * finalScale, Matrix.CreateRotationZ(parentRotation)) + (parentRotationPivot - rotationPivot) * finalScale)
                * finalPositionModifier;

            return finalPosition;
        }
        #endregion

        /// <summary>
        /// Constructs a new D2Element.
        /// </summary>
        public D2Element(D2Group parent)
        {
            if (parent != null)
            {
                // The element joins the parent's children before the parent field is stored; a
                // null parent makes this element a root.
                parent.AddChild(this);
                this.parent = parent;
            }
        }

        public virtual void PreUpdate()
        {
            // The snapshot must run before Draw, since Draw reads only these fields.
            Profiler.start("D2Element.PreUpdate");

            isFlippedDrawValue = GetFinalFlip();
            scaleDrawValue = GetFinalScale();
            positionDrawValue = GetFinalPosition();
            Color c = GetFinalColor();
            // Converts the colour to premultiplied alpha. Example: alpha 128 scales RGB by about
            // 0.5.
            colorDrawValue = new Color(c.R, c.G, c.B) * (c.A / 255f);
            sizeDrawValue = Size;
            isHiddenDrawValue = isHidden;
            // Rotation is negated when the final flip is set.
            rotationDrawValue = GetFinalRotation() * (isFlippedDrawValue ? -1 : 1);
            depthDrawValue = GetFinalDepth();

            Profiler.end("D2Element.PreUpdate");
        }

        public virtual void PostUpdate()
        {
        }

        public void AddOnKeyPressedAction(int key, string action)
        {
            if (OnKeyPressedActions == null)
                onKeyPressedActions = new List<KeyValuePair<int, string>>();
            // Duplicate keys are allowed and are kept in insertion order.
            onKeyPressedActions.Add(new KeyValuePair<int, string>(key, action));
        }

        public virtual void OnSelected()
        {
        }

        public virtual void OnDeselected()
        {
        }

        public virtual void AlignToCenter()
        {
            horizontalAlignment = HorizontalAlignmentType.Center;
            verticalAlignment = VerticalAlignmentType.Center;
        }
    }
}
