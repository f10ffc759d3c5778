using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using IndieEngine;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// IndieGame is a singleton bound to the thread that made its window, so all tests share one
    /// game, TheGame as the game program makes it, that lives on its own thread; tests hand work to that thread and step it frame by frame.
    /// </summary>
    public static class GameHost
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly List<Keys> keys = new List<Keys>();
        static Thread thread;

        public static IndieGame Game { get; private set; }

        public static void Run(Action action)
        {
            Start();
            if (Thread.CurrentThread == thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Run<T>(Func<T> function)
        {
            T result = default(T);
            Run(() => { result = function(); });
            return result;
        }

        /// <summary>
        /// Runs frames on the game thread and fails on the error the game caught and keeps showing.
        /// </summary>
        public static void Frames(int count, int sleepMilliseconds = 0)
        {
            Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    if (sleepMilliseconds > 0)
                        Thread.Sleep(sleepMilliseconds);
                    Game.RunOneFrame();
                    var crash = (Exception)typeof(IndieGame).GetField("unhandledException", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
                    if (crash != null)
                        ExceptionDispatchInfo.Capture(crash).Throw();
                }
            });
        }

        /// <summary>
        /// Holds the keys down for the next frames, as the keyboard would report them.
        /// </summary>
        public static void Hold(params Keys[] held)
        {
            Run(() => { keys.Clear(); keys.AddRange(held); });
        }

        /// <summary>
        /// Presses and releases a key, one frame each.
        /// </summary>
        public static void Press(Keys key)
        {
            Hold(key);
            Frames(1);
            Hold();
            Frames(1);
        }

        /// <summary>
        /// Lets the given game time pass: frames of 50 ms (the engine's longest) at ten times speed.
        /// </summary>
        public static void Wait(float seconds)
        {
            Run(() => Game.SpeedModifier = 10);
            try
            {
                Frames((int)Math.Ceiling(seconds / 0.05f) + 1, 6);
            }
            finally
            {
                Run(() => Game.SpeedModifier = 1);
            }
        }

        public static T Property<T>(object owner, string name)
        {
            return (T)owner.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Starts a game from the main menu as a player does: Play, the game's option, Start.
        /// </summary>
        public static void StartFromMenu(int option)
        {
            BackToMainMenu();
            Press(Keys.Space);
            for (int i = 0; i < option; i++)
                Press(Keys.Down);
            Press(Keys.Space);
            Frames(1);
            Press(Keys.Space);
            Frames(2);
        }

        /// <summary>
        /// The running mini game of the given type.
        /// </summary>
        public static T MiniGame<T>()
        {
            return Run(() => System.Linq.Enumerable.Single(System.Linq.Enumerable.OfType<T>(TheGame.GameObjects)));
        }

        /// <summary>
        /// The text of a mini game's message panel.
        /// </summary>
        public static string Message(GameSample.MiniGameBase miniGame)
        {
            IndieEngine.Components.UI.UIText text = Field<IndieEngine.Components.UI.UIText>(miniGame, "messageText");
            return Run(() => text.Text.ToString());
        }

        /// <summary>
        /// Reads a private field, for what the game keeps to itself (menu states, selections).
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static GameSample.TheGame TheGame { get { return (GameSample.TheGame)Game; } }

        /// <summary>
        /// Leaves whatever runs and rebuilds the main menu, as "Back to main menu" does.
        /// </summary>
        public static void BackToMainMenu()
        {
            Hold();
            Run(() => TheGame.Clear(TheGame.initializeMenu));
            Frames(3);
        }

        /// <summary>
        /// The menu's current state, by its class name.
        /// </summary>
        public static string MenuState()
        {
            return Run(() =>
            {
                GameSample.UIMenu menu = System.Linq.Enumerable.Single(System.Linq.Enumerable.OfType<GameSample.UIMenu>(TheGame.GameObjects));
                return Field<IndieEngine.Components.StateMachineComponent>(menu, "stateMachine").CurrentState.GetType().Name;
            });
        }

        public static T MenuComponent<T>() where T : IndieEngine.GameObjectComponent
        {
            return Run(() => System.Linq.Enumerable.Single(System.Linq.Enumerable.OfType<GameSample.UIMenu>(TheGame.GameObjects)).FindComponentByType<T>());
        }

        static void Start()
        {
            lock (work)
            {
                if (thread != null)
                    return;
                thread = new Thread(() =>
                {
                    Game = CreateGame();
                    foreach (Action action in work.GetConsumingEnumerable())
                        action();
                });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        static IndieGame CreateGame()
        {
            IndieGame game = new GameSample.TheGame(new string[0]);
            // From here on the keyboard reports the keys the tests hold.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { keys });
            game.RunOneFrame();
            return game;
        }
    }
}
