/*
 * Builds the Cap3Game4 scene. It lays out the 30-cell grid with a light on each cell and the four
 * arrow buttons, each with a pressed overlay. It adds two OK buttons, relisten and reload, the
 * layered hole, and four views of the rabbit, all starting on cell 0. The step and direction voice
 * clips are kept in separate arrays.
 */
using EduUtils.Interface;
using UnityEngine;

namespace Player {

    /// <summary>Cap3Game4, the rabbit's route: a grid of 5 rows by 6 columns (grids, row 0 at the top); a
    /// voice says how many steps which way (the log line "cerinta: …"); the player steps with the four
    /// arrows (sageti: dreapta, stanga, sus, jos) or taps a neighbouring cell, then confirms with the green
    /// OK; after the last instruction of a route the dig button (lopata) digs out the carrot (morcov).</summary>
    internal static class Cap3Game4Scene {

        private static readonly string[] Arrows = { "sageata_dreapta", "sageata_stanga", "sageata_sus", "sageata_jos" };
        /// <summary>
        /// ArrowX and ArrowY pair with Arrows by index. They form a cross around (6.5, 0.5): right
        /// at 7.5, left at 5.5, up at y = 1.5 and down at y = -0.5.
        /// </summary>
        private static readonly float[] ArrowX = { 7.5f, 5.5f, 6.5f, 6.5f };
        private static readonly float[] ArrowY = { 0.5f, 0.5f, 1.5f, -0.5f };
        private static readonly string[] Hole = { "groapa", "pamant_sapat", "pamant", "gramada_pamant", "morcov", "groapa_gresit" };
        private static readonly string[] Steps = { "un_pas", "doi_pasi", "trei_pasi" };
        private static readonly string[] Directions = { "la_dreapta", "la_stanga", "in_sus", "in_jos" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap3Game4");
            Cap3Game4Script game = root.AddComponent<Cap3Game4Script>();
            Transform prefabs = Scene.Prefabs();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.moveFX = Scene.Clip("moveFX", 0.2f);
            game.clickFX = Scene.Clip("clickFX", 0.2f);
            game.sapatFX = Scene.Clip("sapatFX", 0.6f);
            // stepVoiceFX[k] and directionVoiceFX[d] follow the order of Steps and Directions.
            // Directions has the same order as the arrows.
            game.stepVoiceFX = System.Array.ConvertAll(Steps, name => Scene.Clip(name, 0.6f));
            game.directionVoiceFX = System.Array.ConvertAll(Directions, name => Scene.Clip(name, 0.6f));
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.morcovDispareEffectPrefab = Scene.Effect("morcovDispareEffectPrefab", prefabs, 0.5f);
            game.historyArrowSprite = Scene.Blank("sageata_pas", 0.5f, 0.5f);
            game.grids = new GameObject[30];
            game.gridLights = new GameObject[30];
            for (int i = 0; i < 30; i++) {
                // Cell i is in column i % 6 and row i / 6, at x = -4 + 1.5 * column and y = 3 -
                // 1.5 * row. For example, i = 7 gives (-2.5, 1.5), and i = 29 gives (3.5, -4.5).
                game.grids[i] = Scene.Add("grids[" + i + "]", root.transform, -4f + 1.5f * (i % 6), 3f - 1.5f * (i / 6));
                Scene.Sprite(game.grids[i], "zapada", 1.4f, 1.4f);
                // The light is a child of its cell and has the same size, so it sits exactly over
                // it.
                game.gridLights[i] = Scene.Add("gridLights[" + i + "]", game.grids[i].transform);
                Scene.Sprite(game.gridLights[i], "lumina", 1.4f, 1.4f);
            }
            game.arrows = new GameObject[4];
            GameObject[] effects = new GameObject[4];
            for (int i = 0; i < 4; i++) {
                game.arrows[i] = Scene.Button("arrows[" + i + "]", root.transform, ArrowX[i], ArrowY[i], Arrows[i], 0.9f, 0.9f);
                effects[i] = Scene.Add("arrowClickEffects[" + i + "]", game.arrows[i].transform);
                Scene.Sprite(effects[i], "sageata_apasata", 0.9f, 0.9f);
            }
            Scene.Set(game, "arrowClickEffects", effects);
            game.okButtonVerde = Scene.Button("okButtonVerde", root.transform, 6.5f, -2f, "ok_verde", 1.2f, 1.2f);
            // Both OK buttons are placed at (6.5, -2). Clicking either path aims the pointer at
            // the same point.
            game.okButton = Scene.Button("okButton", root.transform, 6.5f, -2f, "lopata", 1.2f, 1.2f);
            game.relistenButton = Scene.Button("relistenButton", root.transform, -7.5f, 2.5f, "difuzor", 1f, 1f);
            game.reloadButton = Scene.Button("reloadButton", root.transform, -7.5f, 1f, "reincarca", 1f, 1f);
            // The hole sits at (-4, 2.8), just below the centre of cell 0.
            GameObject hole = Scene.Add("groapa", root.transform, -4f, 2.8f);
            game.groapaElements = new GameObject[Hole.Length];
            for (int i = 0; i < Hole.Length; i++) {
                game.groapaElements[i] = Scene.Add("groapaElements[" + i + "]", hole.transform);
                // Only element 4 (morcov) is 1.2 tall. The other layers are 0.6 tall.
                Scene.Sprite(game.groapaElements[i], Hole[i], 1.2f, i == 4 ? 1.2f : 0.6f);
            }
            game.rabbitFront = Rabbit(root.transform, "rabbitFront", "iepure_fata", "Rabbit_front_walk", "Rabbit_front_dig");
            game.rabbitLeft = Rabbit(root.transform, "rabbitLeft", "iepure_stanga", "Rabbit_left_walk");
            game.rabbitRight = Rabbit(root.transform, "rabbitRight", "iepure_dreapta", "Rabbit_left_walk");
            game.rabbitBack = Rabbit(root.transform, "rabbitBack", "iepure_spate", "Rabbit_back_walk");
            root.SetActive(true);
            return game;
        }

        /// <summary>One view of the rabbit, standing on the first cell, with its clips of 0.76 s.</summary>
        private static Animator Rabbit(Transform parent, string name, string sprite, params string[] states) {
            // Every view starts at (-4, 3), the centre of cell 0. All its listed states use one
            // clip length.
            GameObject rabbit = Scene.Add(name, parent, -4f, 3f);
            Scene.Sprite(rabbit, sprite, 1f, 1.2f);
            return Scene.Animator(rabbit, 0.76f, states);
        }
    }
}
