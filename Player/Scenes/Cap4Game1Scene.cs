/*
 * Builds the Cap4Game1 scene in code. Build creates the root object and adds the Cap4Game1Script
 * to it. It then fills each public field of that script with a child object, a sound clip or an
 * animator, switches the root on and returns the script as a MainGameScript. The sizes of the
 * arrays made here are fixed: six bark stages, two splinters and six tap spots. Any index into
 * them has to stay within those sizes.
 */
using EduUtils.Interface;
using UnityEngine;

namespace Player {

    /// <summary>Cap4Game1, the beaver's bark: a number (numere, 2 to 6) says how many times to hit the
    /// bark; the player taps that many spots (puncteDeLovit) or the bark itself, then the green tick
    /// (okButton); relistenButton starts the taps again. Each right answer cracks the bark further
    /// (crapaturi), five of them bring the final beaver.</summary>
    internal static class Cap4Game1Scene {

        /// <summary>
        /// There are five names, one child of numere each, in this order. With the 2-to-6 range,
        /// index i stands for i + 2, so index 3 stands for five.
        /// </summary>
        private static readonly string[] Numbers = { "doi", "trei", "patru", "cinci", "sase" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap4Game1");
            Cap4Game1Script game = root.AddComponent<Cap4Game1Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.ciocanFX = Scene.Clip("ciocanFX", 0.3f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            game.numere = Scene.Sequence("numere", root.transform, Numbers, 1.2f, 1.2f, -6f, 2f);
            // There are six bark stages. Index 0 uses the whole scoarta sprite, and index i from 1
            // to 5 uses scoarta_crapata_i, so the last crack is crapaturi[5].
            game.crapaturi = new GameObject[6];
            for (int i = 0; i < 6; i++) {
                game.crapaturi[i] = Scene.Add("crapaturi[" + i + "]", root.transform);
                Scene.Sprite(game.crapaturi[i], i == 0 ? "scoarta" : "scoarta_crapata_" + i, 6f, 4f);
            }
            game.finalBarkChildren = new GameObject[2];
            for (int i = 0; i < 2; i++) {
                // Both splinters are children of crapaturi[5], so they are shown and hidden with
                // that last stage. x = -1.5 + 3i places them at -1.5 and 1.5.
                game.finalBarkChildren[i] = Scene.Add("finalBarkChildren[" + i + "]", game.crapaturi[5].transform, -1.5f + 3f * i, 0f);
                Scene.Sprite(game.finalBarkChildren[i], "aschie", 1f, 0.5f);
            }
            // The spots sit at the hammer's depth, in front of the bark's tap surface.
            game.puncteDeLovit = new GameObject[6];
            for (int i = 0; i < 6; i++) {
                // The spots form two rows of three. x = -2 + 2(i % 3) gives -2, 0 and 2. The y is
                // 1 for i from 0 to 2 and -1 for i from 3 to 5, so i = 4 sits at (0, -1).
                game.puncteDeLovit[i] = Scene.Button("puncteDeLovit[" + i + "]", root.transform, -2f + 2f * (i % 3), i < 3 ? 1f : -1f, "punct_lovire", 0.6f, 0.6f);
            }
            game.ciocan = Scene.Add("ciocan", root.transform, 3.5f, -2f);
            Scene.Sprite(game.ciocan, "ciocan", 0.8f, 1.6f);
            GameObject castor = Scene.Add("castorAnimator", root.transform, 5.5f, 1f);
            Scene.Sprite(castor, "castor", 2f, 2.5f);
            // This animator is added directly and gets a hand-built controller, unlike the others
            // here, which come from Scene.Animator.
            game.castorAnimator = castor.AddComponent<Animator>();
            game.castorAnimator.runtimeAnimatorController = new RuntimeAnimatorController(Scene.Animation("castorul_idle", 1.5f),
                Scene.Animation("castorul_idle2", 1.5f), Scene.Animation("castorul_happy", 1.2f), Scene.Animation("castorul_happy2", 1.2f),
                Scene.Animation("castor_hm", 1f), Scene.Animation("castorul_hit1", 1f), Scene.Animation("castorul_speriat", 2.5f));
            // castorHead is a child of the beaver object at (0, 1), so it follows the body
            // wherever the animator moves it.
            game.castorHead = Scene.Sprite(Scene.Add("castorHead", castor.transform, 0f, 1f), "cap_castor", 1f, 1f);
            // castorFinal is placed at (5.5, 1), the same point as the beaver, so the two take one
            // spot on screen.
            game.castorFinal = Scene.Add("castorFinal", root.transform, 5.5f, 1f);
            Scene.Sprite(game.castorFinal, "castor_final", 2f, 2.5f);
            Scene.Animator(game.castorFinal, 1f, "castor_final");
            game.puffAnimator = Scene.Animator(Scene.Add("puffAnimator", root.transform), 0.5f, "puff");
            Scene.Sprite(game.puffAnimator.gameObject, "puf", 1f, 1f);
            game.hitEffectAnimator = Scene.Animator(Scene.Add("hitEffectAnimator", root.transform), 0.3f, "hit");
            Scene.Sprite(game.hitEffectAnimator.gameObject, "lovitura", 0.5f, 0.5f);
            game.okButton = Scene.Button("okButton", root.transform, 6.5f, -3f, "bifa_verde", 1.2f, 1.2f);
            game.relistenButton = Scene.Button("relistenButton", root.transform, -6.5f, -3f, "reincarca", 1f, 1f);
            // The root is switched on only after every field is set. If Scene.Root returns an
            // inactive object, this is where the script's Awake and OnEnable first run, and they
            // see all fields filled.
            root.SetActive(true);
            return game;
        }
    }
}
