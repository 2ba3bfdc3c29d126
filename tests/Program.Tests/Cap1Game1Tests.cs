/*
 * Plays the Cap1Game1 scene by script through a Session. One test clicks every box that shows a
 * winter item on each page and expects a win with no life lost. The other clicks summer items
 * until the hearts are gone and expects a loss. Boxes are found by matching the paths that Show
 * lists.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap1Game1Tests {

        [Fact]
        public void TappingEveryWinterItemOnEachPageWins() {
            using Session game = new Session("Cap1Game1");
            // The loop covers at most four pages and ends early once the session reports the game
            // over; wait 3 lets three seconds pass before the next page's boxes are read.
            for (int page = 0; page < 4 && !game.Over; page++) {
                foreach (string box in Boxes(game, "haineIarnaSequence")) {
                    Assert.Contains("sound goodFX", game.Run("click " + box));
                }
                game.Run("wait 3");
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TappingSummerItemsUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap1Game1");
            for (int page = 0; page < 3 && !game.Output.Contains("lives 0"); page++) {
                // TakeWhile is checked again before each box, so clicking stops as soon as the
                // output shows lives 0 and no click is sent after that.
                foreach (string box in Boxes(game, "haineVaraSequence").TakeWhile(_ => !game.Output.Contains("lives 0"))) {
                    Assert.Contains("sound badFX", game.Run("click " + box));
                }
                foreach (string box in Boxes(game, "haineIarnaSequence").TakeWhile(_ => !game.Output.Contains("lives 0"))) {
                    game.Run("click " + box);
                }
                game.Run("wait 3");
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>The boxes that show an item of that sequence, winter or summer.</summary>
        private static string[] Boxes(Session game, string sequence) {
            // Example: the path Cap1Game1/boxHaine[2]/haineIarnaSequence[0]/scarf gives
            // Cap1Game1/boxHaine[2]; each index must be a single digit and the last segment only
            // word characters.
            return game.Show().Select(path => Regex.Match(path, @"^(Cap1Game1/boxHaine\[\d\])/" + sequence + @"\[\d\]/\w+$"))
                .Where(match => match.Success).Select(match => match.Groups[1].Value).ToArray();
        }
    }
}
