/*
 * Registry of sprite fonts by name, each stored with an optional shadow font that shares its
 * spacing and line spacing so both draw in register. LoadContent registers three fonts through the
 * game's content manager, and it must run before GetFont asks for those names.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace IndieEngine
{
    public static class Fonts
    {
        /// <summary>
        /// Character codes named after controller inputs and placed in text as single characters;
        /// makeStringSafe turns any code a font lacks into a space.
        /// </summary>
        public const char XboxLeftStick = '\u0080';
        public const char XboxRightStick = '\u0081';
        public const char XboxDirectionalPad = '\u0082';
        public const char XboxBack = '\u0083';
        public const char XboxStart = '\u0084';
        public const char XboxGuide = '\u0085';
        public const char XboxX = '\u0086';
        public const char XboxA = '\u0087';
        public const char XboxY = '\u0088';
        public const char XboxB = '\u0089';
        public const char XboxRightBumper = '\u008A';
        public const char XboxLeftBumper = '\u008B';
        public const char XboxLeftTrigger = '\u008C';
        public const char XboxRightTrigger = '\u008D';

        static Dictionary<string, KeyValuePair<SpriteFont, SpriteFont>> fonts = new Dictionary<string, KeyValuePair<SpriteFont, SpriteFont>>();

        public static void AddFont(string name, SpriteFont font, SpriteFont shadowFont, int spacing, int lineSpacing)
        {
            font.Spacing = spacing;
            font.LineSpacing = lineSpacing;
            if (shadowFont != null)
            {
                shadowFont.Spacing = spacing;
                shadowFont.LineSpacing = lineSpacing;
            }
            // Dictionary.Add throws if the name is already registered.
            fonts.Add(name, new KeyValuePair<SpriteFont, SpriteFont>(font, shadowFont));
        }

        public static void AddFont(string name, SpriteFont font)
        {
            // Keeps the font's own spacing and registers no shadow, so Value is null for this
            // name.
            AddFont(name, font, null, (int)font.Spacing, font.LineSpacing);
        }

        public static KeyValuePair<SpriteFont, SpriteFont> GetFont(string name)
        {
            // An unknown name throws KeyNotFoundException.
            return fonts[name];
        }

        public static void LoadContent()
        {
            // Negative spacing draws the characters closer together than the font's default
            // advance.
            AddFont("default", IndieGame.Get.Content.Load<SpriteFont>("Fonts/Vera 50"), IndieGame.Get.Content.Load<SpriteFont>("Fonts/Vera 50 Shadow"), -21, 70);
            AddFont("small", IndieGame.Get.Content.Load<SpriteFont>("Fonts/Doctor Soos Bold 30"), IndieGame.Get.Content.Load<SpriteFont>("Fonts/Doctor Soos Bold 30 Shadow"), -10, 35);
            AddFont("smallest", IndieGame.Get.Content.Load<SpriteFont>("Fonts/Vera 20"), IndieGame.Get.Content.Load<SpriteFont>("Fonts/Vera 20 Shadow"), -10, 25);
        }
    }
}
