/*
 * Plays Cap2Game2, where each round shows one shadow and several picture buttons. Round parses the
 * Show listing into the shadow's group/picture key and each button's path with its own key. The
 * winning test clicks the one button whose key equals the shadow's, and the losing test clicks the
 * others.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap2Game2Tests {

        [Fact]
        public void TappingThePictureThatMatchesTheShadowWins() {
            using Session game = new Session("Cap2Game2");
            for (int round = 0; round < 8 && !game.Over; round++) {
                (string shadow, (string path, string picture)[] buttons) = Round(game);
                Assert.Contains("sound goodFX", game.Run("click " + buttons.Single(button => button.picture == shadow).path));
                game.Run("wait 4");
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TappingWrongPicturesUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap2Game2");
            (string shadow, (string path, string picture)[] buttons) = Round(game);
            // Sorting on a bool puts false first, so every wrong button is clicked before the
            // right one, and the right one then ends the round. The short waits let each click's
            // response finish before the next click.
            foreach ((string path, string picture) in buttons.OrderBy(button => button.picture == shadow)) {
                game.Run("click " + path);
                game.Run("wait 0.3");
            }
            game.Run("wait 4");
            (shadow, buttons) = Round(game);
            // The first wrong click of the second round is expected to bring the lives to 0.
            Assert.Contains("lives 0", game.Run("click " + buttons.First(button => button.picture != shadow).path));
            game.Run("wait 0.3");
            // Exactly three badFX across both rounds: the first round's wrong clicks plus the
            // single one in the second round.
            Assert.Equal(3, Regex.Matches(game.Output, "sound badFX").Count);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>The shadow's group/picture, and each button with the group/picture it shows.</summary>
        private static (string shadow, (string path, string picture)[] buttons) Round(Session game) {
            string[] shown = game.Show();
            // Result("$1$2") joins the folder and the name after umbra_. For example
            // ".../animaleSiPlanteShadow/a/umbra_b" gives "a/b", the same form as a button's group
            // 2. Single requires exactly one shadow to be shown.
            string shadow = shown.Select(path => Regex.Match(path, @"^Cap2Game2/animaleSiPlanteShadow/(\w+/)umbra_(\w+)$"))
                .Single(match => match.Success).Result("$1$2");
            return (shadow, shown.Select(path => Regex.Match(path, @"^(Cap2Game2/buttons\[\d\])/animaleSiPlante\[\d\]/(\w+/\w+)$"))
                .Where(match => match.Success).Select(match => (match.Groups[1].Value, match.Groups[2].Value)).ToArray());
        }
    }
}
