/*
 * Plays Cap4Game2 and tests Cap4Game2Rounds.Build. Boxes reads the floating half's type (ghinda_N)
 * from Show and returns the box paths whose pair has that type, or the paths whose pair does not.
 * The winning test clicks the single match each round. The losing test clicks every non-match,
 * each expected to give badFX, then clicks the match to reach the next round, until the game is
 * over.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap4Game2Tests {

        [Fact]
        public void TappingTheBoxWithTheMatchingHalfEachRoundWins() {
            using Session game = new Session("Cap4Game2");
            for (int round = 0; round < 6 && !game.Over; round++) {
                Assert.Contains("sound goodFX", game.Run("click " + Boxes(game, true).Single()));
                game.Run("wait 4");
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TappingBoxesWithOtherHalvesUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap4Game2");
            while (!game.Over) {
                // TakeWhile stops clicking as soon as a click has ended the game.
                foreach (string box in Boxes(game, false).TakeWhile(_ => !game.Over)) {
                    Assert.Contains("sound badFX", game.Run("click " + box));
                    game.Run("wait 1.5");
                }
                if (!game.Over) {
                    game.Run("click " + Boxes(game, true).Single());
                    game.Run("wait 4");
                }
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>The boxes whose half matches the floating half (ghindaJumatate) in type, or those whose half does not.</summary>
        private static string[] Boxes(Session game, bool matching) {
            string[] shown = game.Show();
            // Single requires exactly one floating half on screen.
            string half = shown.Select(path => Regex.Match(path, @"/ghindaJumatate/(ghinda_\d)_jumatate$")).Single(match => match.Success).Groups[1].Value;
            // For example, ".../boxes[1]/boxGhinde[0]/ghinda_3_perechea" with the half ghinda_3
            // yields "Cap4Game2/boxes[1]" only when matching is true.
            return shown.Select(path => Regex.Match(path, @"^(Cap4Game2/boxes\[\d\])/boxGhinde\[\d\]/(ghinda_\d)_perechea$"))
                .Where(match => match.Success && (match.Groups[2].Value == half) == matching).Select(match => match.Groups[1].Value).ToArray();
        }

        [Fact]
        public void RoundsHaveDistinctTypesThreeDistinctOptionsHoldingTheAnswerAndHalfMirrored() {
            for (int seed = 0; seed < 50; seed++) {
                // With these arguments, the 7 rounds have 7 different types. Each round has 3
                // different options, its Options[Correct] equals its Type, and exactly 3 rounds
                // are Mirrored.
                Cap4Game2Rounds.Round[] rounds = Cap4Game2Rounds.Build(new Random(seed), 7, 8, 3);
                Assert.Equal(7, rounds.Select(round => round.Type).Distinct().Count());
                Assert.All(rounds, round => Assert.Equal(3, round.Options.Distinct().Count()));
                Assert.All(rounds, round => Assert.Equal(round.Type, round.Options[round.Correct]));
                Assert.Equal(3, rounds.Count(round => round.Mirrored));
            }
        }

        [Fact]
        public void NoTwoRoundsInARowShareABackgroundUnlessThereIsOnlyOne() {
            for (int seed = 0; seed < 50; seed++) {
                Cap4Game2Rounds.Round[] rounds = Cap4Game2Rounds.Build(new Random(seed), 8, 8, 2);
                // Skip(1).Zip pairs each round with the one before it, so with two backgrounds,
                // consecutive rounds always differ.
                Assert.All(rounds.Skip(1).Zip(rounds), pair => Assert.NotEqual(pair.First.Background, pair.Second.Background));
                // With one background, every round uses background 0.
                Assert.All(Cap4Game2Rounds.Build(new Random(seed), 8, 8, 1), round => Assert.Equal(0, round.Background));
            }
        }

        [Theory]
        [InlineData(0, 8, 2)]
        [InlineData(9, 8, 2)]
        [InlineData(2, 2, 2)]
        [InlineData(6, 8, 0)]
        public void ACountOutsideOneToTheTypesFewerThanThreeTypesOrNoBackgroundIsRefused(int count, int types, int backgrounds) {
            // A count of 0, a count of 9 with 8 types, only 2 types, or 0 backgrounds each throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Cap4Game2Rounds.Build(new Random(1), count, types, backgrounds));
        }
    }
}
