/*
 * Plays the Cap6Game3 pancake game through a Session by sending scripted clicks and waits, then
 * checks the sounds and output it prints. Look reads the dream-bubble target and the plate count
 * from Show, and AddPancakes taps the pan. The two game tests use these helpers to win or lose
 * whole games, and the third checks the round generator. The waits let each animation finish
 * before the next command.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap6Game3Tests {

        [Fact]
        public void StackingAsManyPancakesAsTheBearDreamsOfWins() {
            using Session game = new Session("Cap6Game3");
            for (int round = 0; round < 6 && !game.Over; round++) {
                (int target, int stack) = Look(game);
                // The difference is exactly the pancakes still missing, e.g. target 7 with 5 on
                // the plate means two taps.
                AddPancakes(game, target - stack);
                Assert.Contains("sound goodFX", game.Run("click Cap6Game3/okButton"));
                game.Run("wait 7");
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void ServingAWrongStackUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap6Game3");
            for (int turn = 0; turn < 9 && !game.Over; turn++) {
                (int target, int stack) = Look(game);
                if (stack == 9) {
                    // The plate holds ten: from nine only the right count can be served, so serve it and go on.
                    AddPancakes(game, target - stack);
                    game.Run("click Cap6Game3/okButton");
                    game.Run("wait 7");
                    continue;
                }
                // Always misses the target: one tap would hit it when only one pancake is missing,
                // so that case takes two, e.g. target 6, stack 5 gives 7, while target 8, stack 5
                // gives 6.
                AddPancakes(game, target == stack + 1 ? 2 : 1);
                Assert.Contains("sound badFX", game.Run("click Cap6Game3/okButton"));
                game.Run("wait 1.5");
                game.Run("click Cap6Game3/reloadButton");
                game.Run("wait 1");
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Fact]
        public void BuildRoundsDealsTheTargetsFiveToTenWithOneToThreePancakesMissing() {
            for (int run = 0; run < 50; run++) {
                Cap6Game3Rules.Round[] rounds = Cap6Game3Rules.BuildRounds(new Random());
                // Sorting the six targets and comparing them with 5..10 requires each value to
                // appear exactly once.
                Assert.Equal(Enumerable.Range(5, 6), rounds.Select(round => round.Target).OrderBy(target => target));
                Assert.All(rounds, round => Assert.InRange(round.Target - round.Initial, 1, 3));
            }
        }

        /// <summary>The number in the bear's dream bubble and the pancakes on the plate.</summary>
        private static (int target, int stack) Look(Session game) {
            string[] shown = game.Show();
            // First throws when no path carries the bubble number, so the test fails there.
            int target = int.Parse(shown.Select(path => Regex.Match(path, @"dreamBubbleNumber/(\d+) clatite$")).First(match => match.Success).Groups[1].Value);
            // Each plate child named clatite[...] counts as one pancake.
            return (target, shown.Count(path => path.StartsWith("Cap6Game3/farfurie/clatite[")));
        }

        /// <summary>Taps the pan that many times, each time waiting for the pancake to land and the pan to come back.</summary>
        private static void AddPancakes(Session game, int count) {
            for (int i = 0; i < count; i++) {
                Assert.Contains("sound clickFX", game.Run("click Cap6Game3/clatiteTigaie"));
                game.Run("wait 1.2");
            }
        }
    }
}
