/*
 * Tests Cap3Game4 by playing it and by calling Cap3Game4Routes directly. Instructions drives play:
 * it waits in half-second steps, clicks okButton whenever that button is shown, and yields each
 * newly heard "cerinta" line as (steps, arrow index). The route tests check the cell arithmetic of
 * TryStep, TryDirection and IsCorrect, and check that Build gives valid, distinct and
 * seed-repeatable routes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap3Game4Tests {

        /// <summary>
        /// A word's step count is its index plus 1, so "un" is 1 and "trei" is 3.
        /// </summary>
        private static readonly string[] Counts = { "un", "doi", "trei" };
        /// <summary>
        /// A phrase's index here is the arrow index used in arrows[...].
        /// </summary>
        private static readonly string[] Directions = { "la dreapta", "la stânga", "în sus", "în jos" };

        [Fact]
        public void FollowingEveryInstructionAndDiggingWins() {
            using Session game = new Session("Cap3Game4");
            foreach ((int steps, int direction) in Instructions(game)) {
                for (int i = 0; i < steps; i++) {
                    game.Run("click Cap3Game4/arrows[" + direction + "]");
                    game.Run("wait 0.5");
                }
                Assert.Contains("sound goodFX", game.Run("click Cap3Game4/okButtonVerde"));
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void SteppingAnotherWayUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap3Game4");
            foreach ((int _, int direction) in Instructions(game)) {
                // One step any other way that stays on the grid.
                Enumerable.Range(0, 4).First(arrow => arrow != direction && game.Run("click Cap3Game4/arrows[" + arrow + "]").Contains("sound clickFX"));
                game.Run("wait 0.5");
                Assert.Contains("sound badFX", game.Run("click Cap3Game4/okButtonVerde"));
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>Each instruction as it is heard (steps, arrow), once the voice is done; the dig
        /// button is pressed whenever it shows.</summary>
        private static IEnumerable<(int, int)> Instructions(Session game) {
            // heard counts the requests already yielded, and the cap of 600 waits bounds the loop.
            for (int heard = 0, frames = 0; !game.Over && frames < 600; frames++) {
                game.Run("wait 0.5");
                // Over is checked again because the wait may have ended the game.
                if (!game.Over && game.Show().Contains("Cap3Game4/okButton")) {
                    game.Run("click Cap3Game4/okButton");
                }
                MatchCollection said = Regex.Matches(game.Output, @"cerinta: (\w+) \S+ (.+)\n");
                if (said.Count > heard) {
                    heard = said.Count;
                    // The extra wait lets the voice finish before the caller starts moving.
                    game.Run("wait 1.5");
                    // said[^1] is the newest request; for example "cerinta: doi <word> în sus"
                    // yields (2, 2).
                    yield return (Array.IndexOf(Counts, said[^1].Groups[1].Value) + 1, Array.IndexOf(Directions, said[^1].Groups[2].Value));
                }
            }
        }

        [Fact]
        public void AStepInsideTheGridMovesOneCellAndTheOppositeStepComesBack() {
            // From cell 8, directions 0 to 3 reach 9, 7, 2 and 14, which is +1, −1, −6 and +6, as
            // on rows of six cells.
            int[] expected = { 9, 7, 2, 14 };
            for (int direction = 0; direction < 4; direction++) {
                Assert.True(Cap3Game4Routes.TryStep(8, direction, out int next));
                Assert.Equal(expected[direction], next);
                Assert.True(Cap3Game4Routes.TryStep(next, Cap3Game4Routes.Opposite(direction), out int back));
                Assert.Equal(8, back);
            }
        }

        [Theory]
        [InlineData(5, 0)]
        [InlineData(6, 1)]
        [InlineData(3, 2)]
        [InlineData(27, 3)]
        [InlineData(-1, 0)]
        [InlineData(30, 1)]
        [InlineData(8, -1)]
        [InlineData(8, 4)]
        public void AStepOffTheGridOrFromNowhereIsRefusedInPlace(int cell, int direction) {
            // The refused cases: 5 → 6 and 6 → 5 would cross a row edge, 3 − 6 and 27 + 6 leave
            // the grid, cells -1 and 30 are outside it, and directions -1 and 4 do not exist. A
            // refused step leaves next equal to cell.
            Assert.False(Cap3Game4Routes.TryStep(cell, direction, out int next));
            Assert.Equal(cell, next);
        }

        [Theory]
        [InlineData(8, 14, true, 3)]
        [InlineData(5, 6, false, -1)]
        public void OnlyANeighbouringCellGivesADirection(int cell, int destination, bool found, int expected) {
            // 8 and 14 lie one row apart, giving direction 3; 5 and 6 are consecutive numbers but
            // sit in different rows, giving false and -1.
            Assert.Equal(found, Cap3Game4Routes.TryDirection(cell, destination, out int direction));
            Assert.Equal(expected, direction);
        }

        [Fact]
        public void APathIsCorrectOnlyWithExactlyTheStepsAllThatWay() {
            // This checks that a path must have exactly the instruction's number of moves, all in
            // its direction.
            Cap3Game4Routes.Instruction twoUp = new Cap3Game4Routes.Instruction(2, 2);
            Assert.True(Cap3Game4Routes.IsCorrect(twoUp, new List<int> { 2, 2 }));
            Assert.False(Cap3Game4Routes.IsCorrect(twoUp, new List<int> { 2 }));
            Assert.False(Cap3Game4Routes.IsCorrect(twoUp, new List<int> { 2, 2, 2 }));
            Assert.False(Cap3Game4Routes.IsCorrect(twoUp, new List<int> { 2, 0 }));
        }

        [Fact]
        public void RoutesStayOnTheGridNeverCrossAndDiffer() {
            // For each of 200 seeds there are three different routes (start plus instruction
            // list). Each route has 4 or 5 instructions of 1 to 3 steps, and no two instructions
            // in a row share a direction.
            for (int seed = 0; seed < 200; seed++) {
                Cap3Game4Routes.Route[] routes = Cap3Game4Routes.Build(new Random(seed), 3);
                Assert.Equal(3, routes.Select(route => route.Start + ":" + string.Join(",", route.Instructions.Select(i => i.Direction + "x" + i.Steps))).Distinct().Count());
                foreach (Cap3Game4Routes.Route route in routes) {
                    Assert.InRange(route.Instructions.Count, 4, 5);
                    // Seeding the set with the start means a route may not return to its starting
                    // cell either.
                    HashSet<int> visited = new HashSet<int> { route.Start };
                    int cell = route.Start, previous = -1;
                    foreach (Cap3Game4Routes.Instruction instruction in route.Instructions) {
                        Assert.InRange(instruction.Steps, 1, 3);
                        Assert.NotEqual(previous, instruction.Direction);
                        previous = instruction.Direction;
                        for (int step = 0; step < instruction.Steps; step++) {
                            // Reusing cell as the out argument walks the route one step at a time.
                            Assert.True(Cap3Game4Routes.TryStep(cell, instruction.Direction, out cell));
                            Assert.True(visited.Add(cell));
                        }
                    }
                }
            }
            // The same seed gives the same instructions. A count of 0 gives no routes, and -1
            // throws OverflowException.
            Assert.Equal(Cap3Game4Routes.Build(new Random(7), 1)[0].Instructions, Cap3Game4Routes.Build(new Random(7), 1)[0].Instructions);
            Assert.Empty(Cap3Game4Routes.Build(new Random(7), 0));
            Assert.Throws<OverflowException>(() => Cap3Game4Routes.Build(new Random(7), -1));
        }
    }
}
