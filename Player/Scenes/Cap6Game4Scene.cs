using EduUtils.GameUtil;
using EduUtils.Interface;
using UnityEngine;

namespace Player {

    /// <summary>Cap6Game4, honey for the jar: a match-three board of coloured tiles (grid) with a honey
    /// tile on it; the player taps two neighbouring tiles to swap them, lines of three pop, and honey
    /// that reaches the bottom row flies into the jar (borcan). A full jar wins.</summary>
    internal static class Cap6Game4Scene {

        private const int Rows = 6, Columns = 6;
        private static readonly string[] Colors = { "rosu", "albastru", "verde", "mov" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap6Game4");
            Transform prefabs = Scene.Prefabs();
            Cap6Game4Script game = root.AddComponent<Cap6Game4Script>();
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.popFX = Scene.Clip("popFX", 0.3f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.clickFX = Scene.Clip("clickFX", 0.2f);
            game.grid = Grid("grid", root.transform, 0f, true);
            // The spawn points, a board's height above it, where new tiles fall from.
            game.invisibleGrid = Grid("invisibleGrid", root.transform, Rows, false);
            game.coloredCells = new GameObject[4];
            game.spufs = new GameObject[4];
            for (int i = 0; i < 4; i++) {
                game.coloredCells[i] = Scene.Add("coloredCells[" + i + "]", prefabs);
                Scene.Sprite(game.coloredCells[i], Colors[i], 0.9f, 0.9f);
                game.spufs[i] = Scene.Add("spufs[" + i + "]", prefabs);
                for (int frame = 1; frame <= 3; frame++) {
                    Scene.Sprite(Scene.Add("spuf " + frame, game.spufs[i].transform), "spuf " + Colors[i] + " " + frame, 1f, 1f);
                }
            }
            game.magicCombo = Scene.Add("magicCombo", prefabs);
            Scene.Sprite(game.magicCombo, "linie magica", 0.3f, 1f);
            game.picaturiMiere = new[] { Scene.Add("picaturiMiere[0]", root.transform, -4.5f, -4f) };
            Scene.Sprite(game.picaturiMiere[0], "picatura de miere", 0.5f, 0.6f);

            GameObject jar = Scene.Add("borcan", root.transform, -5.5f, -1f);
            Scene.Sprite(jar, "borcan", 2.4f, 4f);
            game.jarInteriorRenderer = Scene.Sprite(Scene.Add("jarInteriorRenderer", jar.transform), "interiorul borcanului", 2f, 3.6f);
            game.growingMiereTransform = Scene.Add("growingMiereTransform", jar.transform, 0f, -1.7f).transform;
            Scene.Sprite(game.growingMiereTransform.gameObject, "miere", 1.9f, 1f);
            game.miereCapatTransform = Scene.Add("miereCapatTransform", jar.transform, 0f, -1.7f).transform;
            Scene.Sprite(game.miereCapatTransform.gameObject, "suprafata mierii", 1.9f, 0.2f);
            GameObject splash = Scene.Add("splashMiereAnimator", jar.transform, 0f, -1.5f);
            Scene.Sprite(splash, "stropi de miere", 1f, 0.5f);
            game.splashMiereAnimator = Scene.Animator(splash, 0.5f, "miere_splash");
            root.SetActive(true);
            return game;
        }

        /// <summary>A GridRep of Rows × Columns cells a unit apart, row 0 at the top, raised that many
        /// rows; the board's cells are blank squares that take taps.</summary>
        private static GridRep Grid(string name, Transform parent, float raised, bool board) {
            GridRep grid = Scene.Add(name, parent).AddComponent<GridRep>();
            grid.rows = Rows;
            grid.cols = Columns;
            grid.grid = new MultiDimensionalGameObjectArray[Rows];
            for (int row = 0; row < Rows; row++) {
                grid.grid[row] = new MultiDimensionalGameObjectArray { elements = new GameObject[Columns] };
                for (int col = 0; col < Columns; col++) {
                    string cell = name + "[" + row + "][" + col + "]";
                    float x = -1f + col, y = 2.5f - row + raised;
                    grid.grid[row].elements[col] = board ? Scene.Button(cell, grid.transform, x, y, "patrat", 1f, 1f) : Scene.Add(cell, grid.transform, x, y);
                }
            }
            return grid;
        }
    }
}
