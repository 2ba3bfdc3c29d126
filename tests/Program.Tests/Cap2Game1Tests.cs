/*
 * Plays Cap2Game1 through a Session twice: once answering every round correctly, and once clicking
 * only wrong shovels until the lives are used up. Each round waits for the board, then counts the
 * shown paths that begin with "Bulgar ". It picks the shovels from the same Show listing through
 * Shovels and compares each one's number with that count.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap2Game1Tests {

        [Fact]
        public void TappingTheShovelNumberedWithTheSnowballCountWins() {
            using Session game = new Session("Cap2Game1");
            // The round cap and the Over check end the loop early, so a stalled game fails on the
            // final assertions instead of looping forever.
            for (int round = 0; round < 5 && !game.Over; round++) {
                game.Run("wait 8");
                string[] shown = game.Show();
                // The count is kept as a string so it compares directly with the digit that
                // Shovels captures.
                string count = shown.Count(path => path.StartsWith("Bulgar ")).ToString();
                // Single throws unless exactly one shovel shows the count, so the test also checks
                // that the answer is unique.
                Assert.Contains("sound goodFX", game.Run("click " + Shovels(shown).Single(shovel => shovel.number == count).path));
                game.Run("wait 5");
            }
            Assert.Contains("game over: 1", game.Output);
            // With no "lives" line at all, no wrong answer was counted.
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TappingThreeWrongShovelsLoses() {
            using Session game = new Session("Cap2Game1");
            game.Run("wait 8");
            string[] shown = game.Show();
            string count = shown.Count(path => path.StartsWith("Bulgar ")).ToString();
            // Every shovel that does not show the count is clicked in the same first round;
            // together they are expected to use up all lives.
            foreach ((string path, string number) in Shovels(shown).Where(shovel => shovel.number != count)) {
                Assert.Contains("sound badFX", game.Run("click " + path));
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>Each shovel on the board with the number it shows.</summary>
        private static (string path, string number)[] Shovels(string[] shown) {
            // Group 1 is the shovel's path and group 2 the single digit after numar_. For example
            // "Cap2Game1/tabla/lopeti[2]/numere[0]/numar_4" gives ("Cap2Game1/tabla/lopeti[2]",
            // "4"); lines that do not match are dropped.
            return shown.Select(path => Regex.Match(path, @"^(Cap2Game1/tabla/lopeti\[\d\])/numere\[\d\]/numar_(\d)$"))
                .Where(match => match.Success).Select(match => (match.Groups[1].Value, match.Groups[2].Value)).ToArray();
        }
    }
}
