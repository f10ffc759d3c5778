using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IndieEngine
{
    /// <summary>
    /// Drawing helpers shared by the engine and the game.
    /// </summary>
    public static class RenderTools
    {
        /// <summary>
        /// A white pixel, stretched and tinted by its callers to draw plain rectangles.
        /// </summary>
        public static Texture2D WhiteSquareTexture { get; private set; }

        public static void LoadContent()
        {
            WhiteSquareTexture = new Texture2D(GraphicsModule.Get.GraphicsDevice, 1, 1);
            WhiteSquareTexture.SetData(new Color[] { Color.White });
        }
    }
}
