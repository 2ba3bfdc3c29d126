using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap5Game2, the snowflakes: Perla stands on the ice, tied by a rope (franghie) to Aricel on
    /// the shore. Three flakes (fulgi) pop in, each of one size (fulgiTypes: large, medium, small, which the
    /// script draws at 1, 0.8 and 0.6), all of one model (fulg); a voice asks for one size and the player
    /// taps that flake, which pulls Perla a sixth of the way ashore, over six rounds.</summary>
    internal static class Cap5Game2Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap5Game2");
            Cap5Game2Script game = root.AddComponent<Cap5Game2Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.sizeFX = new[] { Scene.Clip("fulgMic", 0.8f), Scene.Clip("fulgMijlociu", 0.8f), Scene.Clip("fulgMare", 0.8f) };
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            game.gameCamera = Scene.Add("gameCamera", root.transform).AddComponent<Camera>();
            game.gameCamera.transform.position = new Vector3(0f, 0f, -10f);

            GameObject perla = Scene.Add("perlaAnimator", root.transform, -6f, -1.5f);
            perla.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            Scene.Sprite(perla, "Perla", 4f, 9.8f);
            game.perlaAnimator = Scene.Animator(perla, 1f, "Perla_idle", "Perla_avanseaza", "Perla_gresit", "Perla_happy");
            game.perlaRopeAnchor = Scene.Add("perlaRopeAnchor", perla.transform, 1.6f, -1f).transform;
            GameObject aricel = Scene.Add("ariciAnimator", root.transform, 6f, -1.5f);
            aricel.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            Scene.Sprite(aricel, "Aricel", 4f, 6f);
            game.ariciAnimator = Scene.Animator(aricel, 1f, "Aricel_idle", "Aricel_trage", "Aricel_gresit");
            game.ariciRopeAnchor = Scene.Add("ariciRopeAnchor", aricel.transform, -1.6f, -1f).transform;
            game.ropeSprite = Scene.Sprite(Scene.Add("ropeSprite", root.transform, 0f, -2f), "franghie", 1f, 0.1f);

            game.relistenButton = Scene.Button("relistenButton", root.transform, 7.5f, 3.8f, "difuzor", 1f, 1f);
            game.efect = Scene.Add("efect", root.transform);
            Scene.Sprite(game.efect, "efect", 2.5f, 2.5f);
            Sprite[] models = new Sprite[8];
            for (int m = 0; m < 8; m++) {
                models[m] = Scene.Blank("fulg" + m, 2f, 2f);
            }
            game.fulgi = new ObjectSequence[3];
            game.fulgiTypes = new MultiDimensionalSpriteArray[3];
            for (int s = 0; s < 3; s++) {
                ObjectSequence flake = game.fulgi[s] = Scene.Add("fulgi[" + s + "]", root.transform, -3f + 3f * s, 2f).AddComponent<ObjectSequence>();
                flake.gameObject.AddComponent<CircleCollider2D>();
                flake.children = new GameObject[3];
                game.fulgiTypes[s] = new MultiDimensionalSpriteArray { elements = new ObjectSequence[3] };
                for (int t = 0; t < 3; t++) {
                    ObjectSequence type = Scene.Sequence("fulgiTypes[" + s + "][" + t + "]", flake.transform, models);
                    game.fulgiTypes[s].elements[t] = type;
                    flake.children[t] = type.gameObject;
                }
            }
            root.SetActive(true);
            return game;
        }
    }
}
