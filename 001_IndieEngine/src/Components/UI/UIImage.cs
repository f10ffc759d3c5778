/*
 * Draws one texture stretched over the element's scaled box, tinted with the resolved color;
 * assigning the texture also sizes the element to the texture's pixel dimensions.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using IndieEngine.Components;

namespace IndieEngine.Components.UI
{
    public class UIImage : UIElement
    {
        Texture2D image;
        public Texture2D Image { get { return image; } set { image = value; if (image == null) throw new Exception("Image can't be null"); Size = new Vector2(image.Width, image.Height); } }

        Texture2D imageDrawValue;

        /// <summary>
        /// Leaves the texture unset; Image must be assigned before the first Draw, which asserts it
        /// is present.
        /// </summary>
        public UIImage(UIGroup parent)
            : base(parent)
        {}

        public UIImage(UIGroup parent, Texture2D image):base(parent)
        {
            Image = image;
        }

        public override void PreUpdate()
        {
            base.PreUpdate();

            imageDrawValue = image;
        }

        public override void Draw()
        {
            if (isHiddenDrawValue)
                return;

            // Nothing is drawn when the element is fully transparent or scaled to zero.
            if (colorDrawValue.A == 0 || scaleDrawValue == 0)
                return;

            System.Diagnostics.Trace.Assert(imageDrawValue != null);
            GraphicsModule.Get.SpriteBatch.Draw(imageDrawValue,
                new Rectangle((int)positionDrawValue.X, (int)positionDrawValue.Y, (int)(sizeDrawValue.X * scaleDrawValue), (int)(sizeDrawValue.Y * scaleDrawValue)), colorDrawValue);
        }
    }
}
