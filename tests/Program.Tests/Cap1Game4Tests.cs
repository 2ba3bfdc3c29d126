/*
 * Tests Cap1Game4 in two ways. Two tests play it through a Session, holding left or right for a
 * time worked out from the positions that show prints. The rest call Cap1Game4Rules directly:
 * Build is run over 200 seeds per test and checked for its rows, lanes, spacing, bags of kinds and
 * stopping rule, and SweptHit is checked against fixed moves.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap1Game4Tests {

        [Fact]
        public void RunningInTheGapBetweenTwoLanesReachesTheEndOfTheForest() {
            using Session game = new Session("Cap1Game4");
            float[] lanes = Obstacles(game.Run("show")).Select(o => o.x).Distinct().OrderBy(x => x).ToArray();
            // Obstacles are at most 64% of a lane wide, so Perla fits between the first two lanes that hold
            // any, on either side of her; where only the two outer lanes do, that is the free middle lane.
            Assert.InRange(lanes.Length, 2, 3);
            // This is the midpoint of the two lowest lane x values minus Perla's x. For example,
            // lanes at -2 and 0 with Perla at 1 give a gap of -2, so left is held for 2/6 seconds;
            // the division treats her sideways speed as 6 units a second.
            float gap = (lanes[0] + lanes[1]) / 2f - Perla(game.Run("show"));
            // Invariant formatting keeps a decimal point in the hold time whatever the current
            // culture is.
            game.Run(FormattableString.Invariant($"hold {(gap < 0f ? "left" : "right")} {Math.Abs(gap) / 6f}"));
            game.Run("wait 120");
            Assert.EndsWith("sound goodFX\ngame over: 1\n", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void SteeringIntoTheObstaclesLoses() {
            using Session game = new Session("Cap1Game4");
            while (!game.Over) {
                // One lane towards the nearest obstacle that is not yet past Perla.
                string shown = game.Run("show");
                float perla = Perla(shown);
                float[] ahead = Obstacles(shown).Where(o => o.y > -3.5f).OrderBy(o => o.y).Select(o => o.x - perla).ToArray();
                if (ahead.Length > 0 && Math.Abs(ahead[0]) > 0.1f) {
                    // A move is capped at 2.8 units, and offsets within 0.1 are left alone, so she
                    // stays put once she is on the obstacle's x.
                    game.Run(FormattableString.Invariant($"hold {(ahead[0] < 0f ? "left" : "right")} {Math.Min(Math.Abs(ahead[0]), 2.8f) / 6f}"));
                }
                // Each pass lets 0.2 seconds go by, so positions are read again before the next
                // steer; the loop ends only when the session reports the game over.
                game.Run("wait 0.2");
            }
            Assert.Contains("sound badFX\nlives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Theory]
        [InlineData(0f, 4)]
        [InlineData(4f, 0)]
        public void BuildRejectsNoSpacingOrNoStoneKinds(float spacing, int simpleTypes) {
            // From their use in these tests, Build takes a random source, the first y, the last y,
            // the spacing, the number of stone kinds and, in the later tests, a rabbit clearance;
            // a spacing of 0 or no stone kinds must throw.
            Assert.Throws<ArgumentException>(() => Cap1Game4Rules.Build(new Random(1), 0f, 50f, spacing, simpleTypes));
        }

        [Fact]
        public void BuildLaysRowsOfOneOrTwoObstaclesAroundAFreeLaneThatMovesOneLaneARow() {
            for (int seed = 0; seed < 200; seed++) {
                // Spawns are grouped by Row in the order Build returns them, so rows[0] is the
                // first group and not necessarily row 0; the loop below asserts that it is.
                Cap1Game4Rules.Spawn[][] rows = Cap1Game4Rules.Build(new Random(seed), 8f, 80f, 4f, 4, 9f).GroupBy(s => s.Row).Select(g => g.ToArray()).ToArray();
                Assert.Equal(8f, rows[0][0].Y);
                int free = -1;
                for (int row = 0; row < rows.Length; row++) {
                    Cap1Game4Rules.Spawn[] spawns = rows[row];
                    Assert.Equal(row, spawns[0].Row);
                    Assert.InRange(spawns.Length, 1, 2);
                    Assert.Equal(spawns.Length, spawns.Select(s => s.Lane).Distinct().Count());
                    Assert.All(spawns, s => { Assert.InRange(s.Lane, 0, 2); Assert.Equal(spawns[0].Y, s.Y); Assert.InRange(s.Y, 8f, 80f); });
                    Assert.True(row == 0 || spawns[0].Y >= rows[row - 1][0].Y + 4f);
                    if (spawns.Length == 2) {
                        // The lanes 0, 1 and 2 sum to 3, so with two lanes taken the free one is 3
                        // minus both; for example, lanes 0 and 2 leave lane 1.
                        int lane = 3 - spawns[0].Lane - spawns[1].Lane;
                        // The free lane may move at most one lane from the last two-obstacle row,
                        // except right after a row with a single obstacle.
                        Assert.True(free < 0 || Math.Abs(lane - free) <= 1 || rows[row - 1].Length == 1);
                        free = lane;
                    }
                }
            }
        }

        [Fact]
        public void BuildDealsEachKindOnceABagAndKeepsRabbitsClearOfTheRowBeforeInTheirLane() {
            for (int seed = 0; seed < 200; seed++) {
                Cap1Game4Rules.Spawn[] spawns = Cap1Game4Rules.Build(new Random(seed), 0f, 200f, 4f, 4, 9f);
                // Every full group of six spawns, in order, must hold kinds 0 to 5 once each; a
                // trailing group shorter than six is not checked.
                for (int bag = 0; bag + 6 <= spawns.Length; bag += 6) {
                    Assert.Equal(Enumerable.Range(0, 6), spawns.Skip(bag).Take(6).Select(s => s.Kind).OrderBy(k => k));
                }
                foreach (Cap1Game4Rules.Spawn rabbit in spawns.Where(s => s.Kind == 4)) {
                    // This is the highest y of any earlier-row spawn in the same lane, or negative
                    // infinity when there is none, so the first kind-4 spawn in a lane always
                    // passes.
                    float before = spawns.Where(s => s.Lane == rabbit.Lane && s.Row < rabbit.Row).Select(s => s.Y).DefaultIfEmpty(float.NegativeInfinity).Max();
                    Assert.True(rabbit.Y >= before + 9f);
                }
            }
        }

        [Fact]
        public void BuildDropsARowPushedPastTheLastYWholeAndStops() {
            int pushed = 0;
            for (int seed = 0; seed < 200; seed++) {
                Cap1Game4Rules.Spawn[] shorter = Cap1Game4Rules.Build(new Random(seed), 0f, 30f, 4f, 4, 9f);
                Cap1Game4Rules.Spawn[] longer = Cap1Game4Rules.Build(new Random(seed), 0f, 300f, 4f, 4, 9f);
                // With the same seed, the shorter run must be an exact prefix of the longer one,
                // and the longer run's next spawn must lie past 30.
                Assert.Equal(shorter.Select(s => (s.Lane, s.Kind, s.Row, s.Y)), longer.Take(shorter.Length).Select(s => (s.Lane, s.Kind, s.Row, s.Y)));
                Assert.True(longer[shorter.Length].Y > 30f);
                // This counts seeds whose last kept row left room for one more row at spacing 4
                // within 30, so the next row went past 30 by more than the plain spacing and was
                // dropped whole; at least one seed must show this.
                pushed += shorter[^1].Y + 4f <= 30f ? 1 : 0;
            }
            Assert.True(pushed > 0);
        }

        [Theory]
        [InlineData(-3f, 0f, 3f, 0f, true)]
        [InlineData(0.5f, -0.5f, 0.5f, -0.5f, true)]
        [InlineData(-3f, 2f, 3f, 2f, false)]
        [InlineData(-3f, 0f, -1.5f, 0f, false)]
        [InlineData(0f, 3f, 3f, 0f, false)]
        public void SweptHitTellsWhetherAMoveCrossesTheBox(float fromX, float fromY, float toX, float toY, bool hit) {
            // The cases are a move through the origin, a move of zero length at (0.5, -0.5), a
            // pass at y 2, a move that stops at x -1.5, and a diagonal whose nearest point to the
            // origin is (1.5, 1.5); only the first two are hits.
            Assert.Equal(hit, Cap1Game4Rules.SweptHit(fromX, fromY, toX, toY, 1f, 1f));
        }

        /// <summary>The positions of the stones and animals on the road.</summary>
        private static (float x, float y)[] Obstacles(string shown) {
            // This keeps the lines for clones named like a Prefab(Clone), optionally followed by
            // #n, directly under background, and Session.Position turns each one into an x and y.
            return shown.Split('\n').Where(line => Regex.IsMatch(line, @"^Cap1Game4/background/\w+Prefab\(Clone\)(#\d+)? ")).Select(Session.Position).ToArray();
        }

        /// <summary>
        /// First throws if show prints no perlaAnimator line.
        /// </summary>
        private static float Perla(string shown) => Session.Position(shown.Split('\n').First(line => line.StartsWith("Cap1Game4/perlaAnimator "))).x;
    }
}
