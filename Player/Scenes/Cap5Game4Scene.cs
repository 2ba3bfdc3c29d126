using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap5Game4, the hedgehog's sled run (arici, sanie): a snowy run (partie) of five lanes scrolls
    /// down; the arrow keys or the two arrows (sageata) move the hedgehog a lane, stars (stea, or three at
    /// once, trei stele) fill the bar at the top, obstacles (bolovan, ciot, om de zapada) empty it.</summary>
    internal static class Cap5Game4Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap5Game4");
            Transform prefabs = Scene.Prefabs();
            Cap5Game4Script game = root.AddComponent<Cap5Game4Script>();
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.goodThreeStarsFX = Scene.Clip("goodThreeStarsFX", 1f);
            game.slideFX = Scene.Clip("slideFX", 2f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.gameCamera = Scene.Add("gameCamera", root.transform).AddComponent<Camera>();
            game.gameCamera.transform.position = new Vector3(0f, 0f, -10f);

            // The four lane lines, left to right, lean gently towards the top of the run.
            game.background = Scene.Add("background", root.transform);
            Scene.Sprite(game.background, "partie", 14f, 10.8f);
            float[] lineX = { -4.8f, -1.6f, 1.6f, 4.8f };
            float[] lean = { -0.16f, -0.05f, 0.05f, 0.16f };
            game.backgroundLines = new GameObject[4];
            game.separatorDirections = new Vector2[4];
            for (int i = 0; i < 4; i++) {
                game.backgroundLines[i] = Scene.Add("backgroundLines[" + i + "]", game.background.transform, lineX[i]);
                Scene.Sprite(game.backgroundLines[i], "linie_banda", 0.08f, 6f);
                game.separatorDirections[i] = new Vector2(lean[i], -1f);
            }
            game.sideElements = new GameObject[2];
            game.sidePathStarts = new Transform[2];
            game.sidePathEnds = new Transform[2];
            for (int side = 0; side < 2; side++) {
                float x = side == 0 ? -8.2f : 8.2f;
                game.sideElements[side] = Scene.Add("sideElements[" + side + "]", root.transform, x, 2f);
                Scene.Sprite(game.sideElements[side], "brad", 1.2f, 2.4f);
                game.sidePathStarts[side] = Scene.Add("sidePathStarts[" + side + "]", root.transform, x, 7f).transform;
                game.sidePathEnds[side] = Scene.Add("sidePathEnds[" + side + "]", root.transform, x, -7f).transform;
            }

            // The hedgehog on its sled, with its two turn poses and the three sled marks it leaves.
            GameObject arici = Scene.Add("ariciAnimator", root.transform, 0f, -3.2f);
            Scene.Sprite(arici, "arici_sanie", 1.4f, 1.2f);
            game.ariciAnimator = Scene.Animator(arici, 0.8f, "arici_idle", "arici_happy", "Arici_lovire");
            game.ariciLeft = Scene.Add("ariciLeft", arici.transform);
            Scene.Sprite(game.ariciLeft, "arici_viraj_stanga", 1.4f, 1.2f);
            game.ariciRight = Scene.Add("ariciRight", arici.transform);
            Scene.Sprite(game.ariciRight, "arici_viraj_dreapta", 1.4f, 1.2f);
            string[] marks = { "urma_sanie", "urma_sanie_stanga", "urma_sanie_dreapta" };
            game.sledTrackSources = new SpriteRenderer[3];
            for (int i = 0; i < 3; i++) {
                game.sledTrackSources[i] = Scene.Sprite(Scene.Add("sledTrackSources[" + i + "]", arici.transform, 0f, -0.5f), marks[i], 0.6f, 0.15f);
            }

            GameObject combo = Scene.Add("comboStarsAnimator", root.transform, 0f, 1.5f);
            game.comboStarsAnimator = Scene.Animator(combo, 1f, "COMBO");
            Scene.Sprite(Scene.Add("combo", combo.transform), "text_combo", 3f, 1f);
            Scene.Sprite(Scene.Add("stea_combo", combo.transform, 0f, 1f), "stea_combo", 1f, 1f);

            // The bar fills from its left end; the stars marker rides at the end of the fill.
            Transform bar = Scene.Add("progressBar", root.transform, -3f, 4.3f).transform;
            Sprite blank = Scene.Blank("bara_plina", 6f, 0.4f);
            Sprite fill = Sprite.Create(blank.texture, blank.rect, new Vector2(0f, 0.5f), blank.pixelsPerUnit);
            fill.name = blank.name;
            game.progressBarFill = Scene.Add("progressBarFill", bar);
            Scene.Sprite(game.progressBarFill, fill);
            game.progressBarStars = Scene.Add("progressBarStars", bar);
            Scene.Sprite(game.progressBarStars, "stele_bara", 0.8f, 0.8f);
            game.progressBarSmallStar = Scene.Add("progressBarSmallStar", bar, 0.3f, 0.3f).transform;
            Scene.Sprite(game.progressBarSmallStar.gameObject, "stea_mica", 0.3f, 0.3f);

            game.arrowButtonPrefab = Scene.Add("arrowButtonPrefab", prefabs);
            Scene.Sprite(game.arrowButtonPrefab, "sageata", 1.2f, 1.2f);
            game.steaPrefab = Scene.Add("steaPrefab", prefabs);
            Scene.Sprite(game.steaPrefab, "stea", 0.8f, 0.8f);
            // The script counts the bundle's three stars before any copy is made. A prefab asset is a hierarchy
            // of its own and counts as active, so this one waits under an active holder that show does not list.
            GameObject asset = new GameObject("prefab");
            asset.hideFlags = HideFlags.HideInHierarchy;
            game.treiStelePrefab = Scene.Add("treiStelePrefab", asset.transform);
            for (int i = 0; i < 3; i++) {
                Scene.Sprite(Scene.Add("stea" + i, game.treiStelePrefab.transform, 0.5f * (i - 1), i == 1 ? 0.4f : 0f), "stea", 0.7f, 0.7f);
            }
            game.badEelementsPrefab = Scene.Sequence("badEelementsPrefab", prefabs, new[] { "bolovan", "ciot", "om_de_zapada" }, 1.4f, 1.2f);
            root.SetActive(true);
            return game;
        }
    }
}
