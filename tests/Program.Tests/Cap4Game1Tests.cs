/*
 * Plays Cap4Game1 and checks Cap4Game1Rules directly. The winning test waits for each new
 * "cerinta: lovește scoarța de N ori" line, taps hit spots 0 to N−1, then presses OK. The losing
 * test taps the bark surface once per turn, presses OK and expects badFX. The rule tests cover the
 * question and spot shuffles, the correct-count rule and the scared mark.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap4Game1Tests {

        [Fact]
        public void HittingTheBarkAsManyTimesAsTheNumberWins() {
            using Session game = new Session("Cap4Game1");
            // heard counts the requests already answered, and the cap of 60 one-second waits
            // bounds the loop.
            for (int heard = 0, turn = 0; !game.Over && turn < 60; turn++) {
                MatchCollection said = Regex.Matches(game.Output, @"cerinta: lovește scoarța de (\d) ori");
                if (said.Count > heard) {
                    heard = said.Count;
                    // N is read as a single digit, and each of the first N spots is tapped once.
                    for (int spot = 0; spot < int.Parse(said[^1].Groups[1].Value); spot++) {
                        game.Run("click Cap4Game1/puncteDeLovit[" + spot + "]");
                    }
                    Assert.Contains("sound goodFX", game.Run("click Cap4Game1/okButton"));
                }
                game.Run("wait 1");
            }
            // Five requests in all, one per question.
            Assert.Equal(5, Regex.Matches(game.Output, "cerinta").Count);
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void OneHitForEveryNumberUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap4Game1");
            for (int turn = 0; turn < 5 && !game.Over; turn++) {
                game.Run("click Cap4Game1/Suprafață clic scoarță");
                Assert.Contains("sound badFX", game.Run("click Cap4Game1/okButton"));
                game.Run("wait 3");
                // The same count is not taken twice; starting the taps again clears it.
                Assert.DoesNotContain("sound", game.Run("click Cap4Game1/okButton"));
                // Relisten starts the taps again before the next turn.
                game.Run("click Cap4Game1/relistenButton");
                game.Run("wait 1");
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Fact]
        public void TheNumbersAreTwoToSixShuffledTheSameWayForTheSameSeed() {
            // For each seed, the questions are exactly 2 to 6, each once, and the same seed
            // repeats the same order.
            for (int seed = 0; seed < 50; seed++) {
                int[] questions = Cap4Game1Rules.BuildQuestions(new Random(seed));
                Assert.Equal(new[] { 2, 3, 4, 5, 6 }, questions.OrderBy(value => value));
                Assert.Equal(questions, Cap4Game1Rules.BuildQuestions(new Random(seed)));
            }
        }

        [Fact]
        public void TheSpotOrderIsAShuffleOfEverySpotAndANegativeCountThrows() {
            for (int count = 0; count <= 6; count++) {
                // For counts 0 to 6 the order is a permutation of 0 to count−1, so a count of 0
                // gives an empty order.
                Assert.Equal(Enumerable.Range(0, count), Cap4Game1Rules.BuildPointOrder(new Random(count), count).OrderBy(value => value));
            }
            Assert.Throws<OverflowException>(() => Cap4Game1Rules.BuildPointOrder(new Random(1), -1));
        }

        [Fact]
        public void OnlyTheShownNumberOfHitsIsCorrect() {
            Assert.True(Cap4Game1Rules.IsCorrect(4, 4));
            Assert.False(Cap4Game1Rules.IsCorrect(4, 3));
        }

        [Theory]
        [InlineData(0, 0f)]
        [InlineData(1, 1.33f)]
        [InlineData(2, 2f)]
        public void TheScaredMarkIsNoneForNoHitTheFirstForOneAndTheSecondForAnyOther(int hits, float mark) {
            // With marks 1.33 and 2, zero hits give 0, one hit gives the first mark and two hits
            // give the second.
            Assert.Equal(mark, Cap4Game1Rules.ScaredMark(hits, 1.33f, 2f));
        }
    }
}
