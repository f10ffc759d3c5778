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
