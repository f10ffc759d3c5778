/*
 * Exercises the engine through the shared GameHost, which runs code against one live game and
 * advances it frame by frame, and also checks that the built engine program keeps running as a
 * separate process. The tests cover deferred adding, removing, pausing and clearing, the stop on
 * an update crash, controller input, the state machine, text wrapping, UI animation, the 2D
 * drawable lists, music volume and the storage file. Every test works on the same game, so each
 * one undoes what it changes: it removes its objects, resets the stored exception, restores
 * volumes and releases held keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.D2;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Counts Update calls and records Clear, so a test can see in which frames the game
        /// updated the owner and when it dropped it.
        /// </summary>
        class CountingComponent : GameObjectComponent
        {
            public int Updates;
            public bool Cleared;
            public CountingComponent(GameObject owner) : base(owner) { }
            public override void Update(TimeSpan timeSpan) { Updates++; }
            public override void Clear() { Cleared = true; }
        }

        /// <summary>
        /// Fails on every update to drive the game into its crash path.
        /// </summary>
        class ThrowingComponent : GameObjectComponent
        {
            public ThrowingComponent(GameObject owner) : base(owner) { }
            public override void Update(TimeSpan timeSpan) { throw new InvalidOperationException("update failed"); }
        }

        /// <summary>
        /// Passes only when the process is still alive after 6 seconds for both argument sets;
        /// exiting on its own within that time fails the test.
        /// </summary>
        [Fact]
        public void EngineProgramOpensItsWindowAndKeepsRunning()
        {
            string program = Path.Combine(AppContext.BaseDirectory, "IndieEngine.dll");
            // Plain, and with the arguments it parses (values with and without quotes).
            foreach (string arguments in new[] { "", " -video -scene=level1 -screenwidth=\"1280\"" })
            {
                var start = new ProcessStartInfo("dotnet", "\"" + program + "\"" + arguments) { WorkingDirectory = AppContext.BaseDirectory };
                using (Process process = Process.Start(start))
                {
                    bool exited = process.WaitForExit(6000);
                    // Killed so the child process does not outlive the test.
                    if (!exited)
                        process.Kill();
                    Assert.False(exited, "the engine program stopped on its own with arguments '" + arguments + "'");
                }
            }
            // One frame adds exactly one to UpdateCounter: a count of 10 before gives 13 after
            // three frames.
            int before = GameHost.Run(() => GameHost.Game.UpdateCounter);
            GameHost.Frames(3);
            Assert.Equal(before + 3, GameHost.Run(() => GameHost.Game.UpdateCounter));
        }

        [Fact]
        public void AddedAndRemovedObjectsWaitForTheNextUpdate()
        {
            // No add call follows the construction, yet the component gets updated, so creating
            // the object is enough to join the game; its first update comes only with the next
            // frame, hence 0 before and 1 after.
            CountingComponent counter = GameHost.Run(() =>
            {
                GameObject gameObject = new GameObject { Name = "counted" };
                return new CountingComponent(gameObject);
            });
            Assert.Equal(0, counter.Updates);
            GameHost.Frames(1);
            Assert.Equal(1, counter.Updates);

            // Removal is deferred as well: Clear has not run yet. After two frames Updates is
            // still 1, so the removed object was not updated in the frames that dropped it.
            GameHost.Run(() => GameHost.Game.RemoveGameObject(counter.Owner));
            Assert.False(counter.Cleared);
            GameHost.Frames(2);
            Assert.True(counter.Cleared);
            Assert.Equal(1, counter.Updates);
            Assert.Null(GameHost.Run(() => GameHost.Game.FindGameObject("counted")));
        }

        [Fact]
        public void PauseIsAppliedOnTheNextUpdateAndStopsObjectsThatDoNotIgnoreIt()
        {
            // The second owner has UpdateThoughPaused set, so only the first should stop while
            // paused.
            var (paused, unpaused) = GameHost.Run(() =>
                (new CountingComponent(new GameObject()), new CountingComponent(new GameObject { UpdateThoughPaused = true })));
            GameHost.Frames(1);

            // The flag reads false until an update applies it. Trace: after the first frame both
            // counts are 1; two paused frames leave the paused one at 1 and raise the other to 3;
            // one frame after unpausing the paused one reaches 2.
            GameHost.Run(() => GameHost.Game.IsPaused = true);
            Assert.False(GameHost.Run(() => GameHost.Game.IsPaused));
            GameHost.Frames(2);
            Assert.True(GameHost.Run(() => GameHost.Game.IsPaused));
            Assert.Equal(1, paused.Updates);
            Assert.Equal(3, unpaused.Updates);

            GameHost.Run(() => GameHost.Game.IsPaused = false);
            GameHost.Frames(1);
            Assert.Equal(2, paused.Updates);
        }

        [Fact]
        public void AnUpdateThatThrowsStopsTheGameOnTheCrashScreen()
        {
            // The crash is kept in the private unhandledException field, read here and reset in
            // finally through reflection.
            FieldInfo crash = typeof(IndieGame).GetField("unhandledException", BindingFlags.NonPublic | BindingFlags.Instance);
            var (counter, thrower) = GameHost.Run(() => (new CountingComponent(new GameObject()), new ThrowingComponent(new GameObject())));
            try
            {
                // Both frames run in one call; counter ends at 1 after two frames, so no object
                // updates once the exception is stored.
                GameHost.Run(() =>
                {
                    GameHost.Game.RunOneFrame();
                    GameHost.Game.RunOneFrame();
                });
                Assert.IsType<InvalidOperationException>(crash.GetValue(GameHost.Game));
                Assert.Equal(1, counter.Updates);
            }
            finally
            {
                // The stored exception must be cleared and both objects removed, with a frame to
                // apply the removals, or every later test would run on a stopped game.
                GameHost.Run(() =>
                {
                    crash.SetValue(GameHost.Game, null);
                    GameHost.Game.RemoveGameObject(counter.Owner);
                    GameHost.Game.RemoveGameObject(thrower.Owner);
                });
                GameHost.Frames(1);
            }
        }

        [Fact]
        public void ClearEmptiesTheGameThenRunsTheCallback()
        {
            bool called = false;
            bool oldObjectGone = false;
            GameHost.Run(() =>
            {
                new GameObject { Name = "before clear" };
                GameHost.Game.IsPaused = true;
                GameHost.Game.Clear(() =>
                {
                    called = true;
                    oldObjectGone = GameHost.Game.FindGameObject("before clear") == null;
                });
            });
            Assert.False(called);
            GameHost.Frames(1);
            Assert.True(called);
            Assert.True(oldObjectGone);
            Assert.False(GameHost.Run(() => GameHost.Game.IsPaused));
        }

        [Fact]
        public void ControllerReadsBoundKeysAndThrustOnlyOnTheFirstFrame()
        {
            // The action gets one keyboard entry and one pad entry, so the keyboard controller
            // should answer to F9 alone.
            const int action = 990001;
            GameHost.Run(() =>
            {
                Controller.DeclareGameAction(action);
                Controller.AddControlEntry(action, 45 + (int)Keys.F9);
                Controller.AddControlEntry(action, (int)Controller.ControlKey.PadX);
            });
            Controller keyboard = GameHost.Run(() => InputModule.Get.MainController);
            Assert.Equal(Controller.ControllerType.Keyboard, keyboard.GetControllerType);

            // With true, getBool is only true in the first frame the key is held; without it, it
            // stays true while the key is down, and turns false once no key is held.
            GameHost.Hold(Keys.F9);
            GameHost.Frames(1);
            Assert.True(GameHost.Run(() => keyboard.getBool(action, true)));
            GameHost.Frames(1);
            Assert.True(GameHost.Run(() => keyboard.getBool(action)));
            Assert.False(GameHost.Run(() => keyboard.getBool(action, true)));
            GameHost.Hold();
            GameHost.Frames(1);
            Assert.False(GameHost.Run(() => keyboard.getBool(action)));

            // Holding Down gives an axis change of -1 on the first frame and 0 on the next while
            // still held, so the change fires once per press.
            GameHost.Hold(Keys.Down);
            GameHost.Frames(1);
            Assert.Equal(-1, GameHost.Run(() => keyboard.GetAxisChange((int)UIMenuComponent.MenuGameActionID.MoveY)));
            GameHost.Frames(1);
            Assert.Equal(0, GameHost.Run(() => keyboard.GetAxisChange((int)UIMenuComponent.MenuGameActionID.MoveY)));
            // Released so later tests start with no key held.
            GameHost.Hold();
        }

        /// <summary>
        /// Log records the state callbacks in order, so the test can check both their order and
        /// their arguments.
        /// </summary>
        class Machine : StateMachineComponent
        {
            public string Log = "";
            public Machine(GameObject owner) : base(owner) { }
        }
        /// <summary>
        /// Creating a state with a machine registers it there; the first one registered becomes
        /// current after the next update.
        /// </summary>
        class First : StateMachineComponent.State
        {
            public First(Machine machine) : base(machine) { }
            public override void OnEnter(StateMachineComponent.State previous) { MachineAs<Machine>().Log += "enter first;"; }
            public override void OnLeave(StateMachineComponent.State next) { MachineAs<Machine>().Log += "leave first;"; }
        }
        class Second : StateMachineComponent.State
        {
            public Second(Machine machine) : base(machine) { }
            /// <summary>
            /// Writes the type name of previous, so the log shows which state was left.
            /// </summary>
            public override void OnEnter(StateMachineComponent.State previous) { MachineAs<Machine>().Log += "enter second after " + previous.GetType().Name + ";"; }
        }

        [Fact]
        public void StateMachineEntersTheFirstStateAndShiftsOnTheNextUpdate()
        {
            Machine machine = GameHost.Run(() =>
            {
                Machine m = new Machine(new GameObject());
                new First(m);
                new Second(m);
                return m;
            });
            GameHost.Frames(1);
            Assert.IsType<First>(GameHost.Run(() => machine.CurrentState));

            // Shift only takes effect on the next update: the current state is still First right
            // after it, and the frame then runs First's OnLeave before Second's OnEnter with First
            // as previous.
            GameHost.Run(() => machine.Shift(typeof(Second)));
            Assert.IsType<First>(GameHost.Run(() => machine.CurrentState));
            GameHost.Frames(1);
            Assert.IsType<Second>(GameHost.Run(() => machine.CurrentState));
            Assert.Equal("enter first;leave first;enter second after First;", machine.Log);
            // A type that is not a registered state makes Shift throw Exception itself, which
            // Assert.Throws requires exactly.
            Assert.Throws<Exception>(() => GameHost.Run(() => machine.Shift(typeof(Machine))));
        }

        [Fact]
        public void TextWrapsAtWordsWithinItsWidth()
        {
            GameHost.Run(() =>
            {
                D2Text text = new D2Text(null, "one two three");
                text.SetFont("smallest");
                Assert.Equal(1, text.NewLinesCount);

                float oneTwo = text.Font.MeasureString("one two").X;
                // One pixel wider than "one two", so those two words fit together and "three"
                // moves to a second line.
                text.Size = new Vector2(oneTwo + 1, 100);
                Assert.Equal(2, text.NewLinesCount);

                text.SetText("one\ntwo");
                Assert.Equal(2, text.NewLinesCount);

                // A word wider than the box keeps a line of its own, whole.
                text.Size = new Vector2(1, 100);
                text.SetText("three");
                Assert.Equal(1, text.NewLinesCount);

                // UI text: a new font rewraps it, and a word wider than the box stays whole.
                UIText uiText = new UIText(null, "one two three");
                // The size is set before the font; setting the font must then wrap again.
                uiText.Size = new Vector2(oneTwo + 1, 100);
                uiText.SetFont("smallest");
                // newLines holds the character index where each line ends, the last being the text
                // length: in "one two three" the space at 7 ends the first line and 13 ends the
                // text.
                Assert.Equal(new List<int> { 7, 13 }, GameHost.Field<List<int>>(uiText, "newLines"));
                uiText.Size = new Vector2(1, 100);
                uiText.SetText("three four");
                // At one pixel wide each word ends a line: the space at 5 after "three", then the
                // end at 10.
                Assert.Equal(new List<int> { 5, 10 }, GameHost.Field<List<int>>(uiText, "newLines"));
            });
        }

        [Fact]
        public void UIAnimationFadesFromTheCurrentAlpha()
        {
            GameHost.Run(() =>
            {
                UIText text = new UIText(null, "fading");
                text.AlphaModifier = 128;
                // FirstKeyIsCurrentValue makes the fade start from the alpha the target already
                // has, 128, instead of the first key's value.
                UIAnimation animation = new UIAnimation { Target = text, FirstKeyIsCurrentValue = true };
                animation.AddKey(new UIKey(0, 1, UIKey.KeyType.Alpha));
                animation.AddKey(new UIKey(1, 0, UIKey.KeyType.Alpha));

                animation.Restart();
                Assert.Equal(128, text.AlphaModifier);
                // The assertion expects about 64, half of 128, after 0.5 s; the range 63 to 65
                // allows rounding.
                animation.Update(TimeSpan.FromSeconds(0.5));
                Assert.InRange(text.AlphaModifier, 63, 65);
            });
        }

        [Fact]
        public void D2ComponentsAreDrawnFromTheirOwnList()
        {
            string file = Path.GetTempFileName();
            var (scene, loaded) = GameHost.Run(() =>
            {
                // The false flag sends this component to the game 2D list, while the one loaded
                // with true below goes to the UI 2D list.
                D2Component sceneComponent = new D2Component(new GameObject(), false);
                new D2Text(sceneComponent.Root, "saved");
                sceneComponent.StoreElementsToFile(file);
                // Stores the text element to a temporary file and loads it into a new component on
                // a new object.
                return (sceneComponent, D2Component.LoadElementsFromFile(file, new GameObject(), true));
            });
            try
            {
                // Two frames let both components be added and registered before the private
                // drawable lists are read.
                GameHost.Frames(2);
                IList game2D = GameHost.Field<IList>(GraphicsModule.Get, "drawablesGame2D");
                IList ui2D = GameHost.Field<IList>(GraphicsModule.Get, "drawablesUI2D");
                Assert.True(game2D.Contains(scene) && !ui2D.Contains(scene));
                Assert.True(ui2D.Contains(loaded) && !game2D.Contains(loaded));
                Assert.Equal("saved", GameHost.Run(() => ((D2Text)loaded.Root.Children[0]).Text.ToString()));
            }
            finally
            {
                File.Delete(file);
                GameHost.Run(() =>
                {
                    GameHost.Game.RemoveGameObject(scene.Owner);
                    GameHost.Game.RemoveGameObject(loaded.Owner);
                });
                GameHost.Frames(1);
            }
        }

        [Fact]
        public void PositiveModWrapsNegativeValuesIntoTheRange()
        {
            // positiveMod keeps results in 0 to m-1, unlike the C# % operator, which gives -1 for
            // -1 % 5; -5 gives 0 either way.
            Assert.Equal(4, CommonTools.positiveMod(-1, 5));
            Assert.Equal(0, CommonTools.positiveMod(-5, 5));
        }

        [Fact]
        public void MusicPlaysFromTheChosenSetAtUserTimesGameVolume()
        {
            GameHost.Run(() =>
            {
                try
                {
                    // Set 1 picks one of two songs at random, so either name passes; set 0 has one
                    // song.
                    MusicModule.Get.CurrentSet = 1;
                    MusicModule.Get.playRandomFromCurrentSet();
                    Assert.Contains(Microsoft.Xna.Framework.Media.MediaPlayer.Queue.ActiveSong.Name, new[] { "Peppy Pepe", "Feelin Good" });
                    MusicModule.Get.CurrentSet = 0;
                    MusicModule.Get.playRandomFromCurrentSet();
                    Assert.Equal("Happy Alley", Microsoft.Xna.Framework.Media.MediaPlayer.Queue.ActiveSong.Name);

                    // The user volume is clamped to 0..1: 1.5 reads back as 1 and -1 as 0.
                    MusicModule.Get.UserMusicVolume = 1.5f;
                    Assert.Equal(1f, MusicModule.Get.UserMusicVolume);
                    MusicModule.Get.UserMusicVolume = -1f;
                    Assert.Equal(0f, MusicModule.Get.UserMusicVolume);
                    MusicModule.Get.UserMusicVolume = 0.8f;
                    MusicModule.Get.GameMusicVolume = 0.5f;
                    // An update sets the player volume to user times game volume: 0.8 × 0.5 = 0.4,
                    // compared to three decimals.
                    MusicModule.Get.update(0.016f);
                    Assert.Equal(0.4f, Microsoft.Xna.Framework.Media.MediaPlayer.Volume, 3);
                }
                finally
                {
                    MusicModule.Get.UserMusicVolume = 0.5f;
                    MusicModule.Get.GameMusicVolume = 1f;
                }
            });
        }

        [Fact]
        public void StorageModuleSavesAndLoadsItsFile()
        {
            StorageData data = new StorageData();
            data.StoreValue("level", 7);
            data.StoreValue("name", "tester");
            StorageModule storage = GameHost.Run(() => StorageModule.Get);
            // SaveData and LoadData return while the work can still be going on, so Finish polls
            // IsWorking every 10 ms before the next step.
            void Finish()
            {
                while (storage.IsWorking)
                    System.Threading.Thread.Sleep(10);
            }

            storage.SaveData(data, true);
            Finish();
            storage.LoadData(true);
            Finish();

            // A different object with the same values shows the data came back from the file, not
            // from the object just saved.
            Assert.NotSame(data, storage.StorageData);
            Assert.Equal(7, storage.StorageData.GetIntValue("level", 0));
            Assert.Equal("tester", storage.StorageData.GetStringValue("name", ""));

            // A save file that fails to load is closed again, so the next save replaces it.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SavedGames",
                Path.GetFileNameWithoutExtension(Environment.ProcessPath), "Saves", "common_data.sav");
            // Overwrites the save file with broken XML, so the next load fails; the save after it
            // must still write the file and the last load read 7 again.
            File.WriteAllText(file, "<Root><level>");
            storage.LoadData(true);
            Finish();
            storage.SaveData(data, true);
            Finish();
            storage.LoadData(true);
            Finish();
            Assert.Equal(7, storage.StorageData.GetIntValue("level", 0));
        }
    }
}
