/*
 * Plays the Mahjong mini-game through key presses while reading its private board to plan each
 * move. Board snapshots the face of every tile in each stack; Pickable and Pairs find the top
 * tiles that can be taken and which of them match, and Solvable clears a copy of the board the
 * same greedy way. StartSolvableDeal reseeds the game's shared random generator and redeals until
 * such a clearing works, so the tests can then play the deal with Pick, which steers the cursor
 * and presses Accept. One test clears the whole board; the other checks blocked stacks, mismatches
 * and a single match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSample;
using IndieEngine;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class MahjongTests
    {
        /// <summary>
        /// The board is 8 columns by 4 rows of stacks; 32 pairs clear it, as the play test counts.
        /// </summary>
        const int Cols = 8, Rows = 4;

        /// <summary>
        /// The face of each tile of each stack, bottom to top.
        /// </summary>
        static List<int>[,] Board(MahjongGame game)
        {
            return GameHost.Run(() =>
            {
                // blocks is indexed column then row, each entry a list of tiles whose private
                // index field is the face.
                IList[][] blocks = GameHost.Field<IList[][]>(game, "blocks");
                var board = new List<int>[Cols, Rows];
                for (int x = 0; x < Cols; x++)
                    for (int y = 0; y < Rows; y++)
                        board[x, y] = blocks[x][y].Cast<object>().Select(b => GameHost.Field<int>(b, "index")).ToList();
                return board;
            });
        }

        // A stack lower than its left neighbour can't be picked.
        static bool Pickable(List<int>[,] board, int x, int y)
        {
            // A stack in column 0 is pickable when not empty; elsewhere it needs at least as many
            // tiles as its left neighbour: 2 tiles next to 3 on the left is blocked, 3 next to 3
            // is not.
            return board[x, y].Count > 0 && (x == 0 || board[x, y].Count >= board[x - 1, y].Count);
        }

        static IEnumerable<(Point, Point)> Pairs(List<int>[,] board)
        {
            var tops = new List<Point>();
            for (int x = 0; x < Cols; x++)
                for (int y = 0; y < Rows; y++)
                    if (Pickable(board, x, y))
                        tops.Add(new Point(x, y));
            // Each matching pair is yielded in both orders, (a, b) and (b, a); only the top faces
            // are compared.
            return from a in tops from b in tops
                   where a != b && board[a.X, a.Y].Last() == board[b.X, b.Y].Last()
                   select (a, b);
        }

        /// <summary>
        /// Clears a copy of the board pair by pair; true when it ends empty.
        /// </summary>
        static bool Solvable(List<int>[,] board)
        {
            var copy = new List<int>[Cols, Rows];
            for (int x = 0; x < Cols; x++)
                for (int y = 0; y < Rows; y++)
                    copy[x, y] = new List<int>(board[x, y]);
            // Takes the first pair every time without trying others, which is the same order the
            // play test uses, so a deal accepted here is one that test can clear.
            for (int pair = 0; pair < 32; pair++)
            {
                // With no pair left, FirstOrDefault gives the default tuple, whose two points are
                // both (0, 0), so equal points mean the board is stuck.
                var (a, b) = Pairs(copy).FirstOrDefault();
                if (a == b)
                    return false;
                copy[a.X, a.Y].RemoveAt(copy[a.X, a.Y].Count - 1);
                copy[b.X, b.Y].RemoveAt(copy[b.X, b.Y].Count - 1);
            }
            return true;
        }

        static Vector3 Cursor(MahjongGame game)
        {
            // The first player's cursor: X is the column and Y the row.
            return GameHost.Field<Vector3[]>(game, "activeSelections")[0];
        }

        /// <summary>
        /// Moves the cursor with the arrow keys to the stack and presses Accept on its top tile.
        /// </summary>
        static void Pick(MahjongGame game, Point stack)
        {
            // Rows are reached first, then columns, each capped at 40 presses so a cursor that
            // cannot reach the stack ends the loop and the assertion below reports it.
            for (int step = 0; step < 40 && Cursor(game).Y != stack.Y; step++)
                GameHost.Press(Cursor(game).Y < stack.Y ? Keys.Down : Keys.Up);
            for (int step = 0; step < 40 && Cursor(game).X != stack.X; step++)
                GameHost.Press(Cursor(game).X < stack.X ? Keys.Right : Keys.Left);
            Assert.Equal(new Vector2(stack.X, stack.Y), new Vector2(Cursor(game).X, Cursor(game).Y));
            GameHost.Press(Keys.Space);
        }

        static void StartSolvableDeal()
        {
            GameHost.StartFromMenu(0);
            // Deals from seeded random numbers until the board can be cleared pair by pair.
            for (int seed = 0; seed == 0 || !Solvable(Board(GameHost.MiniGame<MahjongGame>())); seed++)
            {
                GameHost.Run(() =>
                {
                    typeof(CommonTools).GetField("random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new Random(seed));
                    GameHost.TheGame.Clear(GameHost.TheGame.initializeMahjong);
                });
                GameHost.Frames(2);
            }
            // The introduction waits for the main action.
            GameHost.Press(Keys.A);
            GameHost.Frames(1);
        }

        [Fact]
        public void MahjongIsPlayedUntilTheBoardIsEmpty()
        {
            StartSolvableDeal();
            MahjongGame game = GameHost.MiniGame<MahjongGame>();
            // Each cleared pair adds one to the score: after pair 0 it is 1, after the last 32.
            for (int pair = 0; pair < 32; pair++)
            {
                var (a, b) = Pairs(Board(game)).First();
                Pick(game, a);
                Pick(game, b);
                Assert.Equal(pair + 1, GameHost.Field<int[]>(game, "playerScores")[0]);
            }
            GameHost.Frames(2);
            UIText message = GameHost.Field<UIText>(game, "messageText");
            // The time is shown as two-digit minutes and seconds, as in 03:07.
            Assert.Matches(@"^You cleared the board in \d\d:\d\d!$", GameHost.Run(() => message.Text.ToString()));
            // The finished screen appears after a wait longer than 2 seconds; Escape from it
            // returns to the main menu.
            GameHost.Wait(2.1f);
            Assert.True(GameHost.Field<bool>(game, "gameFinishedComponentShown"));
            GameHost.Press(Keys.Escape);
            GameHost.Frames(2);
            Assert.Equal("MainMenuState", GameHost.MenuState());
        }

        [Fact]
        public void LowerStacksCannotBePickedAndOnlyMatchingPairsAreRemoved()
        {
            StartSolvableDeal();
            MahjongGame game = GameHost.MiniGame<MahjongGame>();
            List<int>[,] board = Board(game);

            // Moving right along a row skips a stack lower than its left neighbour.
            Point low = Enumerable.Range(0, Cols * Rows).Select(i => new Point(i % Cols, i / Cols))
                .First(p => p.X > 0 && board[p.X, p.Y].Count > 0 && !Pickable(board, p.X, p.Y));
            for (int step = 0; step < 40 && Cursor(game).Y != low.Y; step++)
                GameHost.Press(Cursor(game).Y < low.Y ? Keys.Down : Keys.Up);
            for (int step = 0; step < 40 && Cursor(game).X > 0; step++)
                GameHost.Press(Keys.Left);
            // The cursor starts at column 0 and moves right; it must never stop on the blocked
            // column, and the loop ends once it has passed it.
            while (Cursor(game).X < low.X)
            {
                GameHost.Press(Keys.Right);
                Assert.NotEqual(low.X, (int)Cursor(game).X);
            }

            // Two tops of different faces stay on the board.
            var tops = Enumerable.Range(0, Cols * Rows).Select(i => new Point(i % Cols, i / Cols)).Where(p => Pickable(board, p.X, p.Y)).ToList();
            Point first = tops[0];
            Point other = tops.First(p => board[p.X, p.Y].Last() != board[first.X, first.Y].Last());
            Pick(game, first);
            Pick(game, other);
            Assert.Equal(0, GameHost.Field<int[]>(game, "playerScores")[0]);
            Assert.Equal(board[first.X, first.Y].Count, Board(game)[first.X, first.Y].Count);

            // A pair of the same face is removed and scores.
            var (a, b) = Pairs(board).First();
            Pick(game, a);
            Pick(game, b);
            Assert.Equal(1, GameHost.Field<int[]>(game, "playerScores")[0]);
            Assert.Equal(board[a.X, a.Y].Count - 1, Board(game)[a.X, a.Y].Count);
            Assert.Equal(board[b.X, b.Y].Count - 1, Board(game)[b.X, b.Y].Count);
            // Returns to the main menu so the next test starts from there.
            GameHost.BackToMainMenu();
        }
    }
}
