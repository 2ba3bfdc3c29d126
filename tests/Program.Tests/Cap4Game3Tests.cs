/*
 * Plays Cap4Game3 by clicking the arrow that the latest request names. It also tests
 * Cap4Game3Rules: the beaver's Y clamp, the eight-direction sequence and the hole order.
 */
using System;
using System.Linq;
using Xunit;

namespace Program.Tests {

    public class Cap4Game3Tests {

        [Fact]
        public void TappingTheArrowTheVoiceSaysEachRoundWins() {
            using Session game = new Session("Cap4Game3");
            for (int round = 0; round < 8 && !game.Over; round++) {
                Assert.Contains("sound goodFX", game.Run("click " + Arrow(game, true)));
                game.Run("wait 6");
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void RelistenRepeatsTheVoiceAndTappingTheOtherArrowFirstUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap4Game3");
            // The current request text is taken before relisten, and relisten's output must repeat
            // it as a "cerinta:" line.
            string said = game.Request;
            Assert.Contains("cerinta: " + said, game.Run("click Cap4Game3/reListenButton"));
            game.Run("wait 1");
            // In each round, a wrong arrow first (badFX), then the named one to move on, until the
            // lives run out.
            while (!game.Over) {
                Assert.Contains("sound badFX", game.Run("click " + Arrow(game, false)));
                game.Run("wait 1.5");
                if (!game.Over) {
                    game.Run("click " + Arrow(game, true));
                    game.Run("wait 6");
                }
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>The arrow the last "cerinta: …" line names (stânga is buttons[0]), or the other one.</summary>
        private static string Arrow(Session game, bool named) {
            // Requests starting with "stânga" mean buttons[0] and all others buttons[1]; passing
            // false swaps the choice.
            bool left = game.Request.StartsWith("stânga");
            return "Cap4Game3/buttons[" + (left == named ? 0 : 1) + "]";
        }

        [Fact]
        public void TheBeaverIsKeptAtOrBelowTheWaterLine() {
            // 0 is lowered to -0.97, while -3 is already below it and stays unchanged.
            Assert.Equal(-0.97f, Cap4Game3Rules.ClampCastorY(0f));
            Assert.Equal(-3f, Cap4Game3Rules.ClampCastorY(-3f));
        }

        [Fact]
        public void DirectionsAreEightFourEachSideWithNoRunPastThree() {
            for (int seed = 0; seed < 50; seed++) {
                int[] directions = Cap4Game3Rules.BuildDirections(new Random(seed));
                Assert.Equal(8, directions.Length);
                Assert.Equal(4, directions.Count(side => side == 1));
                Assert.Equal(4, directions.Count(side => side == 0));
                // Joining the digits into a string makes any run of four equal sides show up as
                // "0000" or "1111".
                Assert.DoesNotContain("0000", string.Concat(directions));
                Assert.DoesNotContain("1111", string.Concat(directions));
            }
        }

        [Fact]
        public void HoleOrderIsAPermutationOfTheFourHoles() {
            for (int seed = 0; seed < 50; seed++) {
                // Sorted, the order equals 0 to 3, so each hole appears exactly once.
                Assert.Equal(new[] { 0, 1, 2, 3 }, Cap4Game3Rules.BuildHoleOrder(new Random(seed)).OrderBy(hole => hole));
            }
        }
    }
}
