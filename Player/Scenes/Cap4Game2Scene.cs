/*
 * Builds the Cap4Game2 scene. Build puts the Cap4Game2Script on a new root and fills its fields.
 * The acorn-type sequences (whole, half and shadow, and the pair shown in each box) are all made
 * by Acorns from the same eight indices, so one acorn-type index means the same acorn in every
 * sequence. After these come three boxes, each with a backdrop sequence, a pair-half sequence and
 * hidden pressed effects. The root is switched on last, and the script is returned as a
 * MainGameScript.
 */
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap4Game2, the half acorn (ghinda): half an acorn floats above three boxes, each showing a
    /// candidate other half; the player taps the box whose half matches, over six rounds.</summary>
    internal static class Cap4Game2Scene {

        /// <summary>
        /// Every box gets a sequence of all three backdrops. boxPressedEffects keeps one pressed
        /// sprite for each pairing of box and backdrop, named apasare_ plus the backdrop.
        /// </summary>
        private static readonly string[] Backgrounds = { "fundal_frunze", "fundal_iarba", "fundal_scoarta" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap4Game2");
            Cap4Game2Script game = root.AddComponent<Cap4Game2Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.alunaJoinFX = Scene.Clip("alunaJoinFX", 0.5f);
            game.godRayFX = Scene.Clip("godRayFX", 1f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            game.veveritaAnimator = Scene.Animator(Scene.Add("veveritaAnimator", root.transform, 5f, 1f), 1f, "idle", "idle_2", "happy", "happy2", "bad", "bad2");
            // The whole, half and shadow sequences all come from Acorns, so index n is acorn type
            // n in each of them. Their last two arguments differ only in x: 0 for the whole acorn,
            // -0.3 for the half and 0.3 for the shadow.
            game.ghindaIntreaga = Scene.Sequence("ghindaIntreaga", root.transform, Acorns("intreaga"), 1.2f, 1.6f, 0f, 1.5f);
            game.ghindaJumatate = Scene.Sequence("ghindaJumatate", root.transform, Acorns("jumatate"), 0.6f, 1.6f, -0.3f, 1.5f);
            game.ghindaShadow = Scene.Sequence("ghindaShadow", root.transform, Acorns("umbra"), 0.6f, 1.6f, 0.3f, 1.5f);
            game.ghindaGlow = Scene.Add("ghindaGlow", root.transform, -0.3f, 1.5f).AddComponent<ParticleSystem>();
            game.boxes = new GameObject[3];
            game.boxGhinde = new ObjectSequence[3];
            game.boxBackgrounds = new ObjectSequence[3];
            // This is a flat array of 3 × 3 = 9 effects. Box i with backdrop b is found at k = i *
            // 3 + b, so box 2 with fundal_scoarta (b = 2) is at k = 8.
            game.boxPressedEffects = new GameObject[3 * Backgrounds.Length];
            for (int i = 0; i < 3; i++) {
                GameObject box = Scene.Button("boxes[" + i + "]", root.transform, -3f + 3f * i, -2.5f, "cutie", 2f, 2f);
                game.boxes[i] = box;
                game.boxBackgrounds[i] = Scene.Sequence("boxBackgrounds[" + i + "]", box.transform, Backgrounds, 1.8f, 1.8f);
                game.boxGhinde[i] = Scene.Sequence("boxGhinde[" + i + "]", box.transform, Acorns("perechea"), 0.6f, 1.6f, 0.3f, 0f);
                for (int b = 0; b < Backgrounds.Length; b++) {
                    int k = i * Backgrounds.Length + b;
                    game.boxPressedEffects[k] = Scene.Add("boxPressedEffects[" + k + "]", box.transform);
                    Scene.Sprite(game.boxPressedEffects[k], "apasare_" + Backgrounds[b], 2f, 2f);
                    // Every pressed effect starts hidden, so no pressed look shows until one is
                    // switched on.
                    game.boxPressedEffects[k].SetActive(false);
                }
            }
            // The root is switched on only after the script's fields are filled.
            root.SetActive(true);
            return game;
        }

        /// <summary>The eight acorn types, as that part of the acorn: ghinda_0_intreaga, ghinda_1_intreaga …</summary>
        private static string[] Acorns(string part) {
            // The array always has exactly eight names, and index i gives ghinda_i_part. The four
            // acorn-type sequences depend on this shared count to line up.
            string[] names = new string[8];
            for (int i = 0; i < 8; i++) {
                names[i] = "ghinda_" + i + "_" + part;
            }
            return names;
        }
    }
}
