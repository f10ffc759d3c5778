/*
 * Plays Anagrams and Crossing Words in-process by key presses, checking their private state by
 * reflection. Letter blocks are read through their private letter field. hands, words,
 * activeLetters, activeSelections and playerScores are per-player arrays, and index 0 is the
 * single human player. Some tests change game state on the game thread so that a turn's result is
 * known beforehand: they reseed the shared random, put chosen letters at the front of the hand, or
 * trim the bag. The last test rewrites the word-list files, then restores and reloads them in
 * finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSample;
using IndieEngine;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class WordGamesTests
    {

        /// <summary>
        /// Joins the letters of a list of blocks in list order into a string.
        /// </summary>
        static string Letters(IList blocks)
        {
            return new string(blocks.Cast<object>().Select(b => GameHost.Field<char>(b, "letter")).ToArray());
        }

        /// <summary>
        /// Browses to each letter of the word in turn (right arrow) and picks it (Space).
        /// </summary>
        static void Spell(AnagramsGame game, string word)
        {
            foreach (char letter in word)
            {
                // The hand is read again for each letter because picking a letter takes it out of
                // the hand.
                IList hand = GameHost.Field<IList[]>(game, "hands")[0];
                // At most ten Right presses bring the active letter to the one wanted. If it is
                // not in the hand, whatever is active gets picked and the final assertion fails.
                for (int step = 0; step < 10 && Letters(hand)[GameHost.Field<int[]>(game, "activeLetters")[0]] != letter; step++)
                    GameHost.Press(Keys.Right);
                GameHost.Press(Keys.Space);
            }
            // The player's word row must now spell the word, showing that every letter was found.
            Assert.Equal(word, Letters(GameHost.Field<IList[]>(game, "words")[0]));
        }

        [Fact]
        public void AnagramsDealsTenWordsAndScoresTheOnesFound()
        {
            GameHost.StartFromMenu(3);
            AnagramsGame game = GameHost.MiniGame<AnagramsGame>();
            Assert.StartsWith("Rearrange the letters", GameHost.Message(game));
            GameHost.Press(Keys.A);
            for (int turn = 0; turn < 10; turn++)
            {
                string word = GameHost.Field<string>(game, "theWord");
                // The hand must be a rearrangement of the dealt word, so the sorted letters are
                // compared.
                Assert.Equal(word.OrderBy(c => c), Letters(GameHost.Field<IList[]>(game, "hands")[0]).OrderBy(c => c));
                // The last of the ten turns is given up with Home and the other nine are spelled
                // and submitted with Delete, so the final score is 9/10.
                if (turn == 9)
                {
                    GameHost.Press(Keys.Home);
                    GameHost.Frames(1);
                    Assert.Equal("The word was " + word.ToUpper() + ".", GameHost.Message(game));
                }
                else
                {
                    Spell(game, word);
                    GameHost.Press(Keys.Delete);
                    GameHost.Frames(1);
                    Assert.Equal("Correct!\nThe word was " + word.ToUpper() + ".", GameHost.Message(game));
                }
                // A moves on to the next word, and after the tenth it ends the game.
                GameHost.Press(Keys.A);
            }
            GameHost.Frames(1);
            Assert.Equal("Game finished!\nYour score: 9/10.", GameHost.Message(game));
            GameHost.Wait(2.1f);
            Assert.True(GameHost.Field<bool>(game, "gameFinishedComponentShown"));
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void AnagramsTakesAnyArrangementInTheDictionaryAndRefusesOthers()
        {
            GameHost.StartFromMenu(3);
            AnagramsGame game = GameHost.MiniGame<AnagramsGame>();
            GameHost.Press(Keys.A);
            string word = GameHost.Field<string>(game, "theWord");
            // "stone" is dealt here, so that another arrangement of it is a word too.
            for (int seed = 0; !word.Equals("stone"); seed++)
            {
                // Reseeds CommonTools' private static random with 0, 1, 2 and so on, and restarts
                // Anagrams after each seed. The loop ends only once a seed deals "stone".
                GameHost.Run(() =>
                {
                    typeof(CommonTools).GetField("random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new Random(seed));
                    GameHost.TheGame.Clear(GameHost.TheGame.initializeAnagrams);
                });
                GameHost.Frames(2);
                game = GameHost.MiniGame<AnagramsGame>();
                word = GameHost.Field<string>(game, "theWord");
            }
            // The restarted game shows its introduction again, which A dismisses.
            GameHost.Press(Keys.A);

            // "tseno" uses the dealt letters but is refused: the wrong marker shows with alpha
            // between 200 and 255, and the score stays 0.
            Spell(game, "tseno");
            GameHost.Press(Keys.Delete);
            UIText[] wrong = GameHost.Field<UIText[]>(game, "wrong");
            Assert.InRange(GameHost.Run(() => (int)wrong[0].AlphaModifier), 200, 255);
            Assert.Equal(0, GameHost.Field<int[]>(game, "playerScores")[0]);

            // Remove takes the letters back, last first.
            for (int i = 0; i < 5; i++)
                GameHost.Press(Keys.Insert);
            // All five letters are back in the hand, ready to be spelled again.
            Assert.Equal(5, GameHost.Field<IList[]>(game, "hands")[0].Count);
            // "notes", another arrangement of the same letters, is accepted and scores 1.
            Spell(game, "notes");
            GameHost.Press(Keys.Delete);
            GameHost.Frames(1);
            Assert.Equal(1, GameHost.Field<int[]>(game, "playerScores")[0]);
            Assert.Equal("Correct!\nThe word was NOTES.", GameHost.Message(game));
            GameHost.BackToMainMenu();
        }
    
        /// <summary>
        /// Starts Crossing Words, past its introduction, with a hand that begins with the letters.
        /// </summary>
        static WordPuzzleGame NewCrossingWords(string letters, bool emptyBag)
        {
            // Restarts Crossing Words and gives it two frames to set up before A passes the
            // introduction.
            GameHost.Run(() => GameHost.TheGame.Clear(GameHost.TheGame.initializeWordPuzzle));
            GameHost.Frames(2);
            WordPuzzleGame game = GameHost.MiniGame<WordPuzzleGame>();
            GameHost.Press(Keys.A);
            GameHost.Run(() =>
            {
                IList hand = GameHost.Field<IList[]>(game, "hands")[0];
                IList bag = GameHost.Field<IList>(game, "bag");
                // Goes from last letter to first and inserts each block at index 0, so "cat"
                // inserts t, then a, then c, and the hand begins c, a, t. First throws if the bag
                // has no such letter.
                for (int i = letters.Length - 1; i >= 0; i--)
                {
                    object block = bag.Cast<object>().First(b => GameHost.Field<char>(b, "letter") == letters[i]);
                    bag.Remove(block);
                    hand.Insert(0, block);
                }
                if (emptyBag)
                    bag.Clear();
            });
            return game;
        }

        /// <summary>
        /// Lays the first letters of the hand from the cell on, one cell apart along the row (or
        /// the given step), moving the cursor with the arrow keys, then places the word.
        /// </summary>
        static string Lay(WordPuzzleGame game, int count, int x, int y, int stepX = 1, int stepY = 0)
        {
            // Target cells are (x + i·stepX, y + i·stepY); Lay(game, 3, 6, 7) lays on (6,7), (7,7)
            // and (8,7). The cursor moves along X first and then along Y, with at most 30 presses
            // per letter.
            for (int i = 0; i < count; i++)
            {
                Microsoft.Xna.Framework.Vector2 target = new Microsoft.Xna.Framework.Vector2(x + i * stepX, y + i * stepY);
                for (int step = 0; step < 30 && GameHost.Field<Microsoft.Xna.Framework.Vector2[]>(game, "activeSelections")[0] != target; step++)
                {
                    Microsoft.Xna.Framework.Vector2 cursor = GameHost.Field<Microsoft.Xna.Framework.Vector2[]>(game, "activeSelections")[0];
                    GameHost.Press(cursor.X != target.X ? (cursor.X < target.X ? Keys.Right : Keys.Left) : (cursor.Y < target.Y ? Keys.Down : Keys.Up));
                }
                // A lays the selected letter; A is also a browse key, so D brings the selection back
                // to the first letter.
                GameHost.Press(Keys.A);
                GameHost.Press(Keys.D);
            }
            // Delete places the laid letters as a word, and one frame later the message holds the
            // result.
            GameHost.Press(Keys.Delete);
            GameHost.Frames(1);
            return GameHost.Message(game);
        }

        [Fact]
        public void CrossingWordsIsPlayedUntilBagAndHandsAreEmpty()
        {
            GameHost.StartFromMenu(1);
            WordPuzzleGame game = GameHost.MiniGame<WordPuzzleGame>();
            Assert.StartsWith("Create a crossword", GameHost.Message(game));
            GameHost.Press(Keys.A);
            game = NewCrossingWords("cat", true);

            // "cat" across row 7 crosses (7,7), the cell that both accepted first words cover. It
            // scores 3.
            Assert.Equal("Word score: 3\nYour total score: 3", Lay(game, 3, 6, 7));
            GameHost.Press(Keys.A);
            // With the bag emptied, the hand holds eight letters after the turn.
            Assert.Equal(8, GameHost.Field<IList[]>(game, "hands")[0].Count);
            // With the bag empty, Shuffle gives the hand up.
            GameHost.Press(Keys.Home);
            GameHost.Frames(1);
            Assert.Equal("Game finished! Your score: 3.", GameHost.Message(game));
            GameHost.Wait(2.1f);
            Assert.True(GameHost.Field<bool>(game, "gameFinishedComponentShown"));
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void CrossingWordsChecksLineCentreGapsAndWordsAndScoresLongWords()
        {
            GameHost.StartFromMenu(1);
            // Each refusal is checked on a new game. (7,7) then (8,8) is diagonal, and "cat" at
            // (0,0) misses the centre. A step of 2 leaves a gap, and "tca" is not a word; the
            // message shows it in capitals.
            Assert.Equal("All placed letters have to form a diagonal or vertical line.", Lay(NewCrossingWords("ca", false), 2, 7, 7, 1, 1));
            Assert.Equal("The first word has to be placed on the center tile.", Lay(NewCrossingWords("cat", false), 3, 0, 0));
            Assert.Equal("Letters have to form a continuous line.", Lay(NewCrossingWords("ca", false), 2, 7, 7, 2));
            Assert.Equal("Word TCA not found in dictionary.", Lay(NewCrossingWords("tca", false), 3, 6, 7));

            WordPuzzleGame game = NewCrossingWords("cats", false);
            // "cats" down column 7 from row 4 ends on (7,7). Its four letters score 4, and the
            // long word bonus adds 1 for a total of 5.
            Assert.Equal("Word score: 4\nLong word bonus: 1\nYour total score: 5", Lay(game, 4, 7, 4, 0, 1));
            Assert.Equal(5, GameHost.Field<int[]>(game, "playerScores")[0]);

            // Shuffle with fewer letters left than a hand keeps the hand it draws.
            game = NewCrossingWords("", false);
            // The hand list is kept so that its size can be read after the Home press.
            IList hand = GameHost.Field<IList[]>(game, "hands")[0];
            GameHost.Run(() =>
            {
                IList bag = GameHost.Field<IList>(game, "bag");
                // The bag is cut to 3 letters and the hand to 4; after Home the hand holds 7, that
                // is 4 + 3.
                while (bag.Count > 3)
                    bag.RemoveAt(0);
                while (hand.Count > 4)
                    hand.RemoveAt(0);
            });
            GameHost.Press(Keys.Home);
            Assert.Equal(7, GameHost.Run(() => hand.Count));
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void WordListsWithWindowsLineEndsLoadTheirWords()
        {
            // The word lists are read from the Content/Words folder under the title location, and
            // their text is saved first so it can be put back.
            string folder = System.IO.Path.Combine(Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation, "Content", "Words");
            string dictionaryFile = System.IO.Path.Combine(folder, "word.lst.txt");
            string basicFile = System.IO.Path.Combine(folder, "basiclist.txt");
            string dictionaryText = System.IO.File.ReadAllText(dictionaryFile);
            string basicText = System.IO.File.ReadAllText(basicFile);
            // The anagram word list is a private static field, reached by reflection so the test
            // can clear and inspect it.
            List<string> basicWords = (List<string>)typeof(AnagramsGame).GetField("basicWordsList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // Both lists are cleared before LoadContent, so afterwards they hold only the words in
            // the files.
            Action reload = () => GameHost.Run(() =>
            {
                WordPuzzleGame.dictionary.Clear();
                basicWords.Clear();
                WordPuzzleGame.LoadContent();
                AnagramsGame.LoadContent();
            });
            try
            {
                // Windows line ends: the loaded words must be "cat", "dog", "stone" and "notes"
                // without a trailing carriage return.
                System.IO.File.WriteAllText(dictionaryFile, "cat\r\ndog");
                System.IO.File.WriteAllText(basicFile, "stone\r\nnotes");
                reload();
                Assert.True(WordPuzzleGame.dictionary.ContainsKey("cat") && WordPuzzleGame.dictionary.ContainsKey("dog"));
                Assert.Equal(new[] { "stone", "notes" }, basicWords);
            }
            finally
            {
                // The original files are restored and reloaded even if an assertion fails, so
                // later tests see the full lists.
                System.IO.File.WriteAllText(dictionaryFile, dictionaryText);
                System.IO.File.WriteAllText(basicFile, basicText);
                reload();
            }
        }
    }
}
