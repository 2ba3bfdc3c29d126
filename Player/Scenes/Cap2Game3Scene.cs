/*
 * Builds the Cap2Game3 scene. It first makes 28 label sprites and the small, large and transparent
 * jar sprites. It then places eight small jars, each with a label on top, and four large jars,
 * each with a shadow, a collider and a label. Finally it adds the tick and reset buttons.
 */
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap2Game3, the jar pattern: a row of eight small jars (borcaneMici), the first five
    /// labelled in a repeating pattern, the last three empty places; the player fills the places from
    /// four large jars (borcaneMari), then taps the tick (okButton) or reset.</summary>
    internal static class Cap2Game3Scene {

        private static readonly string[] Jars = { "borcan_scund", "borcan_inalt", "borcan_lat", "borcan_rotund", "borcan_ingust" };
        private static readonly string[] Shapes = { "cerc", "triunghi", "inima", "patrat" };
        private static readonly string[] Colours = { "rosu", "portocaliu", "galben", "verde", "albastru", "indigo", "violet" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap2Game3");
            Cap2Game3Script game = root.AddComponent<Cap2Game3Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            Transform prefabs = Scene.Prefabs();
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            // Label frame = shape * 7 + colour; every label sequence lists these same 28 sprites.
            Sprite[] labels = new Sprite[Shapes.Length * Colours.Length];
            for (int i = 0; i < labels.Length; i++) {
                // For example, i = 10 gives shape 10 / 7 = 1 and colour 10 % 7 = 3, which is the
                // second shape with the fourth colour.
                labels[i] = Scene.Blank(Shapes[i / Colours.Length] + "_" + Colours[i % Colours.Length], 0.8f, 0.8f);
            }
            // The small, large and transparent sprites all follow the order of Jars, so one jar
            // index picks the same kind in all three.
            Sprite[] small = Sprites(Jars, "", 1.2f, 1.6f);
            Sprite[] large = Sprites(Jars, "", 2f, 2.6f);
            game.borcaneTransparentPrefab = Scene.Sequence("borcaneTransparentPrefab", prefabs, Sprites(Jars, "_transparent", 1.2f, 1.6f));
            game.borcaneMici = new ObjectSequence[8];
            game.formeMici = new ObjectSequence[8];
            for (int i = 0; i < 8; i++) {
                // Small jars sit 1.8 apart, from x = -7 to 5.6. Each jar shares its position with
                // its label, and only the large jars get colliders.
                float x = -7f + 1.8f * i;
                game.borcaneMici[i] = Scene.Sequence("borcaneMici[" + i + "]", root.transform, small, x, 1.8f);
                game.formeMici[i] = Scene.Sequence("formeMici[" + i + "]", root.transform, labels, x, 1.8f);
            }
            game.borcaneMari = new ObjectSequence[4];
            game.formeMari = new ObjectSequence[4];
            game.umbreBorcaneMari = new Transform[4];
            for (int i = 0; i < 4; i++) {
                // Large jars sit at x = -4.5, -1.5, 1.5 and 4.5 on y = -2.2, with a shadow below
                // at y = -3.6. Each collider matches the large jar's 2 by 2.6 sprite.
                float x = -4.5f + 3f * i;
                game.umbreBorcaneMari[i] = Scene.Add("umbreBorcaneMari[" + i + "]", root.transform, x, -3.6f).transform;
                Scene.Sprite(game.umbreBorcaneMari[i].gameObject, "umbra", 2f, 0.4f);
                game.borcaneMari[i] = Scene.Sequence("borcaneMari[" + i + "]", root.transform, large, x, -2.2f);
                game.borcaneMari[i].gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2.6f);
                game.formeMari[i] = Scene.Sequence("formeMari[" + i + "]", root.transform, labels, x, -2.2f);
            }
            game.okButton = Scene.Button("okButton", root.transform, 7.2f, -1.2f, "bifa", 1.2f, 1.2f);
            game.resetButton = Scene.Button("resetButton", root.transform, 7.2f, -3f, "reset", 1.2f, 1.2f);
            root.SetActive(true);
            return game;
        }

        private static Sprite[] Sprites(string[] names, string suffix, float width, float height) {
            // One blank sprite per name with the suffix appended, in the same order as the names.
            return System.Array.ConvertAll(names, name => Scene.Blank(name + suffix, width, height));
        }
    }
}
