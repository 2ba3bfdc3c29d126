/*
 * Plays Cap3Game1 by reading the mouse's number from the newest "cerinta" line and pressing plus.
 * The winning test gives one ball more than that number, six times. The losing test first gives
 * that many, reloads and checks that the rabbit's balls are gone, then gives exactly the mouse's
 * number, five times.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap3Game1Tests {

        [Fact]
        public void GivingTheRabbitOneBallMoreThanTheMouseSixTimesWins() {
            using Session game = new Session("Cap3Game1");
            for (int round = 0; round < 6; round++) {
                // For example, "cerinta: Soricelul are 3 bulgari" leads to 4 presses.
                Plus(game, MouseBalls(game) + 1);
                Assert.Contains("sound goodFX", game.Run("click Cap3Game1/okButton"));
                game.Run("wait 5");
            }
            Assert.DoesNotContain("lives", game.Output);
            Assert.EndsWith("game over: 1\n", game.Output);
        }

        [Fact]
        public void GivingTheRabbitAsManyBallsAsTheMouseFiveTimesLoses() {
            using Session game = new Session("Cap3Game1");
            for (int round = 0; round < 5; round++) {
                int mouse = MouseBalls(game);
                Plus(game, mouse + 1);
                game.Run("click Cap3Game1/reloadButton");
                // After the reload, no bulgariIepure path is shown, so the count starts again from
                // zero.
                Assert.DoesNotContain(game.Show(), path => path.StartsWith("Cap3Game1/bulgariIepure"));
                Plus(game, mouse);
                Assert.Contains("sound badFX", game.Run("click Cap3Game1/okButton"));
                game.Run("wait 5");
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>The count the mouse shows, as the last request says it.</summary>
        private static int MouseBalls(Session game) {
            // Output holds every request made so far, so Last gives the current round's request.
            return int.Parse(Regex.Matches(game.Output, @"cerinta: Soricelul are (\d+) bulgari").Last().Groups[1].Value);
        }

        /// <summary>Presses plus that many times and lets the last ball land.</summary>
        private static void Plus(Session game, int times) {
            for (int i = 0; i < times; i++) {
                game.Run("click Cap3Game1/plusButton");
            }
            // There is one wait after all presses, not one per press.
            game.Run("wait 0.5");
        }
    }
}
