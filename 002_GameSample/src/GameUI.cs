/*
 * Builds and drives the in-game 2D overlay: a full-screen black fader, a speech bubble with its
 * text, score and best-score rows, the player's nickname, a tutorial hint, a buy prompt and
 * congratulation messages. The constructor creates every element under one D2Component root and
 * registers named fade animation sets that are started through PlayAnimationSet. The static
 * LoadContent must run first, because the constructor uses the bubble texture it loads. PreUpdate
 * refreshes texts and visibility from Level state each frame, Update hides the whole overlay
 * unless the menu is inactive, and ShowCongratulations and HideCongratulations toggle the end
 * message.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.D2;

namespace GameSample
{
    public class GameUI : GameObject
    {
        /// <summary>
        /// Owns the whole 2D tree; every element below is parented either to its Root or to
        /// speechGroup.
        /// </summary>
        public D2Component uiComponent;

        /// <summary>
        /// Static, so it is loaded once and shared; it stays null until LoadContent has run.
        /// </summary>
        private static Texture2D speechBubbleImage;

        public static void LoadContent()
        {
            speechBubbleImage = TheGame.Get.Content.Load<Texture2D>("Player/bubble");
        }

        public D2Text buyFullGameText;
        public D2Text tutorialText;
        public D2Text congratulationsText;
        public D2Text congratulationsExtraText;
        public D2Group speechGroup;
        public D2Text nickText;
        public D2Text distanceText;
        public D2Text distanceValueText;
        public D2Text bestText;
        public D2Text bestValueText;
        public D2Text speechText;

        public GameUI()
        {
            uiComponent = new D2Component(this, true);

            {
                // A white square tinted black and sized to the viewport serves as a screen fader.
                // It starts fully transparent, and only the showBlackScreen and hideBlackScreen
                // sets change it.
                D2Image img = new D2Image(uiComponent.Root, RenderTools.WhiteSquareTexture);
                img.Color = Color.Black;
                img.Size = GraphicsModule.Get.ViewportSize;

                img.AlignToCenter();

                var animation = D2AnimationFactory.CreateFadeInAnimation();
                animation.Target = img;
                uiComponent.AddAnimationToSet(animation, "showBlackScreen");

                var animation2 = D2AnimationFactory.CreateFadeOutAnimation();
                animation2.Target = img;
                uiComponent.AddAnimationToSet(animation2, "hideBlackScreen");

                img.AlphaModifier = 0;
            }

            // The bubble image and text sit under this group, so the group's fades affect both.
            // speechText also starts at alpha 0 on its own and has separate sets, so it needs
            // showSpeechText as well as showSpeechBubble to appear.
            speechGroup = new D2Group(uiComponent.Root);
            {
                speechGroup.Position = new Vector2(32, -104);

                speechGroup.AlphaModifier = 0;
                speechGroup.AlignToCenter();

                var animation = D2AnimationFactory.CreateFadeInAnimation();
                animation.Target = speechGroup;
                this.uiComponent.AddAnimationToSet(animation, "showSpeechBubble");

                var animation2 = D2AnimationFactory.CreateFadeOutAnimation();
                animation2.Target = speechGroup;
                this.uiComponent.AddAnimationToSet(animation2, "hideSpeechBubble");
            }
            {
                D2Image img = new D2Image(speechGroup, speechBubbleImage);
                
                img.Scale = 0.65f;
                img.AlignToCenter();
            }

            speechText = new D2Text(speechGroup);
            {
                speechText.SetFont("small");

                speechText.Scale = 1.2f;
                speechText.Position = new Vector2(-79, 80.5f);

                speechText.AlphaModifier = 0;
                speechText.AlignToCenter();
                speechText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Left;
                speechText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Top;

                var animation = D2AnimationFactory.CreateFadeInAnimation();
                animation.Target = speechText;
                uiComponent.AddAnimationToSet(animation, "showSpeechText");

                var animation2 = D2AnimationFactory.CreateFadeOutAnimation();
                animation2.Target = speechText;
                uiComponent.AddAnimationToSet(animation2, "hideSpeechText");
            }

            buyFullGameText = new D2Text(uiComponent.Root);
            {
                buyFullGameText.FontSize = 0.6f;

                buyFullGameText.SetText('\u0088' + " Buy full game to open the door");

                buyFullGameText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Left;
                buyFullGameText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Center;
                // Hidden until other code clears IsHidden; while it is shown, PreUpdate reacts to
                // button 15.
                buyFullGameText.IsHidden = true;
            }

            congratulationsText = new D2Text(uiComponent.Root);
            {
                congratulationsText.FontSize = 1;

                congratulationsText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Left;
                congratulationsText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Top;
                congratulationsText.IsHidden = true;

                congratulationsText.Position = new Vector2(0, 0);
            }

            congratulationsExtraText = new D2Text(uiComponent.Root);
            {
                congratulationsExtraText.FontSize = 0.6f;

                congratulationsExtraText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Left;
                congratulationsExtraText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Center;
                // Starts visible, but PreUpdate overrides IsHidden every frame from the player's X
                // position.
                congratulationsExtraText.IsHidden = false;
                congratulationsExtraText.SetText("Congratulations, you have beaten all types of obstacles in the game!\nNow keep flapping and see how far can you get!");
            }

            nickText = new D2Text(uiComponent.Root);
            {
                nickText.FontSize = 0.8f;
                nickText.SetFont("small");
                nickText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Right;
                nickText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Bottom;
                // 128 is about half of the 255 full value used for tutorialText, so the nickname
                // is drawn semi-transparent.
                nickText.AlphaModifier = 128;
            }

            bestText = new D2Text(uiComponent.Root);
            {
                bestText.FontSize = 0.8f;
                bestText.SetFont("small");
                bestText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Right;
                bestText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Bottom;
                // -40 + 62 = 22: the best row sits at y 22 and the score row at y 44. Each label
                // at x -55 shares its row with a value at x 0, and all of them are right- and
                // bottom-aligned.
                bestText.Position = new Vector2(-55, -40 + 62);
                bestText.SetText("Best score: ");
            }

            distanceText = new D2Text(uiComponent.Root);
            {
                distanceText.FontSize = 0.8f;
                distanceText.SetFont("small");
                distanceText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Right;
                distanceText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Bottom;
                distanceText.Position = new Vector2(-55, 44);
                distanceText.SetText("Score: ");
            }

            bestValueText = new D2Text(uiComponent.Root);
            {
                bestValueText.FontSize = 0.8f;
                bestValueText.SetFont("small");
                bestValueText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Right;
                bestValueText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Bottom;
                bestValueText.Position = new Vector2(0, -40 + 62); 
            }
            distanceValueText = new D2Text(uiComponent.Root);
            {
                distanceValueText.FontSize = 0.8f;
                distanceValueText.SetFont("small");
                distanceValueText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Right;
                distanceValueText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Bottom;
                distanceValueText.Position = new Vector2(0, 44); 
            }

            tutorialText = new D2Text(uiComponent.Root);
            {
                tutorialText.FontSize = 0.5f;

                tutorialText.SetText("Press " + '\u0087' + " to flap\nPress " + '\u0080' + " down to dive");

                tutorialText.TextHorizontalAlignment = D2Text.HorizontalAlignmentType.Left;
                tutorialText.TextVerticalAlignment = D2Text.VerticalAlignmentType.Center;

                // Only a fade-out is registered; PreUpdate shows the tutorial directly by setting
                // AlphaModifier.
                var animation = D2AnimationFactory.CreateFadeOutAnimation();
                animation.Target = tutorialText;
                uiComponent.AddAnimationToSet(animation, "hideTutorialText");

            }

            UpdateThoughPaused = true;
        }

        public override void PreUpdate()
        {
            base.PreUpdate();

            // The purchase is offered only while the prompt is shown; button 15 is read from the
            // main controller.
            if (!buyFullGameText.IsHidden && InputModule.Get.MainController.getBool(15))
            {
                PlatformModule.buy(InputModule.Get.MainPlayerIndex);
            }

            // congratulationsExtraText is visible only while player 0 is strictly between X 500
            // and 535, whatever text it holds.
            if (Level.Get.Players[0].Position.X > 500 && Level.Get.Players[0].Position.X < 535)
            {
                congratulationsExtraText.IsHidden = false;
            }
            else
            {
                congratulationsExtraText.IsHidden = true;
            }



            // The nickname is refreshed only when a main controller exists; otherwise the previous
            // text stays.
            if (InputModule.Get.MainController != null)
            {
                // Falls back to Player when no gamer is signed in on that index.
                if (Gamer.SignedInGamers[InputModule.Get.MainPlayerIndex] != null)
                {
                    nickText.SetText(Gamer.SignedInGamers[InputModule.Get.MainPlayerIndex].ToString());
                }
                else
                {
                    nickText.SetText("Player");
                }
            }

            bestValueText.SetText(Level.Get.bestDistance.ToString());
            distanceValueText.SetText(Level.Get.currentDistance.ToString());

            // Tutorial visibility follows bestDistance: 0 hides it, exactly 3 shows it fully, 150
            // or more hides it, and any other value keeps the current alpha. For example, going
            // from 3 to 40 leaves it shown.
            if (Level.Get.bestDistance == 0)
            {
                tutorialText.AlphaModifier = 0;
            }
            if (Level.Get.bestDistance == 3)
            {
                tutorialText.AlphaModifier = 255;
            }
            if (Level.Get.bestDistance >= 150)
            {
                tutorialText.AlphaModifier = 0;
            }

            // The fade-out starts only while the text is at full alpha; as long as bestDistance is
            // exactly 3, the alpha is set back to 255 every frame.
            if (Level.Get.wasDownPressed && tutorialText.AlphaModifier == 255)
            {
                uiComponent.PlayAnimationSet("hideTutorialText");
            }
        }

        /// <summary>
        /// Sets the headline and picks one of four follow-up lines from IsBonusLevel and
        /// IsHardcore. The leading blank lines push that text two lines down, and its visibility
        /// still comes from the X range check in PreUpdate.
        /// </summary>
        public void ShowCongratulations()
        {
            congratulationsText.IsHidden = false;
            congratulationsText.SetText("Congratulations!");

            if (!TheGame.Get.IsBonusLevel)
            {
                if (TheGame.Get.IsHardcore)
                {
                    congratulationsExtraText.SetText("\n\nYou beat the game on hardcore difficulty!");
                }
                else
                {
                    congratulationsExtraText.SetText("\n\nNow try to beat the game on hardcore difficulty.");
                }
            }
            else
            {
                if (TheGame.Get.IsHardcore)
                {
                    congratulationsExtraText.SetText("\n\nYou beat the bonus level on hardcore difficulty!");
                }
                else
                {
                    congratulationsExtraText.SetText("\n\nNow try to beat the bonus level on hardcore difficulty.");
                }
            }
            
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);

            // The overlay is shown only while the menu state machine is in InactiveState; any
            // other menu state hides the whole tree.
            uiComponent.Root.IsHidden = TheGame.Get.Menu.stateMachine.CurrentState is UIMenu.MenuStateMachineComponent.InactiveState ? false : true;
        }

        public void HideCongratulations()
        {
            // Only the headline is hidden; congratulationsExtraText keeps its text and stays under
            // PreUpdate's control.
            congratulationsText.IsHidden = true;
        }
    }
}
