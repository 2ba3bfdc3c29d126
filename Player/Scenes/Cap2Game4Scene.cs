/*
 * Builds the Cap2Game4 scene. It places one object per piece kind and per item, then the soup with
 * its ingredients and its own spoon, plus two prefab templates and the tablecloth shader. The
 * scene has no lives display, only sounds and an effect.
 */
using EduUtils.Interface;
using UnityEngine;

namespace Player {

    /// <summary>Cap2Game4, the spoon maze: a 9×5 tablecloth of pieces (piese); the player taps the
    /// direction arrows (Directie 0 up, 1 right, 2 down, 3 left) to slide the spoon (lingura) to the
    /// pepper (ardei), then the broccoli, then the soup (supa).</summary>
    internal static class Cap2Game4Scene {

        private static readonly string[] Pieces = { "colt", "intersectie", "verticala", "orizontala", "goala" };
        private static readonly string[] Objects = { "lingura", "ardei", "broccoli" };
        private static readonly string[] SoupElements = { "morcov", "mazare", "taitei", "patrunjel" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap2Game4");
            Cap2Game4Script game = root.AddComponent<Cap2Game4Script>();
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.moveFX = Scene.Clip("moveFX", 0.3f);
            Transform prefabs = Scene.Prefabs();
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.piese = new GameObject[Pieces.Length];
            // Pieces sit at y = -5 from x = -7 to 0.2, 1.8 apart. The items continue at x = 2, 3.8
            // and 5.6, and the soup is at 7.5.
            for (int i = 0; i < Pieces.Length; i++) {
                game.piese[i] = Scene.Add("piese[" + i + "]", root.transform, -7f + 1.8f * i, -5f);
                Scene.Sprite(game.piese[i], Pieces[i], 1.75f, 1.75f);
            }
            game.obiecte = new GameObject[Objects.Length];
            for (int i = 0; i < Objects.Length; i++) {
                game.obiecte[i] = Scene.Add("obiecte[" + i + "]", root.transform, 2f + 1.8f * i, -5f);
                Scene.Sprite(game.obiecte[i], Objects[i], 1.5f, 1.5f);
            }
            game.supa = Scene.Add("supa", root.transform, 7.5f, -5f);
            Scene.Sprite(game.supa, "supa", 2f, 2f);
            game.soupElements = new Transform[SoupElements.Length];
            for (int i = 0; i < SoupElements.Length; i++) {
                // x = 0.3i - 0.45 gives -0.45, -0.15, 0.15 and 0.45 relative to the soup. The
                // elements and the spoon are its children and move with it.
                game.soupElements[i] = Scene.Add("soupElements[" + i + "]", game.supa.transform, 0.3f * i - 0.45f, 0.1f).transform;
                Scene.Sprite(game.soupElements[i].gameObject, SoupElements[i], 0.4f, 0.4f);
            }
            game.spoonSoup = Scene.Add("spoonSoup", game.supa.transform, 0.6f, 0.4f).transform;
            Scene.Sprite(game.spoonSoup.gameObject, "lingura_in_supa", 0.6f, 1.6f);
            game.arrowPrefab = Scene.Add("arrowPrefab", prefabs);
            Scene.Sprite(game.arrowPrefab, "sageata", 1f, 1f);
            game.whiteSquarePrefab = Scene.Add("whiteSquarePrefab", prefabs);
            Scene.Sprite(game.whiteSquarePrefab, "patrat_alb", 1f, 1f);
            // Shader.Find returns null when no shader with that name is loaded, and the field is
            // assigned either way.
            game.tableclothShader = Shader.Find("fata_de_masa");
            root.SetActive(true);
            return game;
        }
    }
}
