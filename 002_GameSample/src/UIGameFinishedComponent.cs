/*
 * Builds the end-of-game prompt: an A-button icon beside "Play again" and a B-button icon beside
 * "Back to main menu", all shifted by one shared offset. Icons hang from Root while the texts sit
 * in a separate group.
 */
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework;

namespace GameSample
{
	//Class to set up the menu effect when a game has finished.
    public class UIGameFinishedComponent : UIComponent
    {
        public UIGameFinishedComponent(GameObject owner) : base(owner)
        {
            // Example: the first icon lands at (-80, 60) + (-70, 0) = (-150, 60).
            Vector2 offset = new Vector2(-70, 0);
            UIGroup uiGroup = new UIGroup(Root);
            UIImage button = new UIImage(Root, UIMenu.buttonA);
            button.Position = new Vector2(-80, 60) + offset;
            button.Scale = .5f;
            UIText replaytext = new UIText(uiGroup, "Play again");
            replaytext.SetFont("small");
            replaytext.Position = new Vector2(20, 60) + offset;

            UIImage button2 = new UIImage (Root, UIMenu.buttonB);
            button2.Position = new Vector2(-80, 110) + offset;
            button2.Scale =.5f;
            UIText mainmenutext = new UIText(uiGroup, "Back to main menu");
            mainmenutext.SetFont("small");
            mainmenutext.Position = new Vector2(85, 109) + offset;
        }

        public void Restart()
        {
            // Only the root's alpha modifier is reset to zero; nothing in this class raises it
            // again.
            Root.AlphaModifier = 0;
        }


    }
}
