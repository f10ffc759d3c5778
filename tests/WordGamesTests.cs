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
        static T Game<T>()
        {
            return GameHost.Run(() => GameHost.TheGame.GameObjects.OfType<T>().Single());
        }

        static string Message(object game)
        {
            UIText text = GameHost.Field<UIText>(game, "messageText");
            return GameHost.Run(() => text.Text.ToString());
        }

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
                IList hand = GameHost.Field<IList[]>(game, "hands")[0];
                for (int step = 0; step < 10 && Letters(hand)[GameHost.Field<int[]>(game, "activeLetters")[0]] != letter; step++)
                    GameHost.Press(Keys.Right);
                GameHost.Press(Keys.Space);
            }
            Assert.Equal(word, Letters(GameHost.Field<IList[]>(game, "words")[0]));
        }

        [Fact]
        public void AnagramsDealsTenWordsAndScoresTheOnesFound()
        {
            GameHost.StartFromMenu(3);
            AnagramsGame game = Game<AnagramsGame>();
            Assert.StartsWith("Rearrange the letters", Message(game));
            GameHost.Press(Keys.A);
            for (int turn = 0; turn < 10; turn++)
            {
                string word = GameHost.Field<string>(game, "theWord");
                Assert.Equal(word.OrderBy(c => c), Letters(GameHost.Field<IList[]>(game, "hands")[0]).OrderBy(c => c));
                if (turn == 9)
                {
                    GameHost.Press(Keys.Home);
                    GameHost.Frames(1);
                    Assert.Equal("The word was " + word.ToUpper() + ".", Message(game));
                }
                else
                {
                    Spell(game, word);
                    GameHost.Press(Keys.Delete);
                    GameHost.Frames(1);
                    Assert.Equal("Correct!\nThe word was " + word.ToUpper() + ".", Message(game));
                }
                GameHost.Press(Keys.A);
            }
            GameHost.Frames(1);
            Assert.Equal("Game finished!\nYour score: 9/10.", Message(game));
            GameHost.Wait(2.1f);
            Assert.True(GameHost.Field<bool>(game, "gameFinishedComponentShown"));
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void AnagramsTakesAnyArrangementInTheDictionaryAndRefusesOthers()
        {
            GameHost.StartFromMenu(3);
            AnagramsGame game = Game<AnagramsGame>();
            GameHost.Press(Keys.A);
            string word = GameHost.Field<string>(game, "theWord");
            // "stone" is dealt here, so that another arrangement of it is a word too.
            for (int seed = 0; !word.Equals("stone"); seed++)
            {
                GameHost.Run(() =>
                {
                    typeof(CommonTools).GetField("random", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new Random(seed));
                    GameHost.TheGame.Clear(GameHost.TheGame.initializeAnagrams);
                });
                GameHost.Frames(2);
                game = Game<AnagramsGame>();
                word = GameHost.Field<string>(game, "theWord");
            }
            GameHost.Press(Keys.A);

            Spell(game, "tseno");
            GameHost.Press(Keys.Delete);
            UIText[] wrong = GameHost.Field<UIText[]>(game, "wrong");
            Assert.InRange(GameHost.Run(() => (int)wrong[0].AlphaModifier), 200, 255);
            Assert.Equal(0, GameHost.Field<int[]>(game, "playerScores")[0]);

            // Remove takes the letters back, last first.
            for (int i = 0; i < 5; i++)
                GameHost.Press(Keys.Insert);
            Assert.Equal(5, GameHost.Field<IList[]>(game, "hands")[0].Count);
            Spell(game, "notes");
            GameHost.Press(Keys.Delete);
            GameHost.Frames(1);
            Assert.Equal(1, GameHost.Field<int[]>(game, "playerScores")[0]);
            Assert.Equal("Correct!\nThe word was NOTES.", Message(game));
            GameHost.BackToMainMenu();
        }
    }
}
