using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap2Game1, count the snowballs: 3 to 9 snowballs (bulgari) roll onto a pile, the board (tabla)
    /// slides in with four shovels (lopeti) numbered with consecutive values, and the player taps the shovel
    /// whose number (numar) is the count; the bear (urs) reacts.</summary>
    internal static class Cap2Game1Scene {

        private static readonly string[] Lopeti = { "lopata_rosie", "lopata_albastra", "lopata_verde" };
        private static readonly string[] Numere = { "numar_1", "numar_2", "numar_3", "numar_4", "numar_5", "numar_6", "numar_7", "numar_8", "numar_9" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap2Game1");
            Cap2Game1Script game = root.AddComponent<Cap2Game1Script>();
            Transform prefabs = Scene.Prefabs();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.lopataFX = Scene.Clip("lopataFX", 0.3f);
            game.bulgariAsezatiFX = Scene.Clip("bulgariAsezatiFX", 0.6f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.lopataEffectPrefab = Scene.Effect("lopataEffectPrefab", prefabs, 0.3f);
            game.bulgarPrefab = Scene.Add("bulgarPrefab", prefabs, -9.5f, -0.9f);
            Scene.Sprite(game.bulgarPrefab, "bulgar", 0.8f, 0.8f);
            game.bulgarPrefab.AddComponent<CircleCollider2D>();
            game.bulgarPrefab.AddComponent<Rigidbody2D>();
            // Placed where it shows; the script hides it off the left edge at Start.
            game.tabla = Scene.Add("tabla", root.transform, -7.14f, 0f);
            Scene.Sprite(game.tabla, "tabla", 2.6f, 9f);
            game.lopeti = new ObjectSequence[4];
            game.numere = new ObjectSequence[4];
            for (int i = 0; i < 4; i++) {
                game.lopeti[i] = Scene.Sequence("lopeti[" + i + "]", game.tabla.transform, Lopeti, 1.2f, 1.8f, 0f, 3.3f - 2.2f * i);
                game.lopeti[i].gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.8f);
                game.numere[i] = Scene.Sequence("numere[" + i + "]", game.lopeti[i].transform, Numere, 0.5f, 0.5f, 0f, 0.4f);
            }
            game.lopataLovit = Scene.Sequence("lopataLovit", root.transform, Lopeti, 1.2f, 1.8f, 3f, -1f);
            game.ursAnimator = Scene.Animator(Scene.Add("ursAnimator", root.transform, 5.5f, -1.5f), 1.5f,
                "urs_idle", "urs_blik", "move_left-right", "urs_happy_jump", "urs_no", "urs_no1");
            root.SetActive(true);
            return game;
        }
    }
}
