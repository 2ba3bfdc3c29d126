/*
 * Runs one game from text commands. The constructor resets the engine, builds the chosen scene
 * through its factory in Games and lets thirty frames run. Execute then turns each command line
 * into pointer moves, pointer presses or key states, each followed by fixed frame steps. Paths for
 * click and hover are looked up in the same listing that show prints, rebuilt from the live
 * hierarchy each time. Once the game reports it is dead, later commands are still parsed but no
 * more frames are stepped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using EduUtils.Interface;
using UnityEngine;

namespace Player {

    /// <summary>Plays one game: builds its scene, lets a second of game time pass for it to start, then
    /// carries out commands, stepping game time at 30 frames a second. Everything the player would see
    /// and hear goes to standard output.</summary>
    public sealed class Host {

        /// <summary>
        /// Length of one stepped frame in seconds. Wait divides by it, so 1 second is 30 frames and
        /// 0.5 seconds is 15.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>
        /// Factories keyed by game name. Ordinal sorting lists the names in plain character order
        /// when enumerated. A name not in the table makes the constructor's indexer lookup throw
        /// before any frame runs.
        /// </summary>
        public static readonly SortedDictionary<string, Func<MainGameScript>> Games = new SortedDictionary<string, Func<MainGameScript>>(StringComparer.Ordinal) {
            ["Cap1Game1"] = Cap1Game1Scene.Build,
            ["Cap1Game2"] = Cap1Game2Scene.Build,
            ["Cap1Game3"] = Cap1Game3Scene.Build,
            ["Cap1Game4"] = Cap1Game4Scene.Build,
            ["Cap2Game1"] = Cap2Game1Scene.Build,
            ["Cap2Game2"] = Cap2Game2Scene.Build,
            ["Cap2Game3"] = Cap2Game3Scene.Build,
            ["Cap2Game4"] = Cap2Game4Scene.Build,
            ["Cap3Game1"] = Cap3Game1Scene.Build,
            ["Cap3Game2"] = Cap3Game2Scene.Build,
            ["Cap3Game4"] = Cap3Game4Scene.Build,
            ["Cap4Game1"] = Cap4Game1Scene.Build,
            ["Cap4Game2"] = Cap4Game2Scene.Build,
            ["Cap4Game3"] = Cap4Game3Scene.Build,
            ["Cap4Game4"] = Cap4Game4Scene.Build,
            ["Cap5Game1"] = Cap5Game1Scene.Build,
            ["Cap5Game2"] = Cap5Game2Scene.Build,
            ["Cap5Game3"] = Cap5Game3Scene.Build,
            ["Cap5Game4"] = Cap5Game4Scene.Build,
            ["Cap6Game1"] = Cap6Game1Scene.Build,
            ["Cap6Game2"] = Cap6Game2Scene.Build,
            ["Cap6Game3"] = Cap6Game3Scene.Build,
            ["Cap6Game4"] = Cap6Game4Scene.Build,
        };

        private const string Commands = "commands: show, click PATH, hover PATH, hold KEY SECONDS, press KEY, wait SECONDS";
        private readonly MainGameScript game;

        /// <summary>
        /// The factory runs only after the engine reset. The one-second wait (30 frames) lets the
        /// game start before the first command arrives.
        /// </summary>
        public Host(string name) {
            Engine.Reset();
            game = Games[name]();
            Wait(1f);
        }

        public bool Over => game.gameIsDead;

        public void Execute(string line) {
            // Only the first space separates the command from its argument. For example, "hold
            // left 2" gives the command hold and the argument "left 2". Command words are matched
            // case-sensitively, and a blank line does nothing.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            switch (words.Length > 0 ? words[0] : "") {
                case "":
                    break;
                case "show":
                    Show();
                    break;
                case "click":
                    // The pointer is down for one frame and up for one more, so the press and the
                    // release fall in separate steps. An unknown path prints only Find's error and
                    // steps nothing.
                    if (Find(argument) is GameObject clicked) {
                        Engine.MovePointer(PointOf(clicked));
                        Engine.SetPointerDown(true);
                        Frames(1);
                        Engine.SetPointerDown(false);
                        Frames(1);
                    }
                    break;
                case "hover":
                    if (Find(argument) is GameObject hovered) {
                        Engine.MovePointer(PointOf(hovered));
                        Frames(1);
                    }
                    break;
                case "hold":
                    string[] parts = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Exactly two words are needed. An unparsed key, a malformed or negative
                    // duration, or a third word prints the usage line instead.
                    if (parts.Length == 2 && Key(parts[0]) is KeyCode held && Seconds(parts[1]) is float seconds) {
                        // The key stays down for the whole rounded wait. For example, hold right
                        // 0.5 keeps it down for 15 frames. It is then released without a further
                        // frame.
                        Engine.SetKey(held, true);
                        Wait(seconds);
                        Engine.SetKey(held, false);
                    } else {
                        Console.WriteLine("usage: hold KEY SECONDS (KEY: left or right)");
                    }
                    break;
                case "press":
                    // The key is down for exactly one frame. Unlike click, no frame is stepped
                    // after the release.
                    if (Key(argument) is KeyCode pressed) {
                        Engine.SetKey(pressed, true);
                        Frames(1);
                        Engine.SetKey(pressed, false);
                    } else {
                        Console.WriteLine("usage: press KEY (KEY: left or right)");
                    }
                    break;
                case "wait":
                    if (Seconds(argument) is float waited) {
                        Wait(waited);
                    } else {
                        Console.WriteLine("usage: wait SECONDS");
                    }
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0] + "; " + Commands);
                    break;
            }
        }

        private void Wait(float seconds) {
            // Durations are rounded to whole frames, so anything under half a frame steps nothing.
            // For example, wait 0.01 gives 0.3, which rounds to 0 frames, while wait 2 gives 60
            // frames.
            Frames((int)Math.Round(seconds / FrameTime));
        }

        private void Frames(int count) {
            // The loop stops as soon as the game is over, so a long wait after the end returns at
            // once.
            for (int i = 0; i < count && !Over; i++) {
                Engine.Step(FrameTime);
            }
        }

        /// <summary>Each active object in the scene's hierarchy with its position, and its sprite, scale,
        /// rotation, live particles and animator state where it has them.</summary>
        private static void Show() {
            foreach ((string path, GameObject gameObject) in Listing()) {
                StringBuilder line = new StringBuilder(path);
                Vector3 position = gameObject.transform.position;
                line.Append(Format("  ({0:0.00}, {1:0.00})", position.x, position.y));
                SpriteRenderer renderer = gameObject.GetComponent<SpriteRenderer>();
                if (renderer != null && renderer.enabled && !renderer.forceRenderingOff && renderer.sprite != null) {
                    line.Append("  sprite " + renderer.sprite.name);
                }
                // Only the world x scale is checked. Values within 0.005 of 1 are left out, so
                // 1.004 prints nothing while 1.006 prints scale 1.01.
                float scale = gameObject.transform.lossyScale.x;
                if (Math.Abs(scale - 1f) > 0.005f) {
                    line.Append(Format("  scale {0:0.00}", scale));
                }
                // Euler z lies between 0 and 360. The modulo folds a rounded 360 back to 0, so
                // 359.6 degrees counts as unrotated.
                int angle = (int)Math.Round(gameObject.transform.rotation.eulerAngles.z) % 360;
                if (angle != 0) {
                    line.Append("  rotation " + angle);
                }
                ParticleSystem particles = gameObject.GetComponent<ParticleSystem>();
                if (particles != null && particles.IsAlive()) {
                    line.Append("  particles");
                }
                Animator animator = gameObject.GetComponent<Animator>();
                if (animator != null && animator.runtimeAnimatorController != null) {
                    // Only layer 0 is read. Every controller clip whose name matches the current
                    // state is printed with its normalized time.
                    AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
                    foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips) {
                        if (state.IsName(clip.name)) {
                            line.Append(Format("  state {0} {1:0.00}", clip.name, state.normalizedTime));
                        }
                    }
                }
                Console.WriteLine(line);
            }
        }

        /// <summary>The active objects that are not hidden, by hierarchy path; paths that several
        /// objects share are numbered #1, #2 …</summary>
        private static List<(string path, GameObject gameObject)> Listing() {
            List<(string path, GameObject gameObject)> listing = new List<(string, GameObject)>();
            // Only parentless objects start a walk, and AddTree reaches their children. Each
            // listed object appears once, with parents before children, in depth-first order.
            foreach (GameObject gameObject in Engine.Objects) {
                if (gameObject.transform.parent == null) {
                    AddTree(gameObject, "", listing);
                }
            }
            // Numbers are added only to paths that occur more than once, in listing order. For
            // example, two objects at root/box become root/box#1 and root/box#2, while a lone
            // root/box stays unnumbered. Children keep their parent's unnumbered path.
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach ((string path, GameObject gameObject) in listing) {
                counts[path] = counts.GetValueOrDefault(path) + 1;
            }
            Dictionary<string, int> numbers = new Dictionary<string, int>();
            for (int i = 0; i < listing.Count; i++) {
                string path = listing[i].path;
                if (counts[path] > 1) {
                    numbers[path] = numbers.GetValueOrDefault(path) + 1;
                    listing[i] = (path + "#" + numbers[path], listing[i].gameObject);
                }
            }
            return listing;
        }

        private static void AddTree(GameObject gameObject, string parentPath, List<(string, GameObject)> listing) {
            // An inactive object drops its whole subtree, because its children are never visited.
            // The flag test is an exact match, so HideInHierarchy combined with other flags is
            // still listed.
            if (!gameObject.activeSelf || gameObject.hideFlags == HideFlags.HideInHierarchy) {
                return;
            }
            string path = parentPath + gameObject.name;
            listing.Add((path, gameObject));
            for (int i = 0; i < gameObject.transform.childCount; i++) {
                AddTree(gameObject.transform.GetChild(i).gameObject, path + "/", listing);
            }
        }

        private static GameObject Find(string path) {
            // The listing is rebuilt on each call, so numbering follows the scene as it is now.
            // Numbered paths are unique, so the first match is the only one.
            foreach ((string listed, GameObject gameObject) in Listing()) {
                if (listed == path) {
                    return gameObject;
                }
            }
            Console.WriteLine("error: no object " + path + " is shown; show lists the paths");
            return null;
        }

        /// <summary>Where the pointer goes to tap the object: the middle of its collider, else its position.</summary>
        private static Vector3 PointOf(GameObject gameObject) {
            Collider2D collider = gameObject.GetComponent<Collider2D>();
            return collider != null ? collider.bounds.center : gameObject.transform.position;
        }

        private static KeyCode? Key(string word) {
            // Parsing is case-insensitive. A word that is not itself a key name is retried with
            // Arrow appended, which is how left becomes LeftArrow. Null makes the callers print
            // their usage line.
            return Enum.TryParse(word, true, out KeyCode key) || Enum.TryParse(word + "Arrow", true, out key) ? key : null;
        }

        private static float? Seconds(string word) {
            // Invariant culture fixes '.' as the decimal point, and the Float style also accepts
            // exponents, so 1e1 means 10 seconds. Negative values and NaN fail the comparison and
            // give null.
            return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) && seconds >= 0f ? seconds : null;
        }

        private static string Format(string format, params object[] values) => string.Format(CultureInfo.InvariantCulture, format, values);
    }
}
