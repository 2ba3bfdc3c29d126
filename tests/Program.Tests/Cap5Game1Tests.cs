/*
 * Plays Cap5Game1 through a Session by tapping boxes picked from the sign items that show lists,
 * and checks the round layout that Cap5Game1Rules.Build draws. Boxes reduces each matching shown
 * path to its boxes[n] prefix, which is what the play tests click. Build is random, so its tests
 * repeat 50 draws and check the slots, kinds, colours, signs, scales and angles of the seven
 * rounds.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap5Game1Tests {

        [Fact]
        public void TappingTheBoxWithTheRightSignEachRoundWins() {
            using Session game = new Session("Cap5Game1");
            // Each round taps every box showing a right sign, then waits 3.5 for the next; 12
            // rounds bound the loop.
            for (int round = 0; round < 12 && !game.Over; round++) {
                foreach (string box in Boxes(game, "semneCorecte")) {
                    game.Run("click " + box);
                }
                game.Run("wait 3.5");
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TappingTheBoxesWithWrongSignsLoses() {
            using Session game = new Session("Cap5Game1");
            // Boxes is read only once, so every tap goes to a wrong-sign box of the first round,
            // with a 1.2 wait between taps.
            foreach (string box in Boxes(game, "semneGresite")) {
                Assert.Contains("sound badFX", game.Run("click " + box));
                game.Run("wait 1.2");
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Fact]
        public void BuildGivesEachSlotOnceWithItsKindAndSpreadsTheRightBoxes() {
            // Slot n must carry kinds[n]: slot 0 is kind 1, slots 1 and 2 kind 2, slots 3 and 4
            // kind 3, and slots 5 and 6 kind 0.
            int[] kinds = { 1, 2, 2, 3, 3, 0, 0 };
            for (int run = 0; run < 50; run++) {
                Cap5Game1Rules.Round[] rounds = Cap5Game1Rules.Build(new Random());
                Assert.Equal(Enumerable.Range(0, 7), rounds.Select(round => round.Slot).OrderBy(slot => slot));
                Assert.All(rounds, round => Assert.Equal(kinds[round.Slot], round.Kind));
                // The sorted right boxes 0,0,1,1,2,2,3 mean boxes 0 to 2 each hold the right sign
                // twice over the seven rounds, and box 3 once.
                Assert.Equal(new[] { 0, 0, 1, 1, 2, 2, 3 }, rounds.Select(round => round.Correct).OrderBy(box => box));
            }
        }

        [Fact]
        public void BuildGivesDistinctColoursAndOneRightColourForEachPairedKind() {
            for (int run = 0; run < 50; run++) {
                Cap5Game1Rules.Round[] rounds = Cap5Game1Rules.Build(new Random());
                // Each round shows four distinct colours, all drawn from 0 to 4.
                Assert.All(rounds, round => Assert.Equal(4, round.Colors.Distinct().Count(colour => colour >= 0 && colour < 5)));
                foreach (int kind in new[] { 0, 2, 3 }) {
                    // Kinds 0, 2 and 3 each appear twice, and both rounds of a kind must colour
                    // their right box alike; kind 1 appears once and is not checked.
                    Assert.Single(rounds.Where(round => round.Kind == kind).Select(round => round.Colors[round.Correct]).Distinct());
                }
            }
        }

        [Fact]
        public void BuildDrawsTheRightSignFromItsSetAndDistinctWrongSigns() {
            for (int run = 0; run < 50; run++) {
                Cap5Game1Rules.Round[] rounds = Cap5Game1Rules.Build(new Random());
                // A sign divided by 6 gives its set, so signs 0-5 are set 0 and 6-11 set 1; sets 0
                // to 2 supply the right sign twice and set 3 once.
                Assert.Equal(new[] { 0, 0, 1, 1, 2, 2, 3 }, rounds.Select(round => round.Signs[round.Correct] / 6).OrderBy(set => set));
                foreach (Cap5Game1Rules.Round round in rounds) {
                    int[] wrong = round.Signs.Where((sign, box) => box != round.Correct).ToArray();
                    // Wrong signs are three distinct values in 0 to 21, scales run from 0.85 up to
                    // the largest float below 1, and no sign is rotated.
                    Assert.Equal(3, wrong.Distinct().Count(sign => sign >= 0 && sign < 22));
                    Assert.All(round.SignScales, scale => Assert.InRange(scale, 0.85f, 0.99999994f));
                    Assert.All(round.SignAngles, angle => Assert.Equal(0f, angle));
                }
            }
        }

        /// <summary>The boxes whose item shows a sign of that set, right (semneCorecte) or wrong (semneGresite).</summary>
        private static string[] Boxes(Session game, string signs) {
            // Group 1 keeps only the boxes[n] prefix, so a box is listed once for each matching
            // item beneath it.
            return game.Show().Select(path => Regex.Match(path, @"^(Cap5Game1/boxes\[\d\])/.*/" + signs + "$"))
                .Where(match => match.Success).Select(match => match.Groups[1].Value).ToArray();
        }
    }
}
