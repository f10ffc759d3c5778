/*
 * Drives the running game through its menus in-process with xUnit. GameHost presses keys, advances
 * frames, runs code on the game's thread and reads private fields by name. Each test first calls
 * BackToMainMenu, so it does not depend on where an earlier test left the shared menu state
 * machine. Each test then asserts the state name that MenuState reports once the transition has
 * had its frames. The key presses below show the main-menu order: 0 opens choose game, 1 the
 * studio picture, 2 options, 3 credits, 4 buy and 5 quit. QuitEndsTheGameProgram alone runs the
 * game as a separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GameSample;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Reads the private selectedItem index of the menu component of type T by reflection, so
        /// renaming that field breaks every test that calls this helper.
        /// </summary>
        static int Selected<T>() where T : UIMenuComponent
        {
            return GameHost.Field<int>(GameHost.MenuComponent<T>(), "selectedItem");
        }

        [Fact]
        public void GameStartsOnTheMainMenuWithTheMenuMusic()
        {
            GameHost.BackToMainMenu();
            Assert.Equal("MainMenuState", GameHost.MenuState());
            // Set 0, the song name and the Playing state are checked together, so the menu music
            // must actually be playing, not only selected.
            Assert.Equal(0, GameHost.Run(() => MusicModule.Get.CurrentSet));
            Assert.Equal("Happy Alley", GameHost.Run(() => MediaPlayer.Queue.ActiveSong.Name));
            Assert.Equal(MediaState.Playing, GameHost.Run(() => MediaPlayer.State));
        }

        [Fact]
        public void MainMenuSelectionWrapsAndAcceptOpensTheStudioPicture()
        {
            GameHost.BackToMainMenu();
            Assert.Equal(0, Selected<UIMainMenuComponent>());
            // Up from index 0 wraps to the last entry, 5, so the main menu has six entries; the
            // two Downs then go 5 → 0 → 1.
            GameHost.Press(Keys.Up);
            Assert.Equal(5, Selected<UIMainMenuComponent>());
            GameHost.Press(Keys.Down);
            GameHost.Press(Keys.Down);
            Assert.Equal(1, Selected<UIMainMenuComponent>());

            GameHost.Press(Keys.Space);
            // One frame lets the state machine take the accepted action before the state name is
            // read.
            GameHost.Frames(1);
            Assert.Equal("SysatecState", GameHost.MenuState());
            GameHost.Press(Keys.Escape);
            GameHost.Frames(1);
            Assert.Equal("MainMenuState", GameHost.MenuState());
        }

        [Fact]
        public void OptionsChangeVolumesInTenPercentStepsWithinZeroAndHundred()
        {
            GameHost.BackToMainMenu();
            // Both volumes start at 0.5 so the steps are predictable. One Right on sound gives 0.6
            // and "60%". Six more would reach 1.2, but the text stops at "100%". Seven Lefts on
            // music from 0.5 stop at 0 and "0%".
            GameHost.Run(() => { SoundModule.Get.UserSoundVolume = 0.5f; MusicModule.Get.UserMusicVolume = 0.5f; });
            GameHost.Press(Keys.Down);
            GameHost.Press(Keys.Down);
            GameHost.Press(Keys.Space);
            GameHost.Frames(2);
            Assert.Equal("OptionsState", GameHost.MenuState());
            // settingsValues holds the displayed value of each option row; index 0 is the sound
            // row and index 1 the music row, which the Down press at the second block moves to.
            D2Text[] values = GameHost.Field<D2Text[]>(GameHost.MenuComponent<UIOptionsMenuComponent>(), "settingsValues");

            GameHost.Press(Keys.Right);
            // Compared to three decimals because 0.5f plus a 0.1f step is not exact in float.
            Assert.Equal(0.6f, GameHost.Run(() => SoundModule.Get.UserSoundVolume), 3);
            Assert.Equal("60%", GameHost.Run(() => values[0].Text.ToString()));
            for (int i = 0; i < 6; i++)
                GameHost.Press(Keys.Right);
            Assert.Equal("100%", GameHost.Run(() => values[0].Text.ToString()));

            GameHost.Press(Keys.Down);
            for (int i = 0; i < 7; i++)
                GameHost.Press(Keys.Left);
            Assert.Equal(0f, GameHost.Run(() => MusicModule.Get.UserMusicVolume), 3);
            Assert.Equal("0%", GameHost.Run(() => values[1].Text.ToString()));

            GameHost.Press(Keys.Escape);
            GameHost.Frames(1);
            Assert.Equal("MainMenuState", GameHost.MenuState());
        }

        [Fact]
        public void CreditsShowAndBackReturns()
        {
            GameHost.BackToMainMenu();
            for (int i = 0; i < 3; i++)
                GameHost.Press(Keys.Down);
            GameHost.Press(Keys.Space);
            GameHost.Frames(1);
            Assert.Equal("CreditsState", GameHost.MenuState());
            // Besides the state name, the credits component itself must be enabled for the credits
            // to be on screen.
            Assert.True(GameHost.Run(() => GameHost.MenuComponent<UICreditsMenuComponent>().Enabled));
            GameHost.Press(Keys.Escape);
            GameHost.Frames(1);
            Assert.Equal("MainMenuState", GameHost.MenuState());
        }

        [Fact]
        public void BuyingIsRefusedWithTheWarningAndTheMenuKeepsWorking()
        {
            GameHost.BackToMainMenu();
            for (int i = 0; i < 4; i++)
                GameHost.Press(Keys.Down);
            // The refusal is written to standard output, so Console.Out is swapped for a
            // StringWriter during the press. It is restored in finally even if the press throws,
            // so later tests keep the real console.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                GameHost.Press(Keys.Space);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("not privileged to buy", output.ToString());
            // The refusal changes nothing: trial mode stays on and the full game stays locked. The
            // Down press then moves from 4 to 5, which proves the menu still takes input.
            Assert.True(Guide.IsTrialMode);
            Assert.False(PlatformModule.IsFullGameUnlocked);
            GameHost.Press(Keys.Down);
            Assert.Equal(5, Selected<UIMainMenuComponent>());
        }

        [Fact]
        public void QuitEndsTheGameProgram()
        {
            // Starts the built game as its own dotnet process from the test output folder, because
            // what is asserted is that the process itself exits.
            string program = Path.Combine(AppContext.BaseDirectory, "GameSample.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + program + "\"") { WorkingDirectory = AppContext.BaseDirectory };
            using (Process process = Process.Start(start))
            {
                // A false result both gives the game six seconds to start and asserts that it did
                // not exit on its own in that time.
                Assert.False(process.WaitForExit(6000));
                // Up wraps from Play to Quit; Space accepts.
                var keys = Process.Start("bash", "-c \"xdotool windowfocus --sync $(xdotool search --sync --pid " + process.Id + " | head -1) key --delay 200 Up space\"");
                // Waits until the key sequence has been sent to the game's window before timing
                // the exit.
                keys.WaitForExit();
                // The game gets ten seconds to exit. If it has not, it is killed before the
                // assertion, so a failing run does not leave the game program running.
                bool exited = process.WaitForExit(10000);
                if (!exited)
                    process.Kill();
                Assert.True(exited, "the game program did not quit");
            }
        }

        [Fact]
        public void ChooseGameShowsThePreviewOfTheHighlightAndZombiesPlaysTheVideo()
        {
            GameHost.BackToMainMenu();
            GameHost.Press(Keys.Space);
            GameHost.Frames(1);
            Assert.Equal("ChooseGameState", GameHost.MenuState());
            UIChooseGameMenuComponent choose = GameHost.MenuComponent<UIChooseGameMenuComponent>();
            // gameImage is read once. Its Image is then compared by reference with the private
            // memory and zombies images as the highlight moves. Two Downs from the first entry
            // reach memory, and three more reach zombies.
            D2Image preview = GameHost.Field<D2Image>(choose, "gameImage");
            GameHost.Press(Keys.Down);
            GameHost.Press(Keys.Down);
            Assert.Same(GameHost.Field<object>(choose, "memory"), preview.Image);

            for (int i = 0; i < 3; i++)
                GameHost.Press(Keys.Down);
            Assert.Same(GameHost.Field<object>(choose, "zombies"), preview.Image);
            GameHost.Press(Keys.Space);
            GameHost.Frames(1);
            Assert.Equal("PlayVideoState", GameHost.MenuState());
            // The video stand-in compiled into the game, not MonoGame's VideoPlayer.
            dynamic player = GameHost.Field<object>(GameHost.MenuComponent<UIPlayVideoMenuComponent>(), "videoPlayer");
            // player is dynamic, so State is bound at run time and cast to MediaState; Escape must
            // both return to the choose-game menu and stop playback.
            Assert.Equal(MediaState.Playing, (MediaState)player.State);
            GameHost.Press(Keys.Escape);
            GameHost.Frames(1);
            Assert.Equal("ChooseGameState", GameHost.MenuState());
            Assert.Equal(MediaState.Stopped, (MediaState)player.State);

            // A second Escape leaves the choose-game menu for the main menu.
            GameHost.Press(Keys.Escape);
            GameHost.Frames(1);
            Assert.Equal("MainMenuState", GameHost.MenuState());
        }

        /// <summary>
        /// Expects the main menu to be showing. Space opens choose game, two Downs highlight
        /// memory, and Space opens its player setup. On the game thread it returns the setup
        /// components for player slots 0 and 1, found in the single UIMenu.
        /// </summary>
        static UIPlayerSetupMenu[] OpenPlayerSetupForMemory()
        {
            GameHost.Press(Keys.Space);
            GameHost.Press(Keys.Down);
            GameHost.Press(Keys.Down);
            GameHost.Press(Keys.Space);
            GameHost.Frames(2);
            Assert.Equal("PlayersSetupState", GameHost.MenuState());
            // Single throws if there is not exactly one UIMenu, so a leftover menu object fails
            // the test here.
            return GameHost.Run(() => Enumerable.Range(0, 2).Select(i => GameHost.TheGame.GameObjects.OfType<UIMenu>().Single().FindComponentByType<UIPlayerSetupMenu>(i)).ToArray());
        }

        [Fact]
        public void PlayerOneJoinsWithTheMainControllerAndStartLaunchesTheGame()
        {
            GameHost.BackToMainMenu();
            UIPlayerSetupMenu[] setups = OpenPlayerSetupForMemory();
            Controller main = GameHost.Run(() => InputModule.Get.MainController);
            // Slot 0 already holds the main controller and is ready, while slot 1 is empty, so a
            // single Space press starts a one-player game.
            Assert.Same(main, setups[0].Controller);
            Assert.True(setups[0].IsReady);
            Assert.Null(setups[1].Controller);

            GameHost.Press(Keys.Space);
            GameHost.Frames(2);
            // Players holds exactly the main controller, one MemoryGame object exists, and the
            // menu has gone inactive.
            Assert.Equal(new[] { main }, GameHost.TheGame.Players);
            Assert.Single(GameHost.Run(() => GameHost.TheGame.GameObjects.OfType<GameSample.MemoryGame.MemoryGame>().ToList()));
            Assert.Equal("InactiveState", GameHost.MenuState());
        }

        [Fact]
        public void TwoPlayersNeedTheFullGame()
        {
            GameHost.BackToMainMenu();
            Controller keyboard = GameHost.Run(() => InputModule.Get.MainController);
            GameHost.Press(Keys.Space);
            GameHost.Frames(1);
            // A pad becomes the main controller, so the keyboard can join as the second player.
            GameHost.Run(() => InputModule.Get.MainController = new Controller(Controller.ControllerType.Pad1));
            try
            {
                // Opens the memory player setup through the action name rather than key
                // navigation, because the main controller is now the pad.
                GameHost.Run(() => GameHost.TheGame.GameObjects.OfType<UIMenu>().Single().ProcessAction("memory"));
                GameHost.Frames(2);
                Assert.Equal("PlayersSetupState", GameHost.MenuState());
                UIPlayerSetupMenu second = GameHost.Run(() => GameHost.TheGame.GameObjects.OfType<UIMenu>().Single().FindComponentByType<UIPlayerSetupMenu>(1));
                // The keyboard is no longer the main controller, so its Space press joins slot 1.
                GameHost.Press(Keys.Space);
                GameHost.Frames(1);
                Assert.Same(keyboard, second.Controller);
                // The current state object of the menu's private stateMachine holds the setup
                // prompt that PromptText reads.
                object setupState = GameHost.Run(() => GameHost.Field<StateMachineComponent>(GameHost.TheGame.GameObjects.OfType<UIMenu>().Single(), "stateMachine").CurrentState);
                // With two players in trial mode the prompt asks to unlock the full game. Turning
                // trial mode off and running one frame changes the prompt so it ends in " Start".
                Assert.Contains("Unlock full game", PromptText(setupState));

                Guide.IsTrialMode = false;
                GameHost.Frames(1);
                Assert.EndsWith(" Start", PromptText(setupState));
            }
            finally
            {
                // Trial mode and the main controller are shared by all tests, so finally puts back
                // trial mode and the keyboard even when an assertion fails.
                Guide.IsTrialMode = true;
                GameHost.Run(() => InputModule.Get.MainController = keyboard);
            }
        }

        /// <summary>
        /// Reads the private text field of a menu state object, then its Text on the game thread,
        /// where the UI is updated.
        /// </summary>
        static string PromptText(object setupState)
        {
            var prompt = GameHost.Field<IndieEngine.Components.UI.UIText>(setupState, "text");
            return GameHost.Run(() => prompt.Text.ToString());
        }

        [Fact]
        public void PauseMenuOpensOverTheGameResumesAndQuitsToTheMainMenu()
        {
            GameHost.BackToMainMenu();
            OpenPlayerSetupForMemory();
            GameHost.Press(Keys.Space);
            GameHost.Frames(2);

            // Escape during the memory game shows the main menu with the game paused. Space on the
            // first entry resumes it: the menu goes inactive and the game is no longer paused.
            GameHost.Press(Keys.Escape);
            GameHost.Frames(1);
            Assert.Equal("MainMenuState", GameHost.MenuState());
            Assert.True(GameHost.Run(() => GameHost.Game.IsPaused));

            GameHost.Press(Keys.Space);
            GameHost.Frames(1);
            Assert.Equal("InactiveState", GameHost.MenuState());
            Assert.False(GameHost.Run(() => GameHost.Game.IsPaused));

            // After pausing again, Up moves to the entry that ends the game. The memory game is
            // then removed, and the main menu shows unpaused.
            GameHost.Press(Keys.Escape);
            GameHost.Frames(1);
            GameHost.Press(Keys.Up);
            GameHost.Press(Keys.Space);
            GameHost.Frames(2);
            Assert.Empty(GameHost.Run(() => GameHost.TheGame.GameObjects.OfType<GameSample.MemoryGame.MemoryGame>().ToList()));
            Assert.Equal("MainMenuState", GameHost.MenuState());
            Assert.False(GameHost.Run(() => GameHost.Game.IsPaused));
        }
    }
}
