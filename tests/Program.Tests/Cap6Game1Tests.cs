/*
 * Plays Cap6Game1 by swapping animals in a row with paired clicks and pressing the okButton tick,
 * and tests Cap6Game1Rules ranking, order building and order checking. Row reads each animal's
 * path and position from show. The winning test takes the row in x order and the wanted order in y
 * order. Highest, a Random that always draws the top of its range, makes the shuffle in BuildOrder
 * predictable.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap6Game1Tests {

        [Fact]
        public void SwappingTheAnimalsFromSmallestToLargestThenTheTickWins() {
            using Session game = new Session("Cap6Game1");
            for (int swap = 0; swap < 7; swap++) {
                // A taller animal stands higher above the ground line.
                (string path, float x, float y)[] row = Row(game).OrderBy(animal => animal.x).ToArray();
                (string path, float x, float y)[] sorted = row.OrderBy(animal => animal.y).ToArray();
                // Finds the first place where the row and the sorted order differ; -1 means none
                // differ and ends the swapping, and each swap settles at least that place.
                int place = Enumerable.Range(0, row.Length).FirstOrDefault(i => row[i].path != sorted[i].path, -1);
                if (place < 0) {
                    break;
                }
                // Clicking one animal and then another swaps them, and swapFX sounds on the second
                // click.
                game.Run("click " + row[place].path);
                Assert.Contains("sound swapFX", game.Run("click " + sorted[place].path));
                game.Run("wait 1");
            }
            Assert.Contains("sound goodFX", game.Run("click Cap6Game1/okButton"));
            game.Run("wait 2.5");
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TheTickOnTheShuffledRowUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap6Game1");
            // The first two animals in show order are reused for every swap.
            string[] two = Row(game).Take(2).Select(animal => animal.path).ToArray();
            for (int turn = 0; turn < 3; turn++) {
                Assert.Contains("sound badFX", game.Run("click Cap6Game1/okButton"));
                game.Run("wait 1");
                // The same row is not judged twice; two swaps of one pair bring it back after a move.
                Assert.DoesNotContain("sound", game.Run("click Cap6Game1/okButton"));
                // Two swaps of the same pair restore the row, and the loop stops early if the game
                // is already over.
                for (int swap = 0; swap < 2 && !game.Over; swap++) {
                    game.Run("click " + two[0]);
                    game.Run("click " + two[1]);
                    game.Run("wait 1");
                }
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Fact]
        public void TheAlternatesShareARank() {
            // Animals 4 and 5 share rank 4 and animals 6 and 7 share rank 5, so nine animals give
            // seven ranks.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 4, 5, 5, 6 }, Enumerable.Range(0, 9).Select(Cap6Game1Rules.Rank));
        }

        [Fact]
        public void TheOrderHoldsOneAnimalOfEachRankAndIsNeverSorted() {
            for (int run = 0; run < 100; run++) {
                int[] order = Cap6Game1Rules.BuildOrder(new Random());
                // Seven distinct animals, one for each rank 0 to 6, and their ranks are never in
                // order.
                Assert.Equal(7, order.Distinct().Count());
                Assert.Equal(Enumerable.Range(0, 7), order.Select(Cap6Game1Rules.Rank).OrderBy(rank => rank));
                Assert.False(Cap6Game1Rules.IsOrdered(order.Select(Cap6Game1Rules.Rank).ToArray()));
            }
            // A shuffle that leaves the row sorted gets its first two animals swapped.
            Assert.Equal(new[] { 1, 0, 2, 3, 5, 7, 8 }, Cap6Game1Rules.BuildOrder(new Highest()));
        }

        [Fact]
        public void OnlySevenRanksInOrderAreOrdered() {
            // Null, only six ranks, or a rank out of step is not ordered; only 0 to 6 in sequence
            // is.
            Assert.False(Cap6Game1Rules.IsOrdered(null));
            Assert.False(Cap6Game1Rules.IsOrdered(new[] { 0, 1, 2, 3, 4, 5 }));
            Assert.True(Cap6Game1Rules.IsOrdered(new[] { 0, 1, 2, 3, 4, 5, 6 }));
            Assert.False(Cap6Game1Rules.IsOrdered(new[] { 0, 1, 3, 2, 4, 5, 6 }));
        }

        /// <summary>A Random that always draws the highest value, so the shuffle keeps the order.</summary>
        private sealed class Highest : Random {
            /// <summary>
            /// Both overloads return one below maxValue, the top of their range; NextDouble is not
            /// overridden.
            /// </summary>
            public override int Next(int maxValue) => maxValue - 1;
            public override int Next(int minValue, int maxValue) => maxValue - 1;
        }

        /// <summary>The animals in the row with where each stands.</summary>
        private static (string path, float x, float y)[] Row(Session game) {
            // Multiline makes ^ start each line; group 1 is the animal path, and match.Value is
            // the whole line that Session.Position reads.
            return Regex.Matches(game.Run("show"), @"^(Cap6Game1/Poziție animal/animale\[\d\])  .*", RegexOptions.Multiline).Select(match => {
                (float x, float y) = Session.Position(match.Value);
                return (match.Groups[1].Value, x, y);
            }).ToArray();
        }
    }
}
