/*
 * Shows a credits screen, a background image with caption and name lines stacked at fixed vertical
 * offsets, and forwards the back action to the owner.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using IndieEngine;
using IndieEngine.Components.D2;
using IndieEngine.Components;

namespace GameSample
{
    public class UICreditsMenuComponent : UIMenuComponent
    {
        /// <summary>
        /// Set by LoadContent, which has to run before the constructor uses it as the background
        /// image.
        /// </summary>
        static Texture2D creditsBackground;

        static public void LoadContent()
        {
            creditsBackground = TheGame.Get.Content.Load<Texture2D>("menu/options_background");
        }

        /// <summary>
        /// Lines are added to Root in order, spaced from Y -110 to 100; captions use the "small"
        /// font at size 0.83, and names keep their font at size 0.7.
        /// </summary>
        public UICreditsMenuComponent(GameObject owner)
            : base(owner)
        {
            new D2Image(Root, creditsBackground);

            D2Text developmentCaption = new D2Text(Root, "Game development:");
            developmentCaption.SetFont("small");
            developmentCaption.FontSize = 0.83f;
            developmentCaption.Position = new Vector2(0, -110);

            D2Text developerName = new D2Text(Root, "Alex Example");
            developerName.FontSize = 0.7f;
            developerName.Position = new Vector2(0, -70);
            D2Text asText = new D2Text(Root, "as");
            asText.SetFont("small");
            asText.FontSize = 0.83f;
            asText.Position = new Vector2(0, -37);
            D2Text studioName = new D2Text(Root, "Northwind Interactive");
            studioName.FontSize = 0.7f;
            studioName.Position = new Vector2(0, 0);

            D2Text musicCaption = new D2Text(Root, "Music:");
            musicCaption.SetFont("small");
            musicCaption.FontSize = 0.83f;
            musicCaption.Position = new Vector2(0, 60);

            D2Text musicianName = new D2Text(Root, "Chris Sample");
            musicianName.FontSize = 0.7f;
            musicianName.Position = new Vector2(0, 100);
        }

        /// <summary>
        /// Only "menu_back" is handled here, and it goes to the owner rather than the base class;
        /// every other action falls through to base.ProcessAction.
        /// </summary>
        protected override void ProcessAction(string action)
        {
            if (action.Equals("menu_back"))
            {
                owner.ProcessAction(action);
                IndieEngine.InputModule.Get.MainController.Locked = true; //without this, we check for keypressesm the 'if' is true and all is well with the world
            }
            else base.ProcessAction(action);
        }
    }
}
