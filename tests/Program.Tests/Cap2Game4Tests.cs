/*
 * Plays the three Cap2Game4 mazes by clicking, in order, every arrow listed in Solutions. Before
 * each click it waits up to 20 × 0.5 seconds for that arrow to appear. One goodFX per level, with
 * game over as the last line, confirms that all three mazes were finished.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap2Game4Tests {

        /// <summary>The arrows, 0 up, 1 right, 2 down, 3 left, that lead through each level's maze.</summary>
        private static readonly int[][] Solutions = { new[] { 2, 0, 1, 2, 1 }, new[] { 1, 3, 2, 1, 1 }, new[] { 1, 1, 1, 0, 3, 3, 0, 1 } };

        [Fact]
        public void SlidingTheSpoonThroughTheThreeMazesWins() {
            using Session game = new Session("Cap2Game4");
            foreach (int direction in Solutions.SelectMany(level => level)) {
                string arrow = "Cap2Game4 runtime/Directie " + direction;
                for (int wait = 0; wait < 20 && !game.Show().Contains(arrow); wait++) {
                    game.Run("wait 0.5");
                }
                Assert.Contains("sound moveFX", game.Run("click " + arrow));
            }
            game.Run("wait 6");
            // Three goodFX, one per maze solved.
            Assert.Equal(3, Regex.Matches(game.Output, "sound goodFX").Count);
            Assert.EndsWith("game over: 1\n", game.Output);
        }
    }
}
