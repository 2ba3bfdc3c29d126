/*
 * Plays Cap6Game2, where faces move about and two faces of the same stage merge, and tests
 * Cap6Game2Rules: the Progress bar with reserved and arriving stars, merge rules, spawn stage,
 * placement and the star's arc. Faces reads the faces standing still and their stage from show.
 * Fixed is a Random whose NextDouble always returns one value, which makes the draws predictable.
 * UnityEngine supplies Rect and the vector types, and the alias keeps Random meaning
 * System.Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Random = System.Random;

namespace Program.Tests {

    public class Cap6Game2Tests {

        [Fact]
        public void MergingFacesOfTheSameStageIntoAHappyFaceWhoseStarFillsTheBarWins() {
            using Session game = new Session("Cap6Game2");
            // An opening 4 of game time passes before any face is read.
            game.Run("wait 4");
            for (int turn = 0; turn < 200 && !game.Over; turn++) {
                // Smiling faces first: two of them make the happy face.
                string[] pair = Faces(game).GroupBy(face => face.stage).Where(stage => stage.Key != "fericit" && stage.Count() > 1)
                    .OrderBy(stage => stage.Key == "zambitor" ? 0 : 1).Select(stage => stage.Select(face => face.path).ToArray()).FirstOrDefault();
                // A face moves on under the pointer now and then; a tap that missed is undone.
                if (pair != null && game.Run("click " + pair[0]).Contains("clickFX") && !game.Run("click " + pair[1]).Contains("clickFX")) {
                    game.Run("click " + pair[0]);
                }
                // The 2.5 wait between turns gives each merge time before the faces are read
                // again.
                game.Run("wait 2.5");
            }
            // fallingStarFX shows that at least one star was sent toward the bar before the win.
            Assert.Contains("sound fallingStarFX", game.Output);
            Assert.Contains("game over: 1", game.Output);
        }

        [Fact]
        public void TwoPairsOfDifferentStagesEmptyTheBarAndLose() {
            using Session game = new Session("Cap6Game2");
            game.Run("wait 4");
            for (int turn = 0; turn < 10 && !game.Over; turn++) {
                (string path, string stage)[] faces = Faces(game);
                // A sad face and a smiling face are different stages, so each tap pair is a wrong
                // merge.
                string sad = faces.FirstOrDefault(face => face.stage == "trist").path, smiling = faces.FirstOrDefault(face => face.stage == "zambitor").path;
                if (sad != null && smiling != null) {
                    game.Run("click " + smiling);
                    game.Run("click " + sad);
                }
                game.Run("wait 1");
            }
            // Exactly two badFX: two wrong pairs end the game, and the loop stops on Over, so no
            // further pair is judged.
            Assert.Equal(2, Regex.Matches(game.Output, "sound badFX").Count);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Fact]
        public void TheBarStartsAtATenthAndEachStarAddsItsShare() {
            // With a target of 3 the bar starts at 0.1.
            Cap6Game2Rules.Progress progress = new Cap6Game2Rules.Progress(3);
            Assert.Equal(0.1f, progress.Fraction);
            // An arrival without a reservation is not counted.
            progress.Arrive();
            Assert.Equal(0.1f, progress.Fraction);
            Assert.True(progress.Reserve());
            // The reserved arrival raises the bar from 0.1 to 0.4, a third of the remaining 0.9.
            progress.Arrive();
            Assert.Equal(0.4f, progress.Fraction, 5);
            Assert.Equal(1, progress.Count);
            // A target of 0 counts as 1: one star fills the bar.
            Cap6Game2Rules.Progress one = new Cap6Game2Rules.Progress(0);
            Assert.True(one.Reserve());
            one.Arrive();
            Assert.True(one.Complete);
        }

        [Fact]
        public void NoStarIsReservedPastAFullBarAndTwelveStarsCompleteIt() {
            Cap6Game2Rules.Progress progress = new Cap6Game2Rules.Progress(12);
            for (int star = 0; star < 12; star++) {
                Assert.True(progress.Reserve());
            }
            Assert.True(progress.FullyReserved);
            // Once 12 stars are reserved, FullyReserved is true and a 13th Reserve is refused.
            Assert.False(progress.Reserve());
            for (int star = 0; star < 12; star++) {
                progress.Arrive();
            }
            Assert.True(progress.Complete);
            // Twelve arrivals bring the bar to exactly 1.
            Assert.Equal(1f, progress.Fraction);
            // After the win a wrong pair takes nothing.
            Assert.False(progress.Hit(0.5f));
            Assert.Equal(1f, progress.Fraction);
        }

        [Fact]
        public void WrongPairsDrainTheBarToFailure() {
            Cap6Game2Rules.Progress progress = new Cap6Game2Rules.Progress(12);
            // A negative hit takes nothing; each 0.05 comes off the fraction, so the second
            // empties the bar from 0.1, returns true, and leaves it Failed and FullyReserved.
            Assert.False(progress.Hit(-1f));
            Assert.Equal(0.1f, progress.Fraction);
            Assert.False(progress.Hit(0.05f));
            Assert.True(progress.Hit(0.05f));
            Assert.True(progress.Failed);
            Assert.Equal(0f, progress.Fraction);
            Assert.True(progress.FullyReserved);
        }

        [Theory]
        [InlineData(0, 0, true)]
        [InlineData(2, 2, false)]
        [InlineData(0, 1, false)]
        [InlineData(-1, -1, false)]
        public void OnlySadOrSmilingFacesOfOneStageMerge(int first, int second, bool merges) {
            // Stage 0 merges with stage 0; stages 2 and -1 do not even with themselves, and
            // different stages never merge.
            Assert.Equal(merges, Cap6Game2Rules.CanMerge(first, second));
        }

        [Theory]
        [InlineData(0.1, 1)]
        [InlineData(0.5, 0)]
        public void AFifthOfTheNewFacesStartSmiling(double draw, int stage) {
            // A draw of 0.1 gives stage 1 and a draw of 0.5 gives stage 0.
            Assert.Equal(stage, Cap6Game2Rules.SpawnStage(new Fixed(draw)));
        }

        [Fact]
        public void APlaceIsFoundOnlyInAnAreaAndKeepsItsSpacing() {
            Rect area = new Rect(0f, 0f, 6f, 3f);
            // A zero-width area has no place and leaves out at Vector2.zero, and a spacing of 0 is
            // refused as well.
            Assert.False(Cap6Game2Rules.TryPlace(new Random(1), new Rect(0f, 0f, 0f, 3f), 1f, new List<Vector2>(), out Vector2 none));
            Assert.Equal(Vector2.zero, none);
            Assert.False(Cap6Game2Rules.TryPlace(new Random(1), area, 0f, new List<Vector2>(), out _));
            List<Vector2> reserved = new List<Vector2>();
            // Seeding from the count so far makes each try different yet repeatable; every new
            // place keeps 1.5 from all earlier ones and stays inside the 6 by 3 area.
            while (Cap6Game2Rules.TryPlace(new Random(reserved.Count), area, 1.5f, reserved, out Vector2 place)) {
                Assert.All(reserved, other => Assert.True(Vector2.Distance(place, other) >= 1.5f));
                Assert.InRange(place.x, 0f, 6f);
                Assert.InRange(place.y, 0f, 3f);
                reserved.Add(place);
            }
            // The loop ends on a full area, which has no place left.
            Assert.True(reserved.Count > 1);
        }

        [Fact]
        public void AfterTheRandomTriesTheGridScanFindsTheNextFreePoint() {
            List<Vector2> reserved = new List<Vector2> { new Vector2(1f, 2f) };
            // With every draw at 0, the random tries find nothing free beside the reserved (1, 2),
            // and the grid scan returns (2.5, 2), one spacing of 1.5 along x.
            Assert.True(Cap6Game2Rules.TryPlace(new Fixed(0), new Rect(1f, 2f, 6f, 3f), 1.5f, reserved, out Vector2 place));
            Assert.Equal(new Vector2(2.5f, 2f), place);
        }

        [Fact]
        public void TheStarFallsAlongAQuadraticArc() {
            Vector3 start = new Vector3(0f, 0f, 0f), control = new Vector3(2f, 4f, 0f), end = new Vector3(4f, -2f, 0f);
            Assert.Equal(start, Cap6Game2Rules.Arc(start, control, end, 0f));
            Assert.Equal(end, Cap6Game2Rules.Arc(start, control, end, 1f));
            // At t 0.5 the quadratic weights are 0.25, 0.5 and 0.25, so x is 0 + 1 + 1 = 2 and y
            // is 0 + 2 - 0.5 = 1.5.
            Assert.Equal(new Vector3(2f, 1.5f, 0f), Cap6Game2Rules.Arc(start, control, end, 0.5f));
        }

        /// <summary>A Random that always draws the same fraction.</summary>
        private sealed class Fixed : Random {
            private readonly double draw;
            public Fixed(double draw) => this.draw = draw;
            public override double NextDouble() => draw;
        }

        /// <summary>The faces that have come up and stand still at their size, with their stage
        /// (trist, zambitor or fericit).</summary>
        private static (string path, string stage)[] Faces(Session game) {
            // Only faces at scale 0.81 are taken, and the literal \n ties each to the next line,
            // whose emoji_ name gives its stage.
            return Regex.Matches(game.Run("show"), @"^(Cap6Game2/Emoji in miscare/emopjiPrefab\(Clone\)(?:#\d+)?)  \(.*\)  scale 0\.81\n.*/emoji_(\w+)", RegexOptions.Multiline)
                .Select(match => (match.Groups[1].Value, match.Groups[2].Value)).ToArray();
        }
    }
}
