using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine.Components.D2
{
    /// <summary>
    /// An image drawn stretched to the element's size, turned about its rotation pivot.
    /// </summary>
    public class D2Image : D2Element
    {
        Texture2D image;
        /// <summary>
        /// Setting an image resets Size to the texture's pixel size, replacing any size set
        /// earlier.
        /// </summary>
        public Texture2D Image { get { return image; } set { image = value; if (image == null) throw new Exception("Image can't be null"); Size = new Vector2(image.Width, image.Height); } }

        /// <summary>
        /// Content name of the image, kept so the element can be saved and loaded again.
        /// </summary>
        public string TexturePath { get; set; }

        Texture2D imageDrawValue;
        Vector2 rotationPivotDrawValue;

        public D2Image(D2Group parent)
            : base(parent)
        { }

        public D2Image(D2Group parent, Texture2D image) : base(parent)
        {
            Image = image;
        }

        public override void PreUpdate()
        {
            base.PreUpdate();

            imageDrawValue = image;
            rotationPivotDrawValue = RotationPivot;
        }

        public override void Draw(Vector2 screenOffset)
        {
            if (isHiddenDrawValue)
                return;

            // Fully transparent or zero-scale images are skipped before any drawing.
            if (colorDrawValue.A == 0 || scaleDrawValue == 0)
                return;

            System.Diagnostics.Trace.Assert(imageDrawValue != null);
            // The texture is stretched to the element's size, and the pivot is given in the
            // element's units, so both are turned into texture pixels.
            Vector2 textureSize = new Vector2(imageDrawValue.Width, imageDrawValue.Height);
            Vector2 stretch = sizeDrawValue / textureSize;
            GraphicsModule.Get.SpriteBatch.Draw(imageDrawValue,
                screenOffset + positionDrawValue + rotationPivotDrawValue * scaleDrawValue, null, colorDrawValue,
                rotationDrawValue, rotationPivotDrawValue / stretch, stretch * scaleDrawValue,
                isFlippedDrawValue ? SpriteEffects.FlipHorizontally : SpriteEffects.None, depthDrawValue);
        }
    }
}
