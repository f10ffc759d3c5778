/*
 * Plays the Memory mini-game through key presses, reading each tile's face from the game's private
 * tile list. Pick reaches any of the 16 tiles using only Down and Right, since the cursor wraps on
 * the 4 by 4 grid, then turns the tile. The one-player test makes a miss, clears every pair,
 * checks the step count and starts a new game from the finished screen. The two-player test puts
 * both players on the keyboard to check that a miss passes the turn and matches score for the
 * player on turn.
 */
using System;
using System.Collections;
using System.Linq;
using GameSample;
using GameSample.MemoryGame;
using IndieEngine;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class MemoryTests
    {

        static int[] Faces(MemoryGame memory)
        {
            // The faces in the order of the tiles on the grid, read from each tile's Index
            // property.
            return GameHost.Field<IList>(memory, "blocks").Cast<object>().Select(b => GameHost.Property<int>(b, "Index")).ToArray();
        }

        /// <summary>
        /// Moves the cursor to the tile with arrow keys (down rows, then right along the row) and
        /// turns it.
        /// </summary>
        static void Pick(MemoryGame memory, int tile)
        {
            int selected = GameHost.Field<int>(memory, "selected");
            // Only Down and Right are used, relying on the cursor wrapping: presses = (target -
            // current + 4) % 4 for rows and columns. From tile 13 (row 3, column 1) to tile 6 (row
            // 1, column 2): 2 Down, then 1 Right.
            for (int i = 0; i < (tile / 4 - selected / 4 + 4) % 4; i++)
                GameHost.Press(Keys.Down);
            for (int i = 0; i < (tile % 4 - selected % 4 + 4) % 4; i++)
                GameHost.Press(Keys.Right);
            Assert.Equal(tile, GameHost.Field<int>(memory, "selected"));
            GameHost.Press(Keys.Space);
        }

        [Fact]
        public void MemoryIsPlayedToItsEndAndOffersPlayAgain()
        {
            GameHost.StartFromMenu(2);
            MemoryGame memory = GameHost.MiniGame<MemoryGame>();
            // The introduction is shown first, and Space dismisses it.
            Assert.StartsWith("Find two matching tiles", GameHost.Message(memory));
            GameHost.Press(Keys.Space);

            int[] faces = Faces(memory);
            // A miss first: both tiles turn back after 2 s and count a step.
            int other = Array.FindIndex(faces, f => f != faces[0]);
            Pick(memory, 0);
            Pick(memory, other);
            // One second in, tile 0 is still face up; 2.2 s in, it has turned back, and neither
            // score moved.
            GameHost.Wait(1);
            Assert.True(GameHost.Property<bool>(GameHost.Field<IList>(memory, "blocks")[0], "Uncovered"));
            GameHost.Wait(1.2f);
            Assert.False(GameHost.Property<bool>(GameHost.Field<IList>(memory, "blocks")[0], "Uncovered"));
            Assert.Equal(new[] { 0, 0 }, GameHost.Field<int[]>(memory, "playerScores"));

            // Each face appears on two tiles; waiting over 2 s after each pair lets the match
            // finish before the next pick.
            foreach (int face in faces.Distinct())
            {
                int[] pair = Enumerable.Range(0, 16).Where(i => faces[i] == face).ToArray();
                Pick(memory, pair[0]);
                Pick(memory, pair[1]);
                GameHost.Wait(2.1f);
            }
            Assert.Equal(8, GameHost.Field<int[]>(memory, "playerScores")[0]);
            GameHost.Frames(1);
            // 9 steps are the miss plus the 8 matches.
            Assert.Equal("You finished the game in 9 steps!", GameHost.Message(memory));

            GameHost.Wait(2.1f);
            Assert.True(GameHost.Field<bool>(memory, "gameFinishedComponentShown"));
            // Space on the finished screen starts a new game, so the mini-game is a new instance.
            GameHost.Press(Keys.Space);
            GameHost.Frames(2);
            Assert.NotSame(memory, GameHost.MiniGame<MemoryGame>());
        }

        [Fact]
        public void WithTwoPlayersAMissPassesTheTurnAndAMatchScoresForThePlayerOnTurn()
        {
            GameHost.BackToMainMenu();
            Controller keyboard = GameHost.Run(() => InputModule.Get.MainController);
            // Both players play on the keyboard, so each turn can be played here.
            GameHost.Run(() =>
            {
                // Both players share the main keyboard controller, so one keyboard plays both
                // turns.
                GameHost.TheGame.Players = new[] { keyboard, keyboard };
                GameHost.TheGame.Clear(GameHost.TheGame.initializeMemory);
            });
            GameHost.Frames(2);
            MemoryGame memory = GameHost.MiniGame<MemoryGame>();
            GameHost.Press(Keys.Space);
            int[] faces = Faces(memory);

            Pick(memory, 0);
            Pick(memory, Array.FindIndex(faces, f => f != faces[0]));
            GameHost.Wait(2.1f);
            // The miss moved the turn from player 0 to player 1; matches keep it there, so player
            // 1 ends with all 8 pairs.
            Assert.Equal(1, GameHost.Field<int>(memory, "activePlayer"));

            foreach (int face in faces.Distinct())
            {
                int[] pair = Enumerable.Range(0, 16).Where(i => faces[i] == face).ToArray();
                Pick(memory, pair[0]);
                Pick(memory, pair[1]);
                GameHost.Wait(2.1f);
                Assert.Equal(1, GameHost.Field<int>(memory, "activePlayer"));
            }
            Assert.Equal(new[] { 0, 8 }, GameHost.Field<int[]>(memory, "playerScores"));
            GameHost.Frames(1);
            Assert.EndsWith("wins the game!", GameHost.Message(memory));

            // Restart covers the tiles again and starts the end timer anew.
            GameHost.Run(() => memory.Restart());
            Assert.All(GameHost.Field<IList>(memory, "blocks").Cast<object>(), b => Assert.False(GameHost.Property<bool>(b, "Uncovered")));
            Assert.Equal(0, GameHost.Field<float>(memory, "gameFinishedTime"));
            GameHost.BackToMainMenu();
        }
    }
}
