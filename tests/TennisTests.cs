/*
 * Plays the Tennis mini-game in-process through GameHost, reaching it through the choose-game
 * menu's "tennis" action. Simulated time is stepped with Wait and Frames, and private fields are
 * polled to follow a served point. StartTennis leaves player setup with the main controller alone
 * and returns the running match. The tests then watch the flags ballLaunched, ballHit, groundHits
 * and pointFinished, and read each player's Score. Each test ends with BackToMainMenu so the next
 * starts from the menu.
 */
using System.Linq;
using GameSample;
using IndieEngine.Components.UI;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public class TennisTests
    {

        /// <summary>
        /// Reads the private players array and each player's Score property, in array order.
        /// </summary>
        static int[] Scores(object tennis)
        {
            object[] players = GameHost.Field<object[]>(tennis, "players");
            return players.Select(p => GameHost.Property<int>(p, "Score")).ToArray();
        }

        /// <summary>
        /// Lets the game run until a point is scored, at most the given seconds.
        /// </summary>
        static void PlayPoint(object tennis, float seconds = 40)
        {
            // Polls every 0.25 s of game time, so the default 40 s allows at most 160 waits. The
            // assertion after the loop fails if no point ended in that time.
            for (float time = 0; time < seconds && !GameHost.Field<bool>(tennis, "pointFinished"); time += 0.25f)
                GameHost.Wait(0.25f);
            Assert.True(GameHost.Field<bool>(tennis, "pointFinished"));
        }

        /// <summary>
        /// No menu option lists Tennis: the choose-game menu's action "tennis" is its entry.
        /// </summary>
        static GameSample.TennisGame.TennisGame StartTennis()
        {
            GameHost.BackToMainMenu();
            GameHost.Press(Keys.Space);
            GameHost.Frames(1);
            // Runs on the game thread after the choose-game menu is open, because the action is
            // handled by the single UIMenu.
            GameHost.Run(() => GameHost.TheGame.GameObjects.OfType<UIMenu>().Single().ProcessAction("tennis"));
            GameHost.Frames(2);
            Assert.Equal("PlayersSetupState", GameHost.MenuState());
            // The main controller is already in slot 0, so Space starts a one-player match.
            GameHost.Press(Keys.Space);
            GameHost.Frames(2);
            return GameHost.MiniGame<GameSample.TennisGame.TennisGame>();
        }

        [Fact]
        public void TennisStartsFromTheTennisActionAndAServedPointIsScored()
        {
            var tennis = StartTennis();
            Assert.Equal(new[] { 0, 0 }, Scores(tennis));
            // The human serves with the main action; the ball is thrown, then hit.
            GameHost.Press(Keys.A);
            // Half a second after A the ball has been thrown, and one more second later it has
            // been hit.
            GameHost.Wait(0.5f);
            Assert.True(GameHost.Field<bool>(tennis, "ballLaunched"));
            GameHost.Wait(1);
            Assert.True(GameHost.Field<bool>(tennis, "ballHit"));

            PlayPoint(tennis);
            // Exactly one point has been scored, whichever side won it, so only the sum is
            // checked.
            Assert.Equal(1, Scores(tennis).Sum());
            Assert.EndsWith(" scores a point!", GameHost.Message(tennis));
            // Four seconds after the point, pointFinished is cleared again for the next point.
            GameHost.Wait(4);
            Assert.False(GameHost.Field<bool>(tennis, "pointFinished"));
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void APointNeedsTheSecondBounceAndFiveWinTheMatch()
        {
            var tennis = StartTennis();
            object[] players = GameHost.Field<object[]>(tennis, "players");
            // Both scores are set to 4 on the game thread, so the next point makes one side 5 and
            // ends the match; the sum is then 5 + 4 = 9.
            GameHost.Run(() =>
            {
                foreach (object player in players)
                    player.GetType().GetProperty("Score").SetValue(player, 4);
            });
            GameHost.Press(Keys.A);
            // Steps in 0.05 s until the ball first touches the ground. One bounce alone must leave
            // the point unfinished.
            for (float time = 0; time < 40 && GameHost.Field<int>(tennis, "groundHits") < 1; time += 0.05f)
                GameHost.Wait(0.05f);
            Assert.Equal(1, GameHost.Field<int>(tennis, "groundHits"));
            Assert.False(GameHost.Field<bool>(tennis, "pointFinished"));

            PlayPoint(tennis);
            Assert.Equal(9, Scores(tennis).Sum());
            GameHost.Wait(4);
            // The win message shows four seconds after the point, and 2.1 s later the
            // game-finished component is shown.
            Assert.EndsWith(" wins the match!", GameHost.Message(tennis));
            GameHost.Wait(2.1f);
            Assert.True(GameHost.Field<bool>(tennis, "gameFinishedComponentShown"));
            GameHost.BackToMainMenu();
        }
    }
}
