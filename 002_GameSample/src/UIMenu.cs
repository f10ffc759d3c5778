/*
 * Builds a game's front menu and its pause overlay as one object, UIMenu, driven by a nested state
 * machine that holds one State per screen. The static LoadContent loads the shared textures and
 * video and must run before any UIMenu is built, because the constructor and several states read
 * those fields. Actions reach the menu through UIMenu.ProcessAction, which forwards them to the
 * state machine, whose active state turns named strings into shifts between screens or calls on
 * TheGame and PlatformModule. States also poll the main controller in Update for button presses.
 * When players are set up, the chosen game and the controllers are written into TheGame before the
 * scene is cleared into that game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace GameSample
{
    public class UIMenu : GameObject
    {
        /// <summary>
        /// Shared by every UIMenu instance and filled only by LoadContent; it stays null until
        /// LoadContent runs.
        /// </summary>
        public static Texture2D buttonA;
        //to look the same on all platforms
        public static Texture2D buttonB, menuBG2, menuBG, sysatec;

        /// <summary>
        /// Passed to PlayVideoState's component when the state machine is built, so LoadContent
        /// must have run before a UIMenu is constructed.
        /// </summary>
        private static Video yazdVideo;

        /// <summary>
        /// Loads every static asset through TheGame's content manager; call it once before creating
        /// a UIMenu.
        /// </summary>
        public static void LoadContent()
        {
            buttonA = TheGame.Get.Content.Load<Texture2D>("menu/buttons/xboxControllerButtonA");
            buttonB = TheGame.Get.Content.Load<Texture2D>("menu/buttons/xboxControllerButtonB");
            menuBG2 = TheGame.Get.Content.Load<Texture2D>("menu/menu_bg2");
            menuBG = TheGame.Get.Content.Load<Texture2D>("menu/menu_bg");
            sysatec = TheGame.Get.Content.Load<Texture2D>("menu/sysatec");

            yazdVideo = TheGame.Get.Content.Load<Video>("menu/video");
            
           
        }

        /// <summary>
        /// Owns every menu screen; all input reaching this object is forwarded to it first.
        /// </summary>
        private MenuStateMachineComponent stateMachine;

        /// <summary>
        /// True for the in-game pause overlay, false for the front menu; it decides which
        /// backgrounds, states and start state are created.
        /// </summary>
        private bool isPauseMenu;

        /// <summary>
        /// Exist only for the front menu and stay null in the pause menu, which is why every state
        /// that touches them checks isPauseMenu first.
        /// </summary>
        private UIImage bgImage, bgImage2;

        /// <summary>
        /// Builds the backgrounds first and then the state machine, whose states add their own UI
        /// components to this object after the images.
        /// </summary>
        public UIMenu(bool isPauseMenu)
            : base()
        {
            this.isPauseMenu = isPauseMenu;

            if (!isPauseMenu)
            {
                // bgImage2 is created before bgImage, so bgImage is added later under the same
                // root; ChooseGameState and the others swap the two by alpha rather than hiding
                // them.
                UIComponent imageRoot = new UIComponent(this);

                //isHidden = visible->false, invisible->true
                bgImage2 = new UIImage(imageRoot.Root, menuBG2);
                bgImage = new UIImage(imageRoot.Root, menuBG);
                // Starts fully transparent, so only bgImage2 shows until ChooseGameState raises
                // this to 255.
                bgImage.AlphaModifier = 0;
                bgImage.Size = GraphicsModule.Get.ViewportSize;
            }

            stateMachine = new MenuStateMachineComponent(this,isPauseMenu);

            if (!isPauseMenu)
            {
                // Only the front menu picks a new track from music set 0; the pause menu leaves
                // the game's music as it is.
                MusicModule.Get.CurrentSet = 0;
                MusicModule.Get.playRandomFromCurrentSet();
            }
            // Lets this object keep updating while InactiveState.OnLeave has set TheGame.IsPaused,
            // so the pause menu can still take input.
            UpdateThoughPaused = true;
        }

        /// <summary>
        /// The state machine sees the action before the base GameObject handling does.
        /// </summary>
        public override void ProcessAction(string action)
        {
            stateMachine.ProcessAction(action);
            base.ProcessAction(action);
        }

        /// <summary>
        /// Holds all menu screens as states and the data they share: the gray pause overlay and the
        /// name of the game chosen for play.
        /// </summary>
        private class MenuStateMachineComponent : StateMachineComponent
        {
            /// <summary>
            /// AcceptCommand and StartCommand come from different enums: the game's main action and
            /// the menu component's Accept id.
            /// </summary>
            private const int AcceptCommand = (int)TheGame.Actions.MainAction;
            private const int BackCommand = (int)UIMenuComponent.MenuGameActionID.Back;
            private const int StartCommand = (int)UIMenuComponent.MenuGameActionID.Accept;
            /// <summary>
            /// UnlockCommand is read only when two players cannot start a locked game, and it
            /// triggers the purchase.
            /// </summary>
            private const int UnlockCommand = 15;
            private const int PauseCommand = InputModule.PauseGameActionID;

            /// <summary>
            /// Created only for the pause menu; InactiveState is the only state that reads it and
            /// is itself added only for the pause menu.
            /// </summary>
            private UIComponent grayBG;

            /// <summary>
            /// Set by ChooseGameState to the action string of the chosen game before it shifts to
            /// PlayersSetupState, which reads it to pick the initializer.
            /// </summary>
            private string playedGame;

            public MenuStateMachineComponent(GameObject owner, bool isPauseMenu)
                : base(owner)
            {
                //create gray BG if it is pause menu
                if (isPauseMenu)
                {
                    grayBG = new UIComponent(owner);
                    UIImage grayBGImage = new UIImage(grayBG.Root, RenderTools.WhiteSquareTexture);
                    // A dark gray square at alpha 129 out of 255, stretched to the viewport, so
                    // the game shows through the pause screen.
                    grayBGImage.Color = new Color(Color.DarkGray, (byte)129);
                    grayBGImage.Size = GraphicsModule.Get.ViewportSize;
                }
                //add states

                if (isPauseMenu)
                {
                    // Added only for the pause menu, so MainMenuState's "resume" action has a
                    // state to shift to only there.
                    AddState(new MenuStateMachineComponent.InactiveState(this));
                }
                AddState(new MenuStateMachineComponent.PressStartState(this));
                AddState(new MenuStateMachineComponent.MainMenuState(this,isPauseMenu));
                AddState(new MenuStateMachineComponent.PlayersSetupState(this));
                AddState(new MenuStateMachineComponent.OptionsState(this));
                AddState(new MenuStateMachineComponent.CreditsState(this));
                AddState(new MenuStateMachineComponent.ChooseGameState(this));
                AddState(new MenuStateMachineComponent.PlayVideoState(this));
                AddState(new MenuStateMachineComponent.SysatecState(this));

                //set start state
                if (!isPauseMenu && InputModule.Get.MainController != null)
                {
                   Shift(typeof(MenuStateMachineComponent.MainMenuState));
                }
            }

            /// <summary>
            /// Enables the main menu component while active and maps its action strings to other
            /// screens or to game-wide calls.
            /// </summary>
            private class MainMenuState : State
            {
                private UIMainMenuComponent mainMenu;

                /// <summary>
                /// isPauseMenu is passed on so the main menu component can show the entries that
                /// suit the pause or front menu.
                /// </summary>
                public MainMenuState(StateMachineComponent owner,bool isPauseMenu)
                    : base(owner)
                {
                    mainMenu = new UIMainMenuComponent(owner.Owner,isPauseMenu);
                }

                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    mainMenu.Enabled = true;
                }

                /// <summary>
                /// Each check is separate with no else, but the strings differ, so at most one
                /// matches; base.ProcessAction is always called afterwards.
                /// </summary>
                public override void ProcessAction(string action)
                {
                    if (action.Equals("resume"))
                    {
                        Shift(typeof(MenuStateMachineComponent.InactiveState));
                        // The main controller is locked right after the shift for resume, options
                        // and credits, but not for play, sysatec or the rest.
                        InputModule.Get.MainController.Locked = true;
                    }
                    if (action.Equals("play"))
                    {
                        Shift(typeof(MenuStateMachineComponent.ChooseGameState));
                    }
                    if (action.Equals("sysatec"))
                    {
                        Shift(typeof(MenuStateMachineComponent.SysatecState));
                    }
                    if (action.Equals("buy"))
                    {
                        PlatformModule.buy(InputModule.Get.MainPlayerIndex);
                    }
                    if (action.Equals("quit"))
                    {
                        TheGame.Get.Finish();
                    }
                    if (action.Equals("back_to_menu"))
                    {
                        // Clears the running scene and hands TheGame.initializeMenu as the setup
                        // to run, returning from the pause menu to the front menu.
                        TheGame.Get.Clear(TheGame.Get.initializeMenu);
                    }
                    if (action.Equals("options"))
                    {
                        Shift(typeof(MenuStateMachineComponent.OptionsState));
                        InputModule.Get.MainController.Locked = true;
                    }
                    if (action.Equals("credits"))
                    {
                        Shift(typeof(MenuStateMachineComponent.CreditsState));
                        InputModule.Get.MainController.Locked = true;
                    }
                    base.ProcessAction(action);
                }

                public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);
                    mainMenu.Enabled = false;
                }
            }

            /// <summary>
            /// Lets up to two controllers join, shows a per-player setup panel for each slot, and
            /// starts the chosen game once the joined players are ready.
            /// </summary>
            private class PlayersSetupState : State
            {
                private const int NumPlayers = 2;

                /// <summary>
                /// Set by ChooseGameState before the shift here and copied into both setup panels
                /// on each OnEnter.
                /// </summary>
                public bool GenderSelection { get; set; }

                private UIPlayerSetupMenu[] playerSetupMenus = new UIPlayerSetupMenu[NumPlayers];
                /// <summary>
                /// Slot order matches playerSetupMenus: the controller at index i belongs to panel
                /// i.
                /// </summary>
                private List<Controller> joinedControllers = new List<Controller>();
                private UIComponent pressA;
                private UIText text;

                public PlayersSetupState(StateMachineComponent machine)
                    : base(machine)
                {
                    for (int i = 0; i < NumPlayers; i++)
                    {
                        playerSetupMenus[i] = new UIPlayerSetupMenu(machine.Owner, i);
                    }
                    pressA = new UIComponent(machine.Owner);
                    text = new UIText(pressA.Root, "");
                    // The prompt sits left of and below the centre at 0.7 scale; its text is
                    // rebuilt each frame in Update.
                    text.Position = new Vector2(-305, 181);
                    text.Scale = 0.7f;
                }

                /// <summary>
                /// Slot 0 always gets the main controller on entry, so a second player can only
                /// take slot 1.
                /// </summary>
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);

                    for (int i = 0; i < NumPlayers; i++)
                    {
                        playerSetupMenus[i].Enabled = true;
                        playerSetupMenus[i].GenderSelection = GenderSelection;
                    }
                    //automatically add main player
                    playerSetupMenus[0].PlayerJoined(InputModule.Get.MainController);
                    joinedControllers.Add(InputModule.Get.MainController);

                    // Slot 1 is put into its waiting state, ready for a second controller to join.
                    playerSetupMenus[1].Enter();
                }

                /// <summary>
                /// Hides the start prompt and lets slot 1 leave; the joined list is not cleared
                /// here.
                /// </summary>
                public override void OnLeave(State previousState)
                {
                    base.OnLeave(previousState);

                    pressA.IsHidden = true;

                    playerSetupMenus[1].Left();
                  }

                /// <summary>
                /// Each frame: accept one new controller if a slot is free, then show and act on
                /// the start prompt only when every joined player is ready.
                /// </summary>
                public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);

                    Controller joiningController = InputModule.Get.GetJoiningController();
                    // A joining controller is taken only while fewer than two have joined and only
                    // if it is not already in the list, so one pad cannot fill both slots.
                    if (joinedControllers.Count < NumPlayers && joiningController != null && !joinedControllers.Contains(joiningController))
                    {
                        // The new controller goes to the next free slot: with the main controller
                        // alone the count is 1, so it lands in slot 1 and the count becomes 2,
                        // after which no more are taken.
                        playerSetupMenus[joinedControllers.Count].PlayerJoined(joiningController);

                        joinedControllers.Add(joiningController);
                        joiningController.Locked = true;
                    }
                    if (playerSetupMenus[0].IsReady)
                    {
                        // One player needs only slot 0 ready; two players need both panels ready
                        // before the prompt appears.
                        if (joinedControllers.Count == 1 || (joinedControllers.Count == 2 && playerSetupMenus[1].IsReady))
                        {
                            pressA.IsHidden = false;

                            // A single player may always start; two players need the full game
                            // unlocked. For example, two ready players on a locked game get the
                            // unlock text, and UnlockCommand buys instead of starting.
                            bool canStart = (joinedControllers.Count == 1 || (PlatformModule.IsFullGameUnlocked && joinedControllers.Count == 2));

                            // The text buffer is cleared and refilled every frame, and ProcessText
                            // is called after each rebuild so the new string is shown.
                            text.Text.Clear();

                            if (canStart)
                            {
                                text.Text.Append((char)135).Append(" Start");
                            }
                            else
                            {
                                text.Text.Append((char)136).Append(" Unlock full game\nfor multiplayer mode");
                            }
                            text.ProcessText();


                            // Only the main controller can start, even when a second player has
                            // joined.
                            if (canStart && InputModule.Get.MainController.getBool(StartCommand, true))
                            {
                                // The arrays are sized to the joined count, so a one-player game
                                // gets single-element Players and IsPlayerFemale arrays.
                                TheGame.Get.Players = new Controller[joinedControllers.Count];
                                TheGame.Get.IsPlayerFemale = new bool[joinedControllers.Count];
                                for (int i = 0; i < joinedControllers.Count; i++)
                                {
                                    TheGame.Get.Players[i] = joinedControllers[i];
                                    TheGame.Get.IsPlayerFemale[i] = playerSetupMenus[i].IsFemale;
                                }
                                if (joinedControllers.Count >= 2)
                                {
                                    TheGame.Get.Players[1] = joinedControllers[1];
                                }

                                MenuStateMachineComponent menuMachine = (MenuStateMachineComponent)machine;
                                // playedGame is matched against the same six names ChooseGameState
                                // accepts, and the matching initializer is passed to
                                // TheGame.Clear.
                                if(menuMachine.playedGame.Equals("memory"))
                                {
                                    TheGame.Get.Clear(TheGame.Get.initializeMemory);
                                }
                                if(menuMachine.playedGame.Equals("tennis"))
                                {
                                    TheGame.Get.Clear(TheGame.Get.initializeTennis);
                                }
                                if(menuMachine.playedGame.Equals("sequence"))
                                {
                                    TheGame.Get.Clear(TheGame.Get.initializeSequence);
                                }
                                if(menuMachine.playedGame.Equals("mahjong"))
                                {
                                    TheGame.Get.Clear(TheGame.Get.initializeMahjong);
                                }
                                if (menuMachine.playedGame.Equals("anagrams"))
                                {
                                    TheGame.Get.Clear(TheGame.Get.initializeAnagrams);
                                }
                                if (menuMachine.playedGame.Equals("wordPuzzle"))
                                {
                                    TheGame.Get.Clear(TheGame.Get.initializeWordPuzzle);
                                }
                                
                                
                            }
                            //unlock full game
                            else if (!canStart && InputModule.Get.MainController.getBool(UnlockCommand, true))
                            {
                                PlatformModule.buy(InputModule.Get.MainPlayerIndex);
                            }
                            // Returning here keeps the prompt visible; every path that does not
                            // reach it hides the prompt below.
                            return;
                        }
                    }

                    pressA.IsHidden = true;
                }

                /// <summary>
                /// Handles a setup panel reporting that its controller left; the slot index is
                /// parsed from the action string by CommonTools.ParseInt.
                /// </summary>
                public override void ProcessAction(string action)
                {
                    if (action.StartsWith("controller_left_"))
                    {
                        int playerIndex = CommonTools.ParseInt(action);
                        joinedControllers.Remove(playerSetupMenus[playerIndex].Controller);
                        // When slot 0, the main player, leaves, the whole setup is abandoned: both
                        // slots are emptied, the machine goes back to the main menu and both
                        // panels are disabled.
                        if (playerIndex == 0)
                        {
                            joinedControllers.Clear();
                            Shift(typeof(MenuStateMachineComponent.MainMenuState));
                            for (int i = 0; i < NumPlayers; i++)
                            {
                                playerSetupMenus[i].Enabled = false;
                            }
                        }
                        // The action is consumed and is not passed on to the base state.
                        return;
                    }

                    base.ProcessAction(action);
                }
            }

            /// <summary>
            /// Shows the options component while active and returns to the main menu on
            /// "menu_back".
            /// </summary>
            private class OptionsState : State
            {
                private UIOptionsMenuComponent options;

                public OptionsState(StateMachineComponent owner)
                    : base(owner)
                {
                    options = new UIOptionsMenuComponent(owner.Owner);
                }

                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    options.Enabled = true;
                    // The component's values are refreshed on every entry, not only when it is
                    // built.
                    options.UpdateValues();
                }

                public override void ProcessAction(string action)
                {
                    if (action.Equals("menu_back"))
                    {
                        Shift(typeof(MenuStateMachineComponent.MainMenuState));
                    }
                    base.ProcessAction(action);
                }

                public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);
                    options.Enabled = false;
                }
            }
             /// <summary>
             /// Shows the credits component while active; either a "menu_back" action or an Accept
             /// press returns to the main menu.
             /// </summary>
             private class CreditsState : State
            {
                 private UICreditsMenuComponent credits;
                
                 public CreditsState(StateMachineComponent owner)
                    : base(owner)
                {
                    credits = new UICreditsMenuComponent(owner.Owner);
                }

                 public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    credits.Enabled = true;
                }

                 public override void ProcessAction(string action)
                {
                    if (action.Equals("menu_back"))
                    {
                        Shift(typeof(MenuStateMachineComponent.MainMenuState));
                    }
                    base.ProcessAction(action);
                }

                 public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);
                    credits.Enabled = false;
                    
                }
                 public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);

                    // Polled every frame, so pressing the main action on the credits screen leaves
                    // it without waiting for the component to send an action.
                    if (InputModule.Get.MainController.getBool(AcceptCommand, true))
                    {
                        Shift(typeof(MenuStateMachineComponent.MainMenuState));
                    }
                }
            }

            /// <summary>
            /// The pause menu's resting state while the game runs: entering it resumes the game,
            /// and leaving it pauses the game and shows the gray overlay.
            /// </summary>
            private class InactiveState : State
            {
 
 
                public InactiveState(StateMachineComponent owner)
                    : base(owner)
                {
                }
 
                public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);
                    // Any shift away from this state pauses the game, so each of the pause menu's
                    // screens is shown over a paused game.
                    TheGame.Get.IsPaused = true;
                    ((MenuStateMachineComponent)machine).grayBG.IsHidden = false;
                }
 
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    // Returning here, for example through "resume", unpauses the game and hides
                    // the overlay.
                    TheGame.Get.IsPaused = false;
                    ((MenuStateMachineComponent)machine).grayBG.IsHidden = true;
                }

                public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);
                    // The pause press of every player is ORed together with |=, which does not
                    // short-circuit, so each controller's getBool is called each frame; with no
                    // Players array nothing is read.
                    bool inputted = false;
                    if(TheGame.Get.Players!=null)
                    foreach(Controller controller in TheGame.Get.Players)
                    {
                        inputted |= controller.getBool(PauseCommand,true);
                    }
                    if (inputted)
                    {
                        Shift(typeof(MenuStateMachineComponent.MainMenuState));
                    }
                }
            }

            /// <summary>
            /// Waits for any controller to press in, makes it the main controller and moves on to
            /// the main menu, pulsing the prompt text meanwhile.
            /// </summary>
            private class PressStartState : State
            {
                private UIComponent pressStartComponent;
                private UIText text;

                public PressStartState(StateMachineComponent machine)
                    : base(machine)
                {
                    pressStartComponent = new UIComponent(machine.Owner);
                    text = new UIText(pressStartComponent.Root);
                    text.Text.Append("PRESS START");
                    text.ProcessText();
                    text.Size = new Vector2(400, 300);
                    text.Position = new Vector2(-300, 0);
                    text.TextHorizontalAlignment = UIElement.HorizontalAlignmentType.Left;
                    text.TextVerticalAlignment = UIElement.VerticalAlignmentType.Top;
                    // Hidden until the state is entered, so building the machine does not show the
                    // prompt.
                    pressStartComponent.IsHidden = true;
                }

                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    pressStartComponent.IsHidden = false;
                }

                public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);
                    pressStartComponent.IsHidden = true;
                }

                public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);

                    Controller joiningController = InputModule.Get.GetJoiningController();
                    if (joiningController != null)
                    {
                        // On Xbox the keyboard is not taken here. Elsewhere any joining
                        // controller becomes the main one.
                        if (!PlatformModule.IsXbox || joiningController.GetControllerType != Controller.ControllerType.Keyboard)
                        {
                            InputModule.Get.MainController = joiningController;
                            // The player index is cast straight from the controller type enum.
                            InputModule.Get.MainPlayerIndex = (PlayerIndex)joiningController.GetControllerType;
                            // The keyboard has no player index of its own, so the main player
                            // index is set to PlayerIndex.One.
                            if (joiningController.GetControllerType == Controller.ControllerType.Keyboard)
                            {
                                InputModule.Get.MainPlayerIndex = PlayerIndex.One;
                            }

                            // Shifts only when a controller was accepted; a keyboard on Xbox
                            // leaves the prompt waiting.
                            Shift(typeof(MenuStateMachineComponent.MainMenuState));
                        }
                    }
                    // Scale swings between 1.0 and 1.4 around 1.2: at time 0 it is 1.2, and it
                    // peaks when 3 times the time in this state reaches pi/2.
                    text.ScaleModifier = 1.2f + ((float)System.Math.Sin(machine.TimeInActiveState * 3)) * 0.2f;
                }
            }
            /// <summary>
            /// Shows the game list and swaps the front menu's backgrounds while active, making
            /// bgImage visible and bgImage2 transparent.
            /// </summary>
            private class ChooseGameState : State
            {
                private UIChooseGameMenuComponent mainMenu;

                public ChooseGameState(StateMachineComponent owner)
                    : base(owner)
                {
                    mainMenu = new UIChooseGameMenuComponent(owner.Owner);
                }
                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    mainMenu.Enabled = true;

                    // The images exist only in the front menu, so the pause menu skips the swap.
                    if (!((UIMenu)(machine.Owner)).isPauseMenu)
                    {
                        ((UIMenu)(machine.Owner)).bgImage2.AlphaModifier = 0;
                        ((UIMenu)(machine.Owner)).bgImage.AlphaModifier = 255;
                    }
                }
                public override void ProcessAction(string action)
                {
                    // Any of the six game names records the choice, turns off gender selection for
                    // the setup screen and moves on to player setup.
                    if (action.Equals("memory")||action.Equals("tennis")||action.Equals("sequence")||action.Equals("mahjong")||action.Equals("wordPuzzle")||action.Equals("anagrams"))
                    {
                        ((MenuStateMachineComponent)machine).playedGame = action;
                        // GenderSelection is set before the shift so PlayersSetupState.OnEnter
                        // copies the new value into its panels.
                        machine.FindStateByType<MenuStateMachineComponent.PlayersSetupState>().GenderSelection = false;
                        Shift(typeof(MenuStateMachineComponent.PlayersSetupState));
                        InputModule.Get.MainController.Locked = true;
                    }
                    // "zombies" plays the loaded video instead of starting a game.
                    if (action.Equals("zombies"))
                    {
                        Shift(typeof(MenuStateMachineComponent.PlayVideoState));
                        InputModule.Get.MainController.Locked = true;
                    }
                    if (action.Equals("menu_back"))
                    {
                        Shift(typeof(MenuStateMachineComponent.MainMenuState));
                        InputModule.Get.MainController.Locked = true;
                    }
                    base.ProcessAction(action);
                }
                /// <summary>
                /// Restores the default background pair, bgImage2 visible and bgImage transparent,
                /// whichever state comes next.
                /// </summary>
                public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);
                    mainMenu.Enabled = false;

                    if (!((UIMenu)(machine.Owner)).isPauseMenu)
                    {
                        ((UIMenu)(machine.Owner)).bgImage2.AlphaModifier = 255;
                        ((UIMenu)(machine.Owner)).bgImage.AlphaModifier = 0;
                    }
                }
            }

             /// <summary>
             /// Plays the menu video full-time while active and returns to the game list on Accept
             /// or Back.
             /// </summary>
             private class PlayVideoState : State
            {
                private UIPlayVideoMenuComponent videoComponent;

                public PlayVideoState(StateMachineComponent owner)
                    : base(owner)
                {
                    // Uses the static video loaded by LoadContent; the component is kept disabled
                    // until the state is entered.
                    videoComponent = new UIPlayVideoMenuComponent(owner.Owner,yazdVideo);
                    videoComponent.Enabled = false;
                }

                 public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    videoComponent.Enabled = true;
                    videoComponent.Play();
                }

                 public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);
                    videoComponent.Enabled = false;
                    // The video is stopped on every exit, so re-entering starts it through Play
                    // again.
                    videoComponent.Stop();
                    // Resets the backgrounds as ChooseGameState.OnLeave does; since Update shifts
                    // to ChooseGameState, its OnEnter then swaps them again.
                    if (!((UIMenu)(machine.Owner)).isPauseMenu)
                    {
                        ((UIMenu)(machine.Owner)).bgImage2.AlphaModifier = 255;
                        ((UIMenu)(machine.Owner)).bgImage.AlphaModifier = 0;
                    }
                }
                 public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);
                    if (InputModule.Get.MainController.getBool(AcceptCommand, true)||
                        InputModule.Get.MainController.getBool(BackCommand, true))
                    {
                        Shift(typeof(MenuStateMachineComponent.ChooseGameState));
                    }
                }

            }
            /// <summary>
            /// Shows the static sysatec image full-screen until Accept or Back returns to the main
            /// menu.
            /// </summary>
            private class SysatecState : State
            {
                private UIComponent uiComponent;
               

                public SysatecState(StateMachineComponent owner)
                    : base(owner)
                {
                    uiComponent = new UIComponent(owner.Owner);
                    uiComponent.Enabled = false;

                    // The image is parented to the component's root, so enabling or disabling
                    // uiComponent shows or hides it.
                    UIImage image = new UIImage(uiComponent.Root,sysatec);
                }

                public override void OnEnter(State previousState)
                {
                    base.OnEnter(previousState);
                    uiComponent.Enabled = true;
                }

                public override void OnLeave(State nextState)
                {
                    base.OnLeave(nextState);
                    uiComponent.Enabled = false;
                }
                public override void Update(TimeSpan timeSpan)
                {
                    base.Update(timeSpan);
                    // Either button ends the screen, matching PlayVideoState's exit check.
                    if (InputModule.Get.MainController.getBool(AcceptCommand, true) ||
                        InputModule.Get.MainController.getBool(BackCommand, true))
                    {
                        Shift(typeof(MenuStateMachineComponent.MainMenuState));
                    }
                }
            }
        }
    }
}
