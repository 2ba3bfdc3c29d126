/*
 * Plays Cap3Game2 on a scrolling scene. AwaitRequest waits until the nth "cerinta:" line appears,
 * and SignsInView lists the signs near the camera whose shown side is the one asked for. The
 * winning test clicks every letter sign and presses OK for eight requests. The losing test clicks
 * one symbol sign and presses OK three times, so the lives step down 2, 1, 0.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests {

    public class Cap3Game2Tests {

        private const string Ok = "click Cap3Game2/sceneCamera/okButton";

        [Fact]
        public void PickingEveryTrackWithALetterInEachSectionWins() {
            using Session game = new Session("Cap3Game2");
            for (int request = 1; request <= 8; request++) {
                AwaitRequest(game, request);
                foreach (string sign in SignsInView(game, "litere")) {
                    game.Run("click " + sign);
                }
                Assert.Contains("sound goodFX", game.Run(Ok));
            }
            // Waiting for a ninth request lets the game either start another round or end.
            AwaitRequest(game, 9);
            Assert.DoesNotContain("lives", game.Output);
            Assert.EndsWith("game over: 1\n", game.Output);
        }

        [Fact]
        public void PickingATrackWithASymbolUntilTheHeartsAreGoneLoses() {
            using Session game = new Session("Cap3Game2");
            AwaitRequest(game, 1);
            for (int life = 3; life > 0; life--) {
                game.Run("click " + SignsInView(game, "simboluri")[0]);
                Assert.Contains("lives " + (life - 1), game.Run(Ok));
                game.Run("wait 1.5");
            }
            Assert.EndsWith("game over: 0\n", game.Output);
        }

        /// <summary>Lets time pass until that many requests were made or the game is over.</summary>
        private static void AwaitRequest(Session game, int count) {
            // Output counts every "cerinta:" line so far; the cap of 100 waits bounds the loop at
            // 50 seconds of game time.
            for (int i = 0; i < 100 && !game.Over && Regex.Matches(game.Output, "cerinta:").Count < count; i++) {
                game.Run("wait 0.5");
            }
        }

        /// <summary>The signs within the camera's frame whose shown side is letters (litere) or symbols (simboluri).</summary>
        private static List<string> SignsInView(Session game, string side) {
            List<string> signs = new List<string>();
            string sign = null;
            float camera = 0f;
            // Each listed line starts with a path followed by two spaces, and Position reads the x
            // coordinate from the whole line.
            foreach (Match line in Regex.Matches(game.Run("show"), @"^(\S+)  .*", RegexOptions.Multiline)) {
                string path = line.Groups[1].Value;
                float x = Session.Position(line.Value).x;
                // The camera line must come before the signs in the listing; until it does, the
                // camera is taken to be at x 0.
                if (path == "Cap3Game2/sceneCamera") {
                    camera = x;
                } else if (Regex.IsMatch(path, @"^Cap3Game2/semneDeAnimale\[\d+\](\(Clone\))?(#\d)?$")) {
                    sign = path;
                } else if (path.EndsWith("/" + side) && Math.Abs(x - camera) < 8.8f) {
                    signs.Add(sign);
                }
            }
            return signs;
        }
    }
}
