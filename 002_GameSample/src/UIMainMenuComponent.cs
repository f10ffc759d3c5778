/*
 * Builds the game's main menu, or its in-game pause menu, as a list of choices on
 * UIChoiceMenuComponent. The static LoadContent must run first, because the constructor hands the
 * loaded background and sound to the base class. Chosen actions are passed to the owning game
 * object, and PreUpdate watches for the full-game unlock to drop the buy option.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine.Components.D2;
using IndieEngine.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace GameSample
{
    public class UIMainMenuComponent : UIChoiceMenuComponent
    {
        private bool wasUnlocked = false;
        bool isPauseMenu = false;
        D2Text facebook;

        public static Texture2D optionBackground;
        public static SoundEffect selectionEffect;

        /// <summary>
        /// Call this before creating any menu, or the constructor passes unloaded textures and
        /// sounds to the base.
        /// </summary>
        public static void LoadContent()
        {
            optionBackground = TheGame.Get.Content.Load<Texture2D>("menu/option_background");
            selectionEffect = TheGame.Get.Content.Load<SoundEffect>("menu/selection");
        }

        public UIMainMenuComponent(IndieEngine.GameObject owner, bool isPauseMenu)
            : base(owner, optionBackground)
        {
            this.isPauseMenu = isPauseMenu;
            this.SelectionSound = selectionEffect;

            if (!isPauseMenu)
            {
                AddOption("Play", "play", "");
                AddOption("sysatec.com", "sysatec", "");
            }
            else
            {
                AddOption("Resume game", "resume", "");
            }

            AddOption("Options", "options", "");
            AddOption("Credits", "credits", "");
            AddOption("Buy full game", "buy", "");

            // The last option is always Quit, so the buy option always sits second to last.
            if (!isPauseMenu)
                AddOption("Quit", "quit", "");
            else
                AddOption("Quit", "back_to_menu", "");

            facebook = new D2Text(Root, "Share your thoughts and comments\non facebook.com/ExampleGamePage");
            facebook.SetFont("small");
            facebook.FontSize = 0.83f;
            // The share text stays hidden until the full game is unlocked.
            facebook.AlphaModifier = 0;
            facebook.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Center;
            facebook.TextVerticalAlignment = D2Text.VerticalAlignmentType.Bottom;

            // add appearing animation
            for (int i = 0; i < options.Count; i++)
            {
                D2Animation animation = new D2Animation();
                animation.SetInterpolationType(D2Animation.InterpolationType.SinusoidPI);
                animation.Target = options[i];
                animation.FirstKeyIsCurrentValue = false;
                animation.AddKey(new D2Key(0.0f, new Vector2(-1000, 0)));
                // Option i waits off-screen until i*0.15s and then slides in until 0.7+i*0.15s;
                // for example, i=2 starts at 0.3s and arrives at 1.0s.
                animation.AddKey(new D2Key(0.0f + i * 0.15f, new Vector2(-1000, 0)));
                animation.AddKey(new D2Key(0.7f + i * 0.15f, new Vector2(0, 0)));
                AddAnimationToSet(animation, "appear");

            }

            // The pause menu builds the same animation set but does not start it here.
            if (!isPauseMenu)
                PlayAnimationSet("appear");

        }


        protected override void ProcessAction(string action)
        {
            if (action.Equals("play") || action.Equals("options") || action.Equals("credits") || action.Equals("buy") || action.Equals("tell")
                 || action.Equals("quit") || action.Equals("resume")
                || action.Equals("back_to_menu")
                || action.Equals("sysatec"))
                owner.ProcessAction(action);
            else
                base.ProcessAction(action);
        }



        /// <summary>
        /// Since Quit is last, index Count-2 removes the buy option.
        /// </summary>
        public override void PreUpdate()
        {
            // the purchase may complete while the menu is open, so we
            // check here periodically
            if (IndieEngine.PlatformModule.IsFullGameUnlocked && !wasUnlocked)
            {
                // remove buy button
                RemoveOption(options.Count - 2);
                // This stops removal on later frames; without it, every frame would remove another
                // option.
                wasUnlocked = true;
                facebook.AlphaModifier = 255;
            }


            base.PreUpdate();
        }
    }
}
