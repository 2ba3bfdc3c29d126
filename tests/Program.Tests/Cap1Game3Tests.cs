/*
 * Plays Cap1Game3, where a request names an animal and its food. One test clicks the named
 * animal's card and then the box holding its food, for up to seven pairs, and expects a win. The
 * other clicks a wrong animal three times and expects to lose every heart. Names are matched by
 * their leading letters against the request, with case and diacritics stripped.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap1Game3Tests {

        [Fact]
        public void TappingTheNamedAnimalThenItsFoodWins() {
            using Session game = new Session("Cap1Game3");
            for (int pair = 0; pair < 7 && !game.Over; pair++) {
                game.Run("wait 8");
                string request = Request(game);
                // An animal fits when its first three letters begin the request, and a food when
                // its first four letters occur anywhere in it; a name shorter than that makes the
                // range throw.
                game.Run("click " + Card(game, "Animals", animal => request.StartsWith(animal[..3])));
                Assert.Contains("sound goodFX", game.Run("click " + Card(game, "Boxes", food => request.Contains(food[..4]))));
            }
            game.Run("wait 2");
            Assert.EndsWith("game over: 1\n", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void TappingAnotherAnimalUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap1Game3");
            game.Run("wait 6");
            string request = Request(game);
            // The wrong animal is picked once, from the first request, and then clicked three
            // times, each click expected to cost a heart.
            string other = Card(game, "Animals", animal => !request.StartsWith(animal[..3]));
            for (int life = 2; life >= 0; life--) {
                Assert.Contains("lives " + life, game.Run("click " + other));
                game.Run("wait 0.6");
            }
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>The last request, "cerinta: Veverița vrea alune.", in lower case without diacritics.</summary>
        private static string Request(Session game) {
            // FormD splits a letter such as ț into t plus a combining mark, and dropping every
            // char of 128 or above removes the marks, so the example becomes "cerinta: veverita
            // vrea alune.".
            return new string(game.Request.ToLowerInvariant().Normalize(NormalizationForm.FormD).Where(c => c < 128).ToArray());
        }

        /// <summary>The first animal, or box by its food, of the level shown whose name fits.</summary>
        private static string Card(Session game, string kind, Func<string, bool> fits) {
            // Group 3 is the last path segment, either the animal or the food inside a box, while
            // group 1 is always the card itself, so a food match yields its box to click.
            return game.Show().Select(path => Regex.Match(path, @"^(Cap1Game3/levels\[\d\]/level\d" + kind + @"\[\d\])(/level\dFoods\[\d\])?/(\w+)$"))
                .First(match => match.Success && fits(match.Groups[3].Value)).Groups[1].Value;
        }
    }
}
