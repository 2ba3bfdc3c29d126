/*
 * Builds the Cap3Game1 scene. It creates five lives, the three buttons, and the two animated
 * characters, each holding a snowball in hand and an aim point as children. Each side also gets a
 * pyramid of nine snowballs and three snow piles. Pile and Snow build the side-specific objects,
 * and Build mirrors them around x = 0.
 */
using EduUtils.Interface;
using UnityEngine;

namespace Player {

    /// <summary>Cap3Game1, snowball fight: the mouse (soricel) shows 1 to 9 snowballs (bulgari); the player
    /// gives the rabbit (iepure) one more with plus, then OK; reload clears the rabbit's pile.</summary>
    internal static class Cap3Game1Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap3Game1");
            Cap3Game1Script game = root.AddComponent<Cap3Game1Script>();
            // Five lives instead of the three used by the other scenes.
            game.lifeHUD = Scene.Lives(root.transform, 5);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.snowballFlyFX = Scene.Clip("snowballFlyFX", 0.4f);
            game.snowballSplashFX = Scene.Clip("snowballSplashFX", 0.4f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            // The plus, reload and OK buttons sit 2 units apart at x = -2, 0 and 2.
            game.plusButton = Scene.Button("plusButton", root.transform, -2f, -3.8f, "plus", 1f, 1f);
            game.reloadButton = Scene.Button("reloadButton", root.transform, 0f, -3.8f, "reload", 1f, 1f);
            game.okButton = Scene.Button("okButton", root.transform, 2f, -3.8f, "ok", 1f, 1f);
            // A state here is its clip, so the two splash states whose clips have other names get both.
            game.iepureAnimator = Scene.Animator(Scene.Add("iepureAnimator", root.transform, -5f, -1f), 0.8f,
                "rabbit_idle", "rabbit_shoot", "rabiit splash", "rabiit_splash", "rabbit_splash_2", "rabbit_happy", "rabbit_sad");
            game.mouseAnimator = Scene.Animator(Scene.Add("mouseAnimator", root.transform, 5f, -1f), 0.8f,
                "mouse_idle", "mouse_hit", "mouse_splash1", "mouse_splash_1", "mouse_splash2", "mouse_happy", "mouse_sad");
            // The hand snowballs are children of the animators, so they move with their character.
            // They sit at mirrored offsets of +0.6 and -0.6, and Scene.Set assigns them by field
            // name.
            Scene.Set(game, "bulgareManaIepure", Scene.Sprite(Scene.Add("bulgareManaIepure", game.iepureAnimator.transform, 0.6f, 0.8f), "bulgare", 0.4f, 0.4f));
            Scene.Set(game, "bulgareManaMouse", Scene.Sprite(Scene.Add("bulgareManaMouse", game.mouseAnimator.transform, -0.6f, 0.8f), "bulgare", 0.4f, 0.4f));
            Scene.Set(game, "tintaIepure", Scene.Add("tintaIepure", game.iepureAnimator.transform, 0f, 0.5f).transform);
            Scene.Set(game, "tintaMouse", Scene.Add("tintaMouse", game.mouseAnimator.transform, 0f, 0.5f).transform);
            game.bulgariIepure = Pile("bulgariIepure", root.transform, -2.5f);
            game.bulgariMouse = Pile("bulgariMouse", root.transform, 2.5f);
            game.zapadaIepure = Snow("zapadaIepure", root.transform, -5f);
            game.zapadaMouse = Snow("zapadaMouse", root.transform, 5f);
            root.SetActive(true);
            return game;
        }

        /// <summary>Nine snowballs in a pyramid of rows of 4, 3 and 2 around x.</summary>
        private static GameObject[] Pile(string name, Transform parent, float x) {
            GameObject[] balls = new GameObject[9];
            // The row advances when inRow reaches 4 - row. That gives 4, 3 and 2 balls, with i = 4
            // and i = 7 starting rows 1 and 2.
            for (int i = 0, row = 0, inRow = 0; i < balls.Length; i++, inRow++) {
                if (inRow == 4 - row) {
                    row++;
                    inRow = 0;
                }
                // The offset is 0.45 times (inRow - (3 - row)/2). Row 0 gives -0.675, -0.225,
                // 0.225 and 0.675. Row 1 gives -0.45, 0 and 0.45. Row 2 gives -0.225 and 0.225.
                // Each row is 0.4 higher than the one below.
                balls[i] = Scene.Add(name + "[" + i + "]", parent, x + 0.45f * (inRow - (3 - row) / 2f), -2.2f + 0.4f * row);
                Scene.Sprite(balls[i], "bulgare", 0.4f, 0.4f);
            }
            return balls;
        }

        /// <summary>Three growing snow piles at a side's feet.</summary>
        private static GameObject[] Snow(string name, Transform parent, float x) {
            GameObject[] piles = new GameObject[3];
            for (int i = 0; i < piles.Length; i++) {
                piles[i] = Scene.Add(name + "[" + i + "]", parent, x, -2.4f);
                // All three piles share one spot and use sprites zapada1 to zapada3. Their sizes
                // are 1 by 0.4, 1.5 by 0.6 and 2 by 0.8.
                Scene.Sprite(piles[i], "zapada" + (i + 1), 1f + 0.5f * i, 0.4f + 0.2f * i);
            }
            return piles;
        }
    }
}
