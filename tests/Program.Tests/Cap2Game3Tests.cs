/*
 * Tests Cap2Game3 both by playing it through a Session and by calling its private static helpers
 * through reflection. Jars turns the shown row jars (Mici) and choice jars (Mari) into strings
 * that can be compared. The winning test fills places 5 to 7 by choosing the Mari entry equal to
 * the row jar at place % length. Labels builds JarLabel arrays from (form, angle, variant) tuples,
 * and Read turns the results back into tuples. This lets CreatePattern, CreateOptions,
 * IsCorrectCompletion and PatternKey be checked over many random draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap2Game3Tests {

        [Fact]
        public void ContinuingEveryPatternWins() {
            using Session game = new Session("Cap2Game3");
            for (int round = 0; round < 8 && !game.Over; round++) {
                // RightToLeft finds the newest "se repetă din N" line, so this is the current
                // round's cycle length, read as one digit.
                int length = int.Parse(Regex.Match(game.Output, @"se repetă din (\d)", RegexOptions.RightToLeft).Groups[1].Value);
                Dictionary<string, string> jars = Jars(game);
                for (int place = 5; place < 8; place++) {
                    // Place p repeats row jar p % length; for example, with length 3, place 5
                    // copies Mici[2]. First throws if none of the four choices fits.
                    int option = Enumerable.Range(0, 4).First(i => jars["Mari[" + i + "]"] == jars["Mici[" + place % length + "]"]);
                    game.Run("click Cap2Game3/borcaneMari[" + option + "]");
                    game.Run("wait 1");
                }
                Assert.Contains("sound goodFX", game.Run("click Cap2Game3/okButton"));
                game.Run("wait 3");
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void FillingEveryPlaceWithOneJarUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap2Game3");
            // Filling one place hides "Loc liber 6", and the reset brings it back, which shows
            // that the reset empties filled places.
            game.Run("click Cap2Game3/borcaneMari[0]");
            game.Run("wait 1");
            Assert.DoesNotContain("Cap2Game3/Loc liber 6", game.Show());
            game.Run("click Cap2Game3/resetButton");
            Assert.Contains("Cap2Game3/Loc liber 6", game.Show());
            game.Run("wait 1");
            // Three rows, each filled entirely with Mari[0] and checked with OK, are each expected
            // to be rejected, leaving lives 0 and game over as the last two lines.
            for (int row = 0; row < 3; row++) {
                for (int place = 0; place < 3; place++) {
                    game.Run("click Cap2Game3/borcaneMari[0]");
                    game.Run("wait 1");
                }
                Assert.Contains("sound badFX", game.Run("click Cap2Game3/okButton"));
                game.Run("wait 1");
            }
            Assert.EndsWith("lives 0\ngame over: 0\n", game.Output);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        [InlineData(4)]
        [InlineData(6)]
        [InlineData(7)]
        public void PatternsAndOptionsFollowTheRound(int round) {
            Random random = new Random();
            for (int draw = 0; draw < 50; draw++) {
                object created = Call("CreatePattern", round, random);
                (int form, int angle, int variant)[] pattern = Read(created);
                // The pattern length is 2 for rounds 0–1, 3 for rounds 2–5 and 4 for rounds 6–7.
                Assert.Equal(round < 2 ? 2 : round < 6 ? 3 : 4, pattern.Length);
                // Following the Labels comment, form / 7 is the shape and form % 7 the colour.
                int[] shapes = pattern.Select(label => label.form / 7).ToArray();
                // Before round 4, shapes and colours are all distinct, every angle is 0 and every
                // variant is -1.
                if (round < 4) {
                    Assert.Equal(pattern.Length, shapes.Distinct().Count());
                    Assert.Equal(pattern.Length, pattern.Select(label => label.form % 7).Distinct().Count());
                    Assert.All(pattern, label => Assert.Equal((0, -1), (label.angle, label.variant)));
                } else {
                    Assert.Single(pattern.Select(label => label.form % 7).Distinct());
                    Assert.Equal(pattern.Length, pattern.Select(label => label.variant).Distinct().Count());
                    Assert.All(pattern, label => Assert.InRange(label.variant, 0, 4));
                }
                if (round == 4 || round == 5) {
                    Assert.Equal(pattern.Length, shapes.Distinct().Count());
                } else if (round >= 6) {
                    // From round 6 on, the two shape-1 labels face first and first + 180 (0/180 in
                    // round 6, 90/270 in round 7), and the shape-2 labels face 0 and 90.
                    int first = round == 6 ? 0 : 90;
                    Assert.Equal(new[] { first, first + 180 }, pattern.Where(label => label.form / 7 == 1).Select(label => label.angle).OrderBy(a => a));
                    Assert.Equal(new[] { 0, 90 }, pattern.Where(label => label.form / 7 == 2).Select(label => label.angle).OrderBy(a => a));
                }
                (int form, int angle, int variant)[] options = Read(Call("CreateOptions", created, round, random));
                Assert.Equal(4, options.Distinct().Count());
                Assert.Equal(4, options.Length);
                // The first argument is the superset, so every pattern label appears among the
                // four options; with a four-label pattern, the options are exactly its labels.
                Assert.Subset(options.ToHashSet(), pattern.ToHashSet());
                if (round >= 4) {
                    // From round 4 on, the options share one colour and have four different
                    // variants.
                    Assert.Single(options.Select(label => label.form % 7).Distinct());
                    Assert.Equal(4, options.Select(label => label.variant).Distinct().Count());
                }
            }
        }

        [Fact]
        public void OnlyTheLabelsThatContinueThePatternAreACorrectCompletion() {
            Array pattern = Labels((1, 0, 2), (9, 0, 3), (17, 90, 4));
            // The row shows places 0 to 4 and the answer fills places 5 to 7 with labels (5 % 3, 6
            // % 3, 7 % 3) = (2, 0, 1). The false cases check the pattern in its own order, a
            // completion that is too short or too long, a wrong angle and a wrong variant.
            Assert.True((bool)Call("IsCorrectCompletion", pattern, Labels((17, 90, 4), (1, 0, 2), (9, 0, 3))));
            Assert.False((bool)Call("IsCorrectCompletion", pattern, Labels((1, 0, 2), (9, 0, 3), (17, 90, 4))));
            Assert.False((bool)Call("IsCorrectCompletion", pattern, Labels((17, 90, 4), (1, 0, 2))));
            Assert.False((bool)Call("IsCorrectCompletion", pattern, Labels((17, 90, 4), (1, 0, 2), (9, 0, 3), (17, 90, 4))));
            Assert.False((bool)Call("IsCorrectCompletion", pattern, Labels((17, 0, 4), (1, 0, 2), (9, 0, 3))));
            Assert.False((bool)Call("IsCorrectCompletion", pattern, Labels((17, 90, 4), (1, 0, 1), (9, 0, 3))));
            // With a cycle of two, places 5, 6 and 7 take labels 1, 0 and 1, giving (20, 5, 20).
            Assert.True((bool)Call("IsCorrectCompletion", Labels((5, 0, -1), (20, 0, -1)), Labels((20, 0, -1), (5, 0, -1), (20, 0, -1))));
        }

        [Fact]
        public void PatternKeyIsTheSameForEveryStartOfTheCycleOnly() {
            // The key is the same for each rotation of the cycle. It differs for the reversed
            // order, for another angle and for another variant.
            string key = (string)Call("PatternKey", Labels((1, 0, 2), (9, 0, 3), (17, 90, 4)));
            Assert.Equal(key, Call("PatternKey", Labels((9, 0, 3), (17, 90, 4), (1, 0, 2))));
            Assert.Equal(key, Call("PatternKey", Labels((17, 90, 4), (1, 0, 2), (9, 0, 3))));
            Assert.NotEqual(key, Call("PatternKey", Labels((17, 90, 4), (9, 0, 3), (1, 0, 2))));
            Assert.NotEqual(key, Call("PatternKey", Labels((1, 0, 2), (9, 0, 3), (17, 0, 4))));
            Assert.NotEqual(key, Call("PatternKey", Labels((1, 0, 2), (9, 0, 3), (17, 90, 0))));
        }

        /// <summary>Each jar of the row (Mici[i]) and of the choices (Mari[i]) that is shown: its jar,
        /// its label and the label's rotation.</summary>
        private static Dictionary<string, string> Jars(Session game) {
            Dictionary<string, string> jars = new Dictionary<string, string>();
            // Multiline makes ^ and $ match per line. Group 1, such as "Mici[2]", is shared by the
            // borcane and forme lines, group 2 is the child's name, and group 3 is a "rotation N"
            // that ends the line, if there is one.
            foreach (Match match in Regex.Matches(game.Run("show"), @"^Cap2Game3/(?:borcane|forme)(\w+\[\d\])/(\w+)\s.*?(rotation \d+)?$", RegexOptions.Multiline)) {
                // Both lines append to the same key, so two entries are equal only when jar, label
                // and rotation all match.
                jars[match.Groups[1].Value] = jars.GetValueOrDefault(match.Groups[1].Value) + " " + match.Groups[2].Value + " " + match.Groups[3].Value;
            }
            return jars;
        }

        /// <summary>
        /// This is null if no non-public nested type has this name, and then every reflection
        /// helper below fails.
        /// </summary>
        private static readonly Type Label = typeof(Cap2Game3Script).GetNestedType("JarLabel", BindingFlags.NonPublic);

        private static object Call(string method, params object[] arguments) {
            // Invoke passes the arguments in order to the non-public static method of that name.
            return typeof(Cap2Game3Script).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
        }

        /// <summary>JarLabels of (frame, angle, variant): frame = shape * 7 + colour.</summary>
        private static Array Labels(params (int form, int angle, int variant)[] labels) {
            // A typed JarLabel array rather than object[], so it can be passed where the method
            // expects JarLabel[].
            Array array = Array.CreateInstance(Label, labels.Length);
            for (int i = 0; i < labels.Length; i++) {
                // This needs a JarLabel constructor that takes three ints in the order form,
                // angle, variant.
                array.SetValue(Activator.CreateInstance(Label, labels[i].form, labels[i].angle, labels[i].variant), i);
            }
            return array;
        }

        private static (int form, int angle, int variant)[] Read(object labels) {
            return ((Array)labels).Cast<object>().Select(label => (Field(label, "FormIndex"), Field(label, "Angle"), Field(label, "Variant"))).ToArray();
        }

        /// <summary>
        /// GetField with no binding flags finds only public instance fields.
        /// </summary>
        private static int Field(object label, string name) => (int)Label.GetField(name).GetValue(label);
    }
}
