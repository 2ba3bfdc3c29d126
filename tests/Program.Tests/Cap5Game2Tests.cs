/*
 * Plays Cap5Game2 by reading which flake size the voice asked for last and tapping the flake of
 * that size, and checks the rounds that Cap5Game2Rules.Build draws. Asked parses the last request
 * in the output and maps its word to an index of Sizes. FlakesBySize orders the shown flakes by
 * scale, so that same index picks the flake of the asked size.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap5Game2Tests {

        /// <summary>
        /// The index order matches FlakesBySize: 0 is the smallest flake and 2 the largest.
        /// </summary>
        private static readonly string[] Sizes = { "mic", "mijlociu", "mare" };

        [Fact]
        public void TappingTheAskedFlakeEachRoundWins() {
            using Session game = new Session("Cap5Game2");
            // Perla starts inside the camera's view (half width 5 * 16 / 9).
            Assert.InRange(Session.Position(game.Run("show").Split('\n').First(line => line.StartsWith("Cap5Game2/perlaAnimator "))).x, -8.8f, 8.8f);
            for (int round = 0; round < 6; round++) {
                game.Run("wait 0.3");
                // The asked size indexes the size-sorted flakes, so a request for mijlociu taps
                // the middle flake.
                Assert.Contains("sound goodFX", game.Run("click " + FlakesBySize(game)[Asked(game)]));
                game.Run("wait 3.2");
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TappingTheOtherFlakesLoses() {
            using Session game = new Session("Cap5Game2");
            for (int round = 0; round < 2; round++) {
                game.Run("wait 0.3");
                string[] flakes = FlakesBySize(game);
                int asked = Asked(game);
                // Taps the flakes of the two other sizes, stopping early once lives 0 is written
                // so that no tap follows the loss.
                foreach (string flake in flakes.Where((_, size) => size != asked).TakeWhile(_ => !game.Output.Contains("lives 0"))) {
                    Assert.Contains("sound badFX", game.Run("click " + flake));
                    game.Run("wait 1.2");
                }
                // The right flake is tapped next so the game moves on to a round where the
                // remaining wrong taps are made.
                game.Run("click " + flakes[asked]);
                game.Run("wait 2.9");
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Fact]
        public void BuildAsksEachSizeTwiceWithDistinctModelsAndOneFlakeOfEachSize() {
            for (int run = 0; run < 50; run++) {
                Cap5Game2Rules.Round[] rounds = Cap5Game2Rules.Build(new Random());
                // The six rounds ask each size twice, use six distinct models from 0 to 7, and
                // each shows all three sizes.
                Assert.Equal(new[] { 0, 0, 1, 1, 2, 2 }, rounds.Select(round => round.Target).OrderBy(target => target));
                Assert.Equal(6, rounds.Select(round => round.Type).Distinct().Count(type => type >= 0 && type < 8));
                Assert.All(rounds, round => Assert.Equal(new[] { 0, 1, 2 }, round.Sizes.OrderBy(size => size)));
            }
        }

        /// <summary>The size the voice asked for last: 0 small (mic) to 2 large (mare).</summary>
        private static int Asked(Session game) {
            // Last throws if no request has been written yet, and an unknown word gives -1 from
            // IndexOf.
            return Array.IndexOf(Sizes, Regex.Matches(game.Output, @"cerinta: Alege fulgul (\w+)").Last().Groups[1].Value);
        }

        /// <summary>The flakes shown, smallest first, by the scale that show gives their model.</summary>
        private static string[] FlakesBySize(Session game) {
            // A flake line without a scale is ordered as scale 1; the invariant culture makes the
            // decimal point read the same everywhere.
            return game.Run("show").Split('\n').Select(line => Regex.Match(line, @"^(Cap5Game2/fulgi\[\d\])/[^/]+/fulg\d .*?(scale (\S+))?$"))
                .Where(match => match.Success).OrderBy(match => match.Groups[3].Success ? float.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture) : 1f)
                .Select(match => match.Groups[1].Value).ToArray();
        }
    }
}
