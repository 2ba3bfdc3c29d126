/*
 * Plays Cap1Game2, where a request text says how many of which items go in the basket. One test
 * clicks each asked-for box that many times, presses OK each round and expects a win. The other
 * keeps sending one item that was not asked for and expects a heart lost per OK until the game is
 * over. Request parses the request text, and Boxes pairs each box path with its item's name.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap1Game2Tests {

        [Fact]
        public void FillingTheBasketAsTheBeaverAsksWins() {
            using Session game = new Session("Cap1Game2");
            for (int round = 0; round < 4 && !game.Over; round++) {
                game.Run("wait 7");
                foreach ((string box, int count) in Request(game)) {
                    for (int i = 0; i < count; i++) {
                        game.Run("click " + box);
                        game.Run("wait 1");
                    }
                }
                Assert.Contains("sound goodFX", game.Run("click Cap1Game2/okButton"));
            }
            game.Run("wait 3");
            Assert.EndsWith("game over: 1\n", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void AWrongBasketEachTimeLoses() {
            using Session game = new Session("Cap1Game2");
            game.Run("wait 7");
            string[] asked = Request(game).Select(item => item.box).ToArray();
            // This is the first box whose path is not among the asked ones. The same box is sent
            // every round, and the three OKs must report 2, 1 and then 0 lives.
            string other = Boxes(game).First(box => !asked.Contains(box.path)).path;
            for (int life = 2; life >= 0; life--) {
                game.Run("click " + other);
                game.Run("wait 1");
                Assert.Contains("lives " + life, game.Run("click Cap1Game2/okButton"));
                game.Run("wait 1.5");
            }
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>The boxes and counts of the last request, "cerinta: Pune în coș 3 conuri și o frunză.":
        /// each box is the one whose item begins the way the word asked for does.</summary>
        private static (string box, int count)[] Request(Session game) {
            // The lookahead ends each part at " și " or the final period, so the example yields "3
            // conuri" and "o frunză". un and o count as 1 and a digit counts as itself. A box fits
            // when the first three letters of its item name occur in the word, and Single throws
            // unless exactly one box fits.
            return Regex.Matches(game.Request, @"\b(un|o|\d) (.+?)(?= și |\.$)").Select(part => (
                Boxes(game).Single(box => part.Groups[2].Value.Contains(box.item[..3])).path,
                int.TryParse(part.Groups[1].Value, out int count) ? count : 1)).ToArray();
        }

        private static (string path, string item)[] Boxes(Session game) {
            // Only a direct child of a boxes[n] entry matches, giving the box path and the child's
            // name as its item.
            return game.Show().Select(path => Regex.Match(path, @"^(Cap1Game2/boxes\[\d\])/(\w+)$")).Where(match => match.Success)
                .Select(match => (match.Groups[1].Value, match.Groups[2].Value)).ToArray();
        }
    }
}
