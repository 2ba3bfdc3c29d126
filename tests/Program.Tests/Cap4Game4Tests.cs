/*
 * Drives the Cap4Game4 scene through a Session with text commands (click, wait, show) and checks
 * the winning and losing paths in its output, then tests the rules in Cap4Game4Rules directly.
 * Each play test loops up to a step cap and stops once Session reports the game over. Every step
 * reads the lit slot and the visible belt through Shown before it acts. The rule tests pin
 * matching, choice building and its argument checks, horizontal wrapping, and how a replacement
 * piece and its entry point are picked.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap4Game4Tests {

        [Fact]
        public void TappingTheBeltPieceOfEachLitSlotWins() {
            using Session game = new Session("Cap4Game4");
            // The cap of 60 steps bounds the loop if the game never ends, so the assertions after
            // it fail rather than the test hanging.
            for (int step = 0; step < 60 && !game.Over; step++) {
                (int slot, string[] belt) = Shown(game);
                // The shown slot counts from 0 and the piece names from 1, so slot 0 wants a path
                // ending in /piesa1; with no lit slot, -1 gives /piesa0.
                string piece = belt.FirstOrDefault(path => path.EndsWith("/piesa" + (slot + 1)));
                if (piece != null) {
                    game.Run("click " + piece);
                }
                // Game time advances every step, tap or not, so a step with no fitting piece in
                // view still moves on.
                game.Run("wait 1");
            }
            Assert.Contains("game over: 1", game.Output);
            // No lives line at all means no tap in the run cost a life.
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TappingPiecesThatDoNotFitTheLitSlotLoses() {
            using Session game = new Session("Cap4Game4");
            for (int step = 0; step < 30 && !game.Over; step++) {
                (int slot, string[] belt) = Shown(game);
                // Takes the first visible piece whose number is not the lit slot plus one, so
                // every tap is a mismatch.
                string piece = belt.FirstOrDefault(path => !path.EndsWith("/piesa" + (slot + 1)));
                if (piece != null) {
                    Assert.Contains("sound badFX", game.Run("click " + piece));
                    game.Run("wait 0.5");
                    if (!game.Over) {
                        // Tapping another empty slot of the shelf makes it the target.
                        Assert.Contains("sound clickFX", game.Run("click Cap4Game4/rafturi[0]/cuburiRaft[0][" + (slot + 1) % 3 + "]"));
                    }
                }
                game.Run("wait 0.5");
            }
            Assert.Contains("lives 0", game.Output);
            // EndsWith pins the game-over line as the last thing written, including its trailing
            // newline.
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Theory]
        [InlineData(0, 1, 1, true)]
        [InlineData(0, 1, 2, false)]
        [InlineData(2, 3, 4, true)]
        [InlineData(2, 2, 3, false)]
        public void MatchesTakesTheSamePieceAndOnShelfTwoPiecesThreeAndFourForEachOther(int shelf, int target, int choice, bool matches) {
            Assert.Equal(matches, Cap4Game4Rules.Matches(shelf, target, choice));
        }

        [Theory]
        [InlineData(3, 2, 3)]
        [InlineData(6, 5, 4)]
        public void BuildChoicesGivesUpToFourDistinctPiecesWithTheTarget(int pieces, int target, int count) {
            int[] choices = Cap4Game4Rules.BuildChoices(pieces, target, new Random());
            // Counting only distinct in-range choices and comparing that with the length rules out
            // repeats and out-of-range entries: 3 pieces give all 3, and 6 pieces give 4.
            Assert.Equal(count, choices.Distinct().Count(choice => choice >= 0 && choice < pieces));
            Assert.Equal(count, choices.Length);
            Assert.Contains(target, choices);
        }

        [Fact]
        public void BuildChoicesRefusesPieceCountsAndTargetsOutOfRangeAndNoRandom() {
            // Piece counts of 2 and 7 are refused, and targets must lie in 0 to pieces - 1, so -1
            // and 4 fail for 4 pieces; a null Random is refused with the same exception.
            Assert.Throws<ArgumentOutOfRangeException>(() => Cap4Game4Rules.BuildChoices(2, 0, new Random()));
            Assert.Throws<ArgumentOutOfRangeException>(() => Cap4Game4Rules.BuildChoices(7, 0, new Random()));
            Assert.Throws<ArgumentOutOfRangeException>(() => Cap4Game4Rules.BuildChoices(4, -1, new Random()));
            Assert.Throws<ArgumentOutOfRangeException>(() => Cap4Game4Rules.BuildChoices(4, 4, new Random()));
            Assert.Throws<ArgumentOutOfRangeException>(() => Cap4Game4Rules.BuildChoices(4, 0, null));
        }

        [Fact]
        public void WrapBringsWhatPassedTheRightEdgeBackFromTheLeft() {
            // 11 is one past the right edge 10, so it comes back at 1; the precision of 4 absorbs
            // float rounding.
            Assert.Equal(1f, Cap4Game4Rules.Wrap(11f, 0f, 10f), 4);
            // A value exactly on the right edge stays put and is not wrapped to 0.
            Assert.Equal(10f, Cap4Game4Rules.Wrap(10f, 0f, 10f));
        }

        [Fact]
        public void ReplacementPieceIsTheTargetUnlessItIsOnTheBeltThenAPieceThatIsNot() {
            // Target 2 is not on belt {0,1,3}, so 2 comes back; when it is on the belt among 5
            // pieces, 4 is the only piece left off; 3 pieces all on the belt leave none and throw.
            Assert.Equal(2, Cap4Game4Rules.ReplacementPiece(5, 2, new[] { 0, 1, 3 }, new Random()));
            Assert.Equal(4, Cap4Game4Rules.ReplacementPiece(5, 2, new[] { 0, 1, 2, 3 }, new Random()));
            Assert.Contains(Cap4Game4Rules.ReplacementPiece(6, 1, new[] { 1, 3, 5 }, new Random()), new[] { 0, 2, 4 });
            Assert.Throws<ArgumentOutOfRangeException>(() => Cap4Game4Rules.ReplacementPiece(3, 1, new[] { 0, 1, 2 }, new Random()));
        }

        [Fact]
        public void ReplacementEntryMovesOneLoopLeftWhatIsPastTheLeftEdge() {
            // 3 lies past the left edge 0, so it moves one span of 10 left to -7; 0, on the edge
            // itself, is left alone.
            Assert.Equal(-7f, Cap4Game4Rules.ReplacementEntry(3f, 0f, 10f));
            Assert.Equal(0f, Cap4Game4Rules.ReplacementEntry(0f, 0f, 10f));
        }

        /// <summary>The lit slot of the shelf (-1 when none is lit) and the paths of the pieces on the belt that a
        /// child can see: those whose centre is on the belt banda, 16 wide at x 0; pieces queue and wrap beyond its ends.</summary>
        private static (int slot, string[] belt) Shown(Session game) {
            string[] shown = game.Run("show").Split('\n');
            // The two spaces after the slot index tie the match to the path column, because a show
            // line separates its path from the rest with a double space.
            Match light = shown.Select(line => Regex.Match(line, @"/luminiRaft\[\d\]\[(\d)\]  ")).FirstOrDefault(match => match.Success);
            // Keeps runtime belt piece lines whose x is within 8 of 0, that is on the 16-wide
            // banda, and returns only the path before the double space.
            return (light == null ? -1 : int.Parse(light.Groups[1].Value), shown.Where(line => Regex.IsMatch(line, @"runtime/Piesa pe banda \d/raft\[\d\]/piesa\d  ")
                && Math.Abs(Session.Position(line).x) < 8f).Select(line => line.Split("  ")[0]).ToArray());
        }
    }
}
