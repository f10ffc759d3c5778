/*
 * Provides the shared frame for two-player minigames: a message panel, a score panel for each
 * player slot, a finish panel and the active camera, all built in the constructor. Two nested
 * states drive the message panel. One shows instructions until a main-action press; the other
 * announces the result and sets gameFinished. Update then waits two seconds after gameFinished,
 * fades in the finish panel once, and sends Accept to NewGame or Back to the main menu. Derived
 * games override NewGame and call Restart to clear the finished flags and hide the message.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.UI;

namespace GameSample
{
    public class MiniGameBase : GameObject
    {
        /// <summary>
        /// Fixes the length of playerScores, scores and scoresBackgrounds; GameFinishedState and
        /// the constructor index entries 0 and 1 directly, so they rely on exactly two slots.
        /// </summary>
        public const int NumPlayers = 2;

        /// <summary>
        /// Read only by GameFinishedState to pick the winner, and nothing in this class writes to
        /// it, so a derived game has to fill it for that state to report anything but a draw.
        /// </summary>
        protected int[] playerScores = new int[NumPlayers];

        protected Camera camera;

        protected UIText[] scores = new UIText[NumPlayers];
        protected UIImage[] scoresBackgrounds = new UIImage[NumPlayers];

        protected UIText messageText;
        protected UIComponent messageComponent;
        protected UIImage messageBG;

        protected UIGameFinishedComponent gameFinishedComponent;
        /// <summary>
        /// Makes Update play the finish panel's "show" animation only once per finished match;
        /// Restart clears it.
        /// </summary>
        protected bool gameFinishedComponentShown = false;

        /// <summary>
        /// While true, Update advances gameFinishedTime and, past two seconds, listens for Accept
        /// and Back.
        /// </summary>
        protected bool gameFinished = false;
        /// <summary>
        /// Seconds since gameFinished became true; Restart sets it back to zero.
        /// </summary>
        protected float gameFinishedTime = 0;

        /// <summary>
        /// Static methods are not virtual, so a derived LoadContent with the same signature hides
        /// this one and each class's version has to be called through its own class.
        /// </summary>
        static public void LoadContent()
        {

        }

        /// <summary>
        /// Entered when a minigame ends. With a single player it shows singlePlayerEndText;
        /// otherwise it names the player with the higher playerScores value, or reports a draw when the values
        /// are equal.
        /// </summary>
        public class GameFinishedState : StateMachineComponent.State
        {
            /// <summary>
            /// Back-reference used to reach the shared message widgets, playerScores and the
            /// gameFinished flag.
            /// </summary>
            MiniGameBase miniGameBase;

            /// <summary>
            /// Shown instead of a winner line when TheGame.Get.Players holds a single controller;
            /// set it before the state is entered.
            /// </summary>
            public string singlePlayerEndText;

            public GameFinishedState(StateMachineComponent machine, MiniGameBase miniGameBase)
                : base(machine)
            {
                this.miniGameBase = miniGameBase;
            }

            public override void OnEnter(StateMachineComponent.State previousState)
            {
                base.OnEnter(previousState);

                // Resets the offset that IntroductionState.OnEnter adds, so the result text sits
                // at the base position and full size however often the introduction ran.
                miniGameBase.messageText.FontSize = 1;
                miniGameBase.messageText.PositionModifier = Vector2.Zero;

                if (TheGame.Get.Players.Length==1)
                {
                    miniGameBase.messageText.Text.Clear();
                    miniGameBase.messageText.Text.Append(singlePlayerEndText);
                    miniGameBase.messageText.ProcessText();
                    miniGameBase.messageComponent.PlayAnimationSet("show2");
                }
                else
                {
                    miniGameBase.messageText.Text.Clear();

                    // The three comparisons are mutually exclusive, so exactly one line is
                    // appended; for example scores 3 and 5 give the second controller's gamer name
                    // followed by " wins the game!". Players[0] or Players[1] is indexed only for
                    // the winning side.
                    if (miniGameBase.playerScores[0] > miniGameBase.playerScores[1])
                    {
                        miniGameBase.messageText.Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[0]));
                        miniGameBase.messageText.Text.Append(" wins the game!");
                    }

                    if (miniGameBase.playerScores[0] < miniGameBase.playerScores[1])
                    {
                        miniGameBase.messageText.Text.Append(PlatformModule.GetGamerName(TheGame.Get.Players[1]));
                        miniGameBase.messageText.Text.Append(" wins the game!");
                    }

                    if (miniGameBase.playerScores[0] == miniGameBase.playerScores[1])
                    {
                        miniGameBase.messageText.Text.Append("The game ended in a draw!");
                    }

                    // The text is processed only after it has been fully rebuilt, as everywhere
                    // else messageText.Text changes.
                    miniGameBase.messageText.ProcessText();
                    miniGameBase.messageComponent.PlayAnimationSet("show2");
                }

                // Starts the two-second countdown in MiniGameBase.Update that leads to the finish
                // panel and the Accept/Back choice.
                miniGameBase.gameFinished = true;
            }
        }

        /// <summary>
        /// Shows introductionText until any player presses the main action, then switches to
        /// nextState.
        /// nextState has to be set before that press, because Update reads its type.
        /// </summary>
        public class IntroductionState : StateMachineComponent.State
        {
            MiniGameBase miniGameBase;
            public string introductionText;

            /// <summary>
            /// A null value makes Update throw a NullReferenceException on the first press, when
            /// GetType is called on it.
            /// </summary>
            public StateMachineComponent.State nextState = null;

            public IntroductionState(StateMachineComponent machine, MiniGameBase miniGameBase)
                : base(machine)
            {
                this.miniGameBase = miniGameBase;
            }

            public override void OnEnter(StateMachineComponent.State previousState)
            {
                base.OnEnter(previousState);

                // Adds 60 to the Y offset instead of setting it, so each entry shifts the text a
                // further 60 units; GameFinishedState resets the offset to zero.
                miniGameBase.messageText.PositionModifier += new Vector2(0, 60);
                miniGameBase.messageText.Text.Clear();
                miniGameBase.messageText.Text.Append(introductionText);
                miniGameBase.messageText.ProcessText();
                miniGameBase.messageComponent.PlayAnimationSet("show2");
            }

            /// <summary>
            /// Fades out both the text and the background, the two targets of the "hide" set built
            /// in the constructor.
            /// </summary>
            public override void OnLeave(StateMachineComponent.State nextState)
            {
                base.OnLeave(nextState);

                miniGameBase.messageComponent.PlayAnimationSet("hide");
            }

            public override void Update(TimeSpan timeSpan)
            {
                base.Update(timeSpan);

                // Shift is called once for each controller reporting the action in the same frame,
                // so two simultaneous presses call it twice.
                foreach (Controller controller in TheGame.Get.Players)
                {
                    if (controller.getBool((int)TheGame.Actions.MainAction, true))
                    {
                        // Only the type of nextState is passed, so Shift selects the state by
                        // type and not by this particular instance.
                        Shift(nextState.GetType());
                    }
                }
            }
        }

        /// <summary>
        /// Builds the widgets that the nested states and Update rely on. messageBG is created
        /// before messageText because the text's size is derived from it, 90 units narrower than
        /// the background. "show" fades the text alone, "hide" fades text and background out,
        /// "show2" shows both, and "show3" shows the text only. Derived constructors run after this
        /// one, so they can reconfigure these widgets and the camera.
        /// </summary>
        public MiniGameBase()
        {
            messageComponent = new UIComponent(this);
            messageBG = new UIImage(messageComponent.Root, UIOptionsMenuComponent.optionsBackground);
            messageText = new UIText(messageComponent.Root);
            messageText.Name = "text";
            messageText.Position = new Vector2(-20, -60);
            messageText.Size = messageBG.Size - new Vector2(90, 0);
            messageText.FontSize = 0.75f;
            UIAnimation fadinganim = UIAnimationFactory.CreateFadingMessageAnimation();
            fadinganim.Target = messageText;
            messageComponent.AddAnimationToSet(fadinganim, "show");
            UIAnimation fadeoutanim = UIAnimationFactory.CreateFadeOutAnimation();
            fadeoutanim.Target = messageText;
            messageComponent.AddAnimationToSet(fadeoutanim, "hide");
            UIAnimation fadeoutbganim = UIAnimationFactory.CreateFadeOutAnimation();
            fadeoutbganim.Target = messageBG;
            messageComponent.AddAnimationToSet(fadeoutbganim, "hide");

            UIAnimation show2TextAnim = UIAnimationFactory.CreateShowMessageAnimation();
            show2TextAnim.Target = messageText;
            messageComponent.AddAnimationToSet(show2TextAnim, "show2");

            UIAnimation show2BGAnim = UIAnimationFactory.CreateShowMessageAnimation();
            show2BGAnim.Target = messageBG;
            messageComponent.AddAnimationToSet(show2BGAnim, "show2");

            UIAnimation show3anim = UIAnimationFactory.CreateShowMessageAnimation();
            show3anim.Target = messageText;
            messageComponent.AddAnimationToSet(show3anim, "show3");

            // The finish panel is created here but becomes visible only through Update, two
            // seconds after gameFinished.
            gameFinishedComponent = new UIGameFinishedComponent(this);
            UIAnimation scoreanim = UIAnimationFactory.CreateFadeInAnimation();
            gameFinishedComponent.AddAnimationToSet(scoreanim, "show");
            scoreanim.Target = gameFinishedComponent.Root;

            UIComponent scoreComponent = new UIComponent(this);

            // Slot 0's panel aligns to the top and slot 1's to the bottom; the white background
            // with alpha 200 of 255 leaves the panel partly transparent.
            for (int i = 0; i < NumPlayers; i++)
            {
                UIImage scoreBG = new UIImage(scoreComponent.Root, UIMainMenuComponent.optionBackground);
                scoresBackgrounds[i] = scoreBG;
                scoreBG.Scale = 0.5f;
                scoreBG.VerticalAlignment = i == 1 ? UIElement.VerticalAlignmentType.Bottom : UIElement.VerticalAlignmentType.Top;
                scoreBG.HorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
                scoreBG.Color = new Color(Color.White, 200);

                scores[i] = new UIText(scoreComponent.Root);
                scores[i].TextHorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
                scores[i].SetFont("smallest");
            }


            // Text offsets follow the alignment: the bottom text is nudged by (3, 3) and the top
            // one by (3, -6).
            scores[1].Position = new Vector2(3, 3);
            scores[0].Position = new Vector2(3, -6);
            scores[1].TextVerticalAlignment = UIElement.VerticalAlignmentType.Bottom;
            scores[0].TextVerticalAlignment = UIElement.VerticalAlignmentType.Top;

            

            // Made active here so a derived game renders through this camera; its own constructor
            // runs afterwards and can position it.
            camera = new Camera();
            GraphicsModule.Get.SetActiveCamera(camera);
            camera.FieldOfView = 45;
        }

        /// <summary>
        /// Adds nothing until gameFinished. Past two seconds, the Accept check runs before the Back
        /// check, and the return after NewGame keeps both from acting in the same frame.
        /// </summary>
        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);

            if (gameFinished)
            {
                gameFinishedTime += timeSpan.TotalSecondsF();

                if (gameFinishedTime > 2)
                {
                    if (!gameFinishedComponentShown)
                    {
                        gameFinishedComponent.PlayAnimationSet("show");
                        gameFinishedComponentShown = true;
                    }

                    if (InputModule.Get.MainController.getBool((int)UIMenuComponent.MenuGameActionID.Accept, true))
                    {
                        // The main controller is locked before NewGame runs; the credits menu
                        // locks it the same way after forwarding its back action.
                        InputModule.Get.MainController.Locked = true;

                        NewGame();
                        return;
                    }


                    if (InputModule.Get.MainController.getBool((int)UIMenuComponent.MenuGameActionID.Back, true))
                    {
                        // Passes initializeMenu to Clear, whereas TennisGame's NewGame passes
                        // initializeTennis.
                        TheGame.Get.Clear(TheGame.Get.initializeMenu);
                    }
                }
            }
        }

        /// <summary>
        /// Empty here; Update calls it on Accept after a finished match, and TennisGame overrides
        /// it.
        /// </summary>
        virtual public void NewGame()
        {

        }

        /// <summary>
        /// Clears the finished state so Update stops counting and listening, and resets the finish
        /// panel. It zeroes the message alpha so text and background vanish at once rather than
        /// through the "hide" animation. TennisGame calls it from its own Restart before every
        /// point.
        /// </summary>
        virtual public void Restart()
        {
            gameFinished = false;
            gameFinishedComponentShown = false;

            gameFinishedTime = 0;

            gameFinishedComponent.Restart();

            messageText.AlphaModifier = 0;
            messageBG.AlphaModifier = 0;
        }
    }
}
