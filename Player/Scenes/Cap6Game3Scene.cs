/*
 * Builds the Cap6Game3 scene. Build fills the Cap6Game3Script's fields with clips, the bear and
 * its dream bubble, and a plate with ten stacked pancakes. It also adds the parachute and
 * raspberry objects, the pan with its animator and smoke, and the OK and reload buttons. Pancake
 * counts run from 1 to 10 in two places: the dream bubble's number sequence and the ten pancake
 * objects. The root is switched on last.
 */
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap6Game3, the bear's pancakes: the bear dreams of a number of pancakes (dreamBubble); the
    /// plate holds a few (clatite); each tap on the pan (clatiteTigaie) flips one more onto the stack,
    /// reload takes the added ones off, OK serves the stack, over six rounds.</summary>
    internal static class Cap6Game3Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap6Game3");
            Cap6Game3Script game = root.AddComponent<Cap6Game3Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.clickFX = Scene.Clip("clickFX", 0.2f);
            game.zmeuraFX = Scene.Clip("zmeuraFX", 1f);
            game.eatFX = Scene.Clip("eatFX", 0.3f);
            game.zmeuraLandingFX = Scene.Clip("zmeuraLandingFX", 0.4f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);

            GameObject bear = Scene.Add("bearAnimator", root.transform, -5f, -0.5f);
            Scene.Sprite(bear, "ursul", 3f, 4f);
            game.bearAnimator = Scene.Animator(bear, 1f, "bear_idle", "bear_ok", "bear_parasuta", "bear_sad", "bear_look_bubble_bad");
            game.dreamBubble = Scene.Add("dreamBubble", root.transform, -2.5f, 3f);
            Scene.Sprite(game.dreamBubble, "balonul visului", 2.5f, 2f);
            // numbers[n - 1] holds n, so index 0 is "1 clatite" and index 9 is "10 clatite", and a
            // count c is shown at index c - 1.
            string[] numbers = new string[10];
            for (int n = 1; n <= 10; n++) {
                numbers[n - 1] = n + " clatite";
            }
            game.dreamBubbleNumber = Scene.Sequence("dreamBubbleNumber", game.dreamBubble.transform, numbers, 1f, 1f);

            GameObject plate = Scene.Add("farfurie", root.transform, 0f, -3f);
            Scene.Sprite(plate, "farfurie", 2.5f, 0.4f);
            // The pancakes rise from y 0.3 above the plate in steps of 0.25, so pancake 9 sits at
            // 0.3 + 9 · 0.25 = 2.55. There are never more than ten.
            game.clatite = new GameObject[10];
            for (int i = 0; i < 10; i++) {
                game.clatite[i] = Scene.Add("clatite[" + i + "]", plate.transform, 0f, 0.3f + 0.25f * i);
                Scene.Sprite(game.clatite[i], "clatita", 2f, 0.3f);
            }
            // zmeuraParasuta is a holder for two children, the parasuta sprite 0.6 up and the
            // zmeura sprite, so moving it moves both.
            game.zmeuraParasuta = Scene.Add("zmeuraParasuta", root.transform, 0f, 4f);
            Scene.Sprite(Scene.Add("parasuta", game.zmeuraParasuta.transform, 0f, 0.6f), "parasuta", 1.2f, 1f);
            Scene.Sprite(Scene.Add("zmeura", game.zmeuraParasuta.transform), "zmeura", 0.5f, 0.5f);
            GameObject splash = Scene.Add("zmeuraAnimator", root.transform);
            Scene.Sprite(splash, "zmeura strivita", 0.8f, 0.4f);
            game.zmeuraAnimator = Scene.Animator(splash, 0.5f, "zmeura_splash");
            game.gem = Scene.Add("gem", root.transform);
            Scene.Sprite(game.gem, "gem", 0.4f, 0.4f);
            // parasutaPleaca is a separate object from the parasuta inside zmeuraParasuta,
            // although it uses the same sprite.
            game.parasutaPleaca = Scene.Add("parasutaPleaca", root.transform);
            Scene.Sprite(game.parasutaPleaca, "parasuta", 1.2f, 1f);

            // The pancake in the pan comes first: the first shown sprite is the one that pops in and
            // the point the pancakes fly from.
            game.clatiteTigaie = Scene.Add("clatiteTigaie", root.transform, 4f, -1.5f);
            // The collider is added by hand because clatiteTigaie has no sprite of its own; its
            // sprites sit on its children. The 2.5 by 1 box covers the pan and the pancake on it.
            game.clatiteTigaie.AddComponent<BoxCollider2D>().size = new Vector2(2.5f, 1f);
            Scene.Sprite(Scene.Add("clatita din tigaie", game.clatiteTigaie.transform, 0f, 0.2f), "clatita", 1.6f, 0.3f);
            Scene.Sprite(Scene.Add("tigaie", game.clatiteTigaie.transform), "tigaie", 2.5f, 0.6f);
            game.clatiteTigaieAnimator = Scene.Animator(game.clatiteTigaie, 0.6f, "clatita_tremura", "clatita_jump");
            // The smoke is a child of the pan, 0.8 above it, so it moves with the pan. The sparkle
            // hangs from the root.
            game.smoke = Scene.Add("smoke", game.clatiteTigaie.transform, 0f, 0.8f).AddComponent<ParticleSystem>();
            game.sparkle = Scene.Add("sparkle", root.transform).AddComponent<ParticleSystem>();
            game.okButton = Scene.Button("okButton", root.transform, 7f, -3.5f, "ok", 1.5f, 1.5f);
            game.reloadButton = Scene.Button("reloadButton", root.transform, 7f, -1.5f, "reincarca", 1.5f, 1.5f);
            // The root is switched on after every field has been filled.
            root.SetActive(true);
            return game;
        }
    }
}
