/*
 * Builds the Cap4Game3 scene. Build fills the Cap4Game3Script's fields with clips, the replay
 * button, the two arrows with their lights, the hole rows on both sides and the beaver. Index 0
 * means left and index 1 means right throughout: in buttons, in buttonLights and in the stanga and
 * dreapta clips. Holes builds both rows with one mirrored formula. The plank and work-cloud
 * templates go under the shared prefabs holder instead of the root, and the root is switched on
 * last.
 */
using EduUtils.Interface;
using UnityEngine;

namespace Player {

    /// <summary>Cap4Game3, left or right: a voice says stânga (left) or dreapta (right); the player taps
    /// that arrow and the beaver (castor) covers one of that side's four holes (gauri) with a plank (lemn).</summary>
    internal static class Cap4Game3Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap4Game3");
            Transform prefabs = Scene.Prefabs();
            Cap4Game3Script game = root.AddComponent<Cap4Game3Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.angryFX = Scene.Clip("angryFX", 1f);
            game.ciocanFX = Scene.Clip("ciocanFX", 0.2f);
            game.leftFX = Scene.Clip("stanga", 0.7f);
            game.rightFX = Scene.Clip("dreapta", 0.7f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.reListenButton = Scene.Button("reListenButton", root.transform, 6.5f, 4f, "reasculta", 1f, 1f);
            game.buttons = new GameObject[2];
            game.buttonLights = new GameObject[2];
            // x = -1 + 2i puts the left arrow, sageata_stanga, at x -1 and the right arrow,
            // sageata_dreapta, at x 1.
            string[] sides = { "stanga", "dreapta" };
            for (int i = 0; i < 2; i++) {
                game.buttons[i] = Scene.Button("buttons[" + i + "]", root.transform, -1f + 2f * i, 3f, "sageata_" + sides[i], 1.5f, 1f);
                // Each light is a child of its arrow, so it moves and hides with that arrow.
                game.buttonLights[i] = Scene.Add("buttonLights[" + i + "]", game.buttons[i].transform);
                Scene.Sprite(game.buttonLights[i], "color_light", 1.6f, 1.1f);
            }
            // side is -1 for the left row and 1 for the right row, so a single layout formula
            // mirrors the two.
            game.gauriLeft = Holes("gauriLeft", root.transform, -1f);
            game.gauriRight = Holes("gauriRight", root.transform, 1f);
            GameObject castor = Scene.Add("castorAnimator", root.transform, 0f, -1.5f);
            game.castorAnimator = Scene.Animator(castor, 0.5f, "idle", "happy", "ciocan", "angry", "angry2");
            game.castorBody = Scene.Sprite(Scene.Add("castorBody", castor.transform, 0f, 0.4f), "castor", 1.5f, 1.2f);
            // Only the Transform of angryEffect is stored. The foc particle system under it is not
            // a field, so it can only be reached as a child of angryEffect.
            game.angryEffect = Scene.Add("angryEffect", castor.transform, 0f, 1.2f).transform;
            Scene.Add("foc", game.angryEffect).AddComponent<ParticleSystem>();
            // lemnPrefab and workCloudPrefab sit under the prefabs holder and not under the root.
            // Nothing here places them at a hole.
            game.lemnPrefab = Scene.Add("lemnPrefab", prefabs);
            Scene.Sprite(game.lemnPrefab, "lemn", 1.1f, 0.5f);
            GameObject cloud = Scene.Add("workCloudPrefab", prefabs);
            game.workCloudPrefab = cloud.AddComponent<ParticleSystem>();
            cloud.AddComponent<ParticleSystemRenderer>();
            root.SetActive(true);
            return game;
        }

        /// <summary>A side's four holes in the dam, going out from the middle: -1 is left, 1 is right.</summary>
        private static GameObject[] Holes(string name, Transform parent, float side) {
            GameObject[] holes = new GameObject[4];
            for (int i = 0; i < 4; i++) {
                // x = side · (2 + 1.5i) gives 2, 3.5, 5 and 6.5 out from the middle, negated for
                // the left row. y alternates between -2.5 and -3.5, so neighbouring holes are
                // staggered. For example, left hole i = 1 is at (-3.5, -3.5).
                holes[i] = Scene.Add(name + "[" + i + "]", parent, side * (2f + 1.5f * i), i % 2 == 0 ? -2.5f : -3.5f);
                Scene.Sprite(holes[i], "gaura", 1f, 0.6f);
            }
            return holes;
        }
    }
}
