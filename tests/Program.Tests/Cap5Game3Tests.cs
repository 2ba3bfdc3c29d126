/*
 * Plays Cap5Game3 by dialling on the phone keys and pressing the call, hang-up or reset buttons,
 * and tests Cap5Game3Rules: judging a call, appending digits, validating picture pools and
 * building rounds. Every button command is built on the Phone prefix. Keys are found through Key,
 * which looks up the shown object whose sprite is tasta followed by the digit. Each of the five
 * rounds chooses between calling and hanging up from whether an urgenta picture is shown.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap5Game3Tests {

        /// <summary>
        /// The trailing slash lets a button name be appended to make a full click command.
        /// </summary>
        private const string Phone = "click Cap5Game3/telefonTransform/";

        [Fact]
        public void CallingOneOneTwoOnEmergenciesAndHangingUpOtherwiseWins() {
            using Session game = new Session("Cap5Game3");
            for (int round = 0; round < 5; round++) {
                // An urgenta picture on show makes the round an emergency, which wants 112 dialled
                // and called; otherwise hanging up is right.
                if (game.Show().Any(path => path.StartsWith("Cap5Game3/imagini/urgenta"))) {
                    foreach (char digit in "112") {
                        game.Run("click " + Key(game, digit));
                    }
                    Assert.Contains("sound ringFX", game.Run(Phone + "sunaButton"));
                    game.Run("wait 3.5");
                } else {
                    Assert.Contains("sound goodFX", game.Run(Phone + "inchideButton"));
                    game.Run("wait 2");
                }
            }
            Assert.Contains("game over: 1", game.Output);
            Assert.DoesNotContain("lives", game.Output);
        }

        [Fact]
        public void CallingWrongNumbersLoses() {
            using Session game = new Session("Cap5Game3");
            foreach (char digit in "987") {
                // Resetting before each digit keeps every call a single digit, 9, 8 or 7; three
                // such wrong calls end the game.
                game.Run(Phone + "resetButton");
                game.Run("click " + Key(game, digit));
                Assert.Contains("sound badFX", game.Run(Phone + "sunaButton"));
                game.Run("wait 0.6");
            }
            Assert.Contains("lives 0", game.Output);
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        [Theory]
        [InlineData(true, "112", true, true)]
        [InlineData(true, "113", true, false)]
        [InlineData(true, "112", false, false)]
        [InlineData(false, "", false, true)]
        [InlineData(false, "112", true, false)]
        public void IsCorrectWantsOneOneTwoCalledOnAnEmergencyAndAHangUpOtherwise(bool emergency, string number, bool calling, bool correct) {
            // An emergency needs both 112 and a call; without one, only a hang-up with no number
            // is right, so calling 112 then is wrong.
            Assert.Equal(correct, Cap5Game3Rules.IsCorrect(emergency, number, calling));
        }

        [Fact]
        public void AppendDigitTakesOneToNineUpToThreeDigits() {
            // Digits outside 1 to 9, such as 0 or 10, are dropped, and a number already three
            // digits long takes no more.
            Assert.Equal("12", Cap5Game3Rules.AppendDigit("1", 2));
            Assert.Equal("1", Cap5Game3Rules.AppendDigit("1", 0));
            Assert.Equal("1", Cap5Game3Rules.AppendDigit("1", 10));
            Assert.Equal("112", Cap5Game3Rules.AppendDigit("112", 3));
        }

        [Theory]
        [InlineData(new[] { 3, 4, 5 }, new[] { 0, 1 }, true)]
        [InlineData(null, new[] { 0, 1 }, false)]
        [InlineData(new[] { 3, 4, 5 }, null, false)]
        [InlineData(new[] { 3, 4 }, new[] { 0, 1 }, false)]
        [InlineData(new[] { 3, 4, 5 }, new[] { 0 }, false)]
        [InlineData(new[] { 3, 4, 6 }, new[] { 0, 1 }, false)]
        [InlineData(new[] { 3, 4, 5 }, new[] { -1, 1 }, false)]
        [InlineData(new[] { 3, 4, 4 }, new[] { 0, 1 }, false)]
        [InlineData(new[] { 3, 4, 5 }, new[] { 0, 5 }, false)]
        public void ValidPoolsRefusesShortPoolsIndicesOutOfRangeAndRepeats(int[] emergencies, int[] ordinary, bool valid) {
            // Pools are checked against 6 pictures: three emergencies and two ordinary ones, all
            // in 0 to 5, none repeated or shared, so 6, -1, a second 4 and a 5 in both pools each
            // fail.
            Assert.Equal(valid, Cap5Game3Rules.ValidPools(emergencies, ordinary, 6));
        }

        [Fact]
        public void BuildGivesThreeEmergenciesAndTwoOrdinaryDistinctPicturesAndLeavesThePoolsAlone() {
            int[] emergencies = { 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            int[] ordinary = { 0, 1, 2, 3, 4, 5, 7 };
            for (int run = 0; run < 50; run++) {
                Cap5Game3Rules.Round[] rounds = Cap5Game3Rules.Build(emergencies, ordinary, new Random());
                // Five distinct picture indices across the rounds mean no picture is used twice.
                Assert.Equal(5, rounds.Select(round => round.ImageIndex).Distinct().Count());
                Assert.Equal(3, rounds.Count(round => round.Emergency && emergencies.Contains(round.ImageIndex)));
                Assert.Equal(2, rounds.Count(round => !round.Emergency && ordinary.Contains(round.ImageIndex)));
            }
            // Comparing the pools afterwards shows that Build leaves the arrays it was given
            // unchanged.
            Assert.Equal(new[] { 8, 9, 10, 11, 12, 13, 14, 15, 16 }, emergencies);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 7 }, ordinary);
        }

        /// <summary>The phone key that shows that digit.</summary>
        private static string Key(Session game, char digit) {
            // Multiline makes ^ start each show line; group 1 is the path before the double space,
            // and \b keeps tasta1 from matching tasta12.
            return Regex.Match(game.Run("show"), @"^(\S+)  .*sprite tasta" + digit + @"\b", RegexOptions.Multiline).Groups[1].Value;
        }
    }
}
