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
        static Texture2D CreditsBackground;

        static public void LoadContent()
        {
            CreditsBackground = TheGame.Get.Content.Load<Texture2D>("menu/options_background");
        }

        public UICreditsMenuComponent(GameObject owner)
            : base(owner)
        {
            new D2Image(Root, CreditsBackground);

            D2Text text3 = new D2Text(Root, "Game development:");
            text3.SetFont("small");
            text3.FontSize = 0.83f;
            text3.Position = new Vector2(0, -110);

            D2Text text4 = new D2Text(Root, "Alex Example");
            text4.FontSize = 0.7f;
            text4.Position = new Vector2(0, -70);
            D2Text text4b = new D2Text(Root, "as");
            text4b.SetFont("small");
            text4b.FontSize = 0.83f;
            text4b.Position = new Vector2(0, -37);
            D2Text text4a = new D2Text(Root, "Northwind Interactive");
            text4a.FontSize = 0.7f;
            text4a.Position = new Vector2(0, 0);

            D2Text text5 = new D2Text(Root, "Music:");
            text5.SetFont("small");
            text5.FontSize = 0.83f;
            text5.Position = new Vector2(0, 60);

            D2Text text6 = new D2Text(Root, "Chris Sample");
            text6.FontSize = 0.7f;
            text6.Position = new Vector2(0, 100);
        }

        protected override void ProcessAction(string action)
        {
            if (action.Equals("menu_back"))
            {
                owner.ProcessAction(action);
                // Locks the main controller after handing back, so the same back press is not also
                // handled by the menu that receives it.
                IndieEngine.InputModule.Get.MainController.Locked = true; //without this, we check for keypressesm the 'if' is true and all is well with the world
            }
            else base.ProcessAction(action);
        }
    }
}
