/*
 * Drives Cap5Game4, where a hedgehog moves between five lanes while rows of stars and obstacles
 * come down, and tests Cap5Game4Rules for scoring, lane geometry, side elements and row building.
 * Steer polls show every 0.1 of game time, finds the lowest row still ahead of the hedgehog, and
 * presses left or right toward that row's nearest star or obstacle. Items turns the clone lines of
 * a prefab into positions. Rows are random, so the BuildRow tests repeat 200 times over 16 rows.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap5Game4Tests {

        [Fact]
        public void SteeringOntoTheStarsOfEachRowFillsTheBar() {
            using Session game = new Session("Cap5Game4");
            Steer(game, stars: true);
            Assert.Contains("sound goodFX", game.Output);
            Assert.EndsWith("game over: 1\n", game.Output);
        }

        [Fact]
        public void SteeringIntoTheObstaclesEmptiesTheBar() {
            using Session game = new Session("Cap5Game4");
            Steer(game, stars: false);
            Assert.Contains("sound badFX", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Fact]
        public void ScoreStartsAtATenthMovesOnArrivalsUpToTheTargetAndHitsTakeAShareDownToZero() {
            // A target of 20 starts at a tenth, 2; neither Pickup call changes the count, though
            // Pickup(3) returns true.
            Cap5Game4Rules.Score score = new Cap5Game4Rules.Score(20);
            Assert.Equal(2f, score.Count);
            Assert.False(score.Pickup(1));
            Assert.True(score.Pickup(3));
            Assert.Equal(2f, score.Count);
            // Arrivals add 17 and then 3, completing only when the count reaches 20.
            score.Arrive(17);
            Assert.False(score.Complete);
            score.Arrive(3);
            Assert.Equal(20f, score.Count);
            Assert.True(score.Complete);
            // Hit(0.25) takes a quarter of 20 and leaves 15, returning false; Hit(1) takes all 20,
            // reaching 0 and returning true.
            Assert.False(score.Hit(0.25f));
            Assert.Equal(15f, score.Count);
            Assert.True(score.Hit(1f));
            Assert.Equal(0f, score.Count);
        }

        [Fact]
        public void LaneCentersLieBetweenTheSortedBoundariesAndTheOuterOnesMirrorTheInnerWidths() {
            // Boundaries 0,2,4,6 give inner centres 1, 3 and 5, and the outer lanes sit one inner
            // half-width beyond, at -1 and 7; the second call shows unsorted boundaries are sorted
            // first.
            Assert.Equal(new[] { -1f, 1f, 3f, 5f, 7f }, Cap5Game4Rules.LaneCenters(new[] { 0f, 2f, 4f, 6f }));
            Assert.Equal(new[] { -1f, 1f, 3f, 5f, 7f }, Cap5Game4Rules.LaneCenters(new[] { 6f, 0f, 4f, 2f }));
        }

        [Theory]
        [InlineData(2, 1, 3)]
        [InlineData(0, -1, 0)]
        [InlineData(4, 1, 4)]
        public void NextLaneStaysWithinTheFiveLanes(int lane, int direction, int next) {
            // Moves stop at lanes 0 and 4 instead of wrapping.
            Assert.Equal(next, Cap5Game4Rules.NextLane(lane, direction));
        }

        [Theory]
        [InlineData(-5f, 0.5f, true, -7.5f)]
        [InlineData(-9f, 0.5f, true, -9f)]
        [InlineData(5f, -0.5f, false, 7.5f)]
        [InlineData(9f, -0.5f, false, 9f)]
        public void SideElementsArePushedPastTheRoadEdgeButNeverPulledIn(float desiredX, float offset, bool left, float x) {
            // A desired x inside the edge, -5 or 5, is pushed out to -7.5 or 7.5, while one
            // already beyond it, -9 or 9, keeps its place.
            Assert.Equal(x, Cap5Game4Rules.SideElementX(desiredX, offset, left ? -6f : 6f, left ? -5f : 5f, left, 1f));
        }

        [Fact]
        public void BuildRowStartsInTheLastLaneAndTheStarLaneDriftsAtMostOneLaneARow() {
            Random random = new Random();
            for (int run = 0; run < 200; run++) {
                int previous = random.Next(5);
                Cap5Game4Rules.Row first = Cap5Game4Rules.BuildRow(random, previous, 0);
                // Row 0 keeps the previous star lane with one star, one obstacle and no extra
                // star, shown as lane -1 with count 0.
                Assert.Equal((previous, 1, 1, -1, 0), (first.StarLane, first.StarCount, first.ObstacleLanes.Length, first.ExtraStarLane, first.ExtraStarCount));
                for (int row = 1; row < 16; row++) {
                    Cap5Game4Rules.Row next = Cap5Game4Rules.BuildRow(random, previous, row);
                    // Each later star lane lies within one of the previous lane, clamped to 0 to
                    // 4.
                    Assert.InRange(next.StarLane, Math.Max(0, previous - 1), Math.Min(4, previous + 1));
                    previous = next.StarLane;
                }
            }
        }

        [Fact]
        public void BuildRowKeepsObstaclesOffTheStarLanesAndBundlesEveryFourthRowFromTheFourth() {
            Random random = new Random();
            for (int run = 0; run < 200; run++) {
                for (int row = 0, previous = 2; row < 16; row++) {
                    Cap5Game4Rules.Row built = Cap5Game4Rules.BuildRow(random, previous, row);
                    previous = built.StarLane;
                    // Rows 0 to 2 have one obstacle and later rows one or two, never repeated and
                    // never on a star lane.
                    Assert.InRange(built.ObstacleLanes.Length, 1, row < 3 ? 1 : 2);
                    Assert.Equal(built.ObstacleLanes.Length, built.ObstacleLanes.Distinct().Count());
                    Assert.DoesNotContain(built.StarLane, built.ObstacleLanes);
                    Assert.DoesNotContain(built.ExtraStarLane, built.ObstacleLanes);
                    // Bundle rows are exactly 3, 7, 11 and 15 and hold a single main star; an
                    // extra star lane exists exactly when it carries 3 or 4 stars.
                    Assert.Equal(row == 3 || row == 7 || row == 11 || row == 15, built.Bundle);
                    Assert.True(!built.Bundle || built.StarCount == 1);
                    Assert.Equal(built.ExtraStarLane >= 0, built.ExtraStarCount >= 3 && built.ExtraStarCount <= 4);
                }
            }
        }

        /// <summary>Watches the nearest row of obstacles coming down and, once it is near, moves the hedgehog
        /// a lane at a time towards its nearest star (or its nearest obstacle), until the game is over.</summary>
        private static void Steer(Session game, bool stars) {
            // 600 steps of 0.1 bound the run at 60 units of game time.
            for (int step = 0; step < 600 && !game.Over; step++) {
                string[] shown = game.Run("show").Split('\n');
                float hedgehog = Session.Position(shown.First(line => line.StartsWith("Cap5Game4/ariciAnimator "))).x;
                (float x, float y)[] obstacles = Items(shown, "badEelementsPrefab");
                // A row has passed once its obstacles are below the hedgehog's reach (it sits at y -3.2); the
                // hedgehog moves for a row between y 2 and -1.5, before the row reaches it.
                float[] ahead = obstacles.Select(item => item.y).Where(y => y > -3.8f).ToArray();
                if (ahead.Length > 0 && ahead.Min() < 2f && ahead.Min() > -1.5f) {
                    // The lowest y still ahead marks the row nearest the hedgehog.
                    float row = ahead.Min();
                    (float x, float y)[] targets = stars ? Items(shown, "steaPrefab").Concat(Items(shown, "treiStelePrefab")).ToArray() : obstacles;
                    // Targets within 0.3 of that row's y count as on it; gaps are signed x offsets
                    // from the hedgehog, nearest first.
                    float[] gaps = targets.Where(item => Math.Abs(item.y - row) < 0.3f).Select(item => item.x - hedgehog).OrderBy(Math.Abs).ToArray();
                    // A gap of up to 1.2 is treated as already being in that lane, so no key is
                    // pressed.
                    if (gaps.Length > 0 && Math.Abs(gaps[0]) > 1.2f) {
                        game.Run(gaps[0] < 0f ? "press left" : "press right");
                    }
                }
                game.Run("wait 0.1");
            }
        }

        /// <summary>The positions of the copies of that prefab on the run.</summary>
        private static (float x, float y)[] Items(string[] shown, string prefab) {
            // Matches the prefab name, (Clone), an optional #n suffix and the double space, so
            // both the first clone and numbered clones are found.
            return shown.Where(line => Regex.IsMatch(line, @"^Cap5Game4/" + prefab + @"\(Clone\)(#\d+)?  ")).Select(Session.Position).ToArray();
        }
    }
}
