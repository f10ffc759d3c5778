using System.Linq;
using GameSample;
using IndieEngine;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class SequenceTests
    {
        // The keyboard keys of the guesses A, B, X and Y.
        static readonly Keys[] GuessKeys = { Keys.A, Keys.M, Keys.X, Keys.Q };

        /// <summary>
        /// Waits while the row is shown and hidden, enters the guesses (the sequence with the
        /// given number of positions wrong) and waits for the score and the Continue prompt.
        /// </summary>
        static void PlayRound(SequenceGame game, int round, int wrong)
        {
            GameHost.Wait(4 + 0.7f * round + 0.6f);
            int[] sequence = GameHost.Field<int[]>(game, "sequence");
            int length = 4 + round;
            for (int i = 0; i < length; i++)
                GameHost.Press(GuessKeys[i < wrong ? (sequence[i] + 1) % 4 : sequence[i]]);
            GameHost.Wait(3.6f);
        }

        [Fact]
        public void SequenceIsPlayedThroughItsFiveRounds()
        {
            GameHost.StartFromMenu(4);
            SequenceGame game = GameHost.MiniGame<SequenceGame>();
            Assert.StartsWith("Repeat the sequence", GameHost.Message(game));
            GameHost.Press(Keys.Space);

            for (int round = 0; round < 5; round++)
            {
                PlayRound(game, round, round == 0 ? 1 : 0);
                if (round == 0)
                    Assert.Contains("scores 3 points!", GameHost.Message(game));
                GameHost.Press(Keys.Space);
            }
            GameHost.Frames(1);
            Assert.Equal("You scored 29 points out of 30!", GameHost.Message(game));
            GameHost.Wait(2.1f);
            Assert.True(GameHost.Field<bool>(game, "gameFinishedComponentShown"));
            GameHost.Press(Keys.Escape);
            GameHost.Frames(2);
            Assert.Equal("MainMenuState", GameHost.MenuState());
        }

        [Fact]
        public void ScoreCountsMatchingPositionsForEachPlayer()
        {
            GameHost.BackToMainMenu();
            Controller keyboard = GameHost.Run(() => InputModule.Get.MainController);
            // Both players guess on the keyboard, so every press is a guess of each.
            GameHost.Run(() =>
            {
                GameHost.TheGame.Players = new[] { keyboard, keyboard };
                GameHost.TheGame.Clear(GameHost.TheGame.initializeSequence);
            });
            GameHost.Frames(2);
            SequenceGame game = GameHost.MiniGame<SequenceGame>();
            GameHost.Press(Keys.Space);

            PlayRound(game, 0, 4);
            Assert.Equal(new[] { 0, 0 }, GameHost.Field<int[]>(game, "scoreValues"));
            Assert.Equal("Keyboard Player scores 0 points!\nKeyboard Player scores 0 points!\n", GameHost.Message(game));
            GameHost.Press(Keys.Space);
            PlayRound(game, 1, 2);
            Assert.Equal(new[] { 3, 3 }, GameHost.Field<int[]>(game, "scoreValues"));
            GameHost.BackToMainMenu();
        }
    }
}
