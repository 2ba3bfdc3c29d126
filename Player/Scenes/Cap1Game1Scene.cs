/*
 * Builds the Cap1Game1 scene. It creates the root and its script, fills in the script's lives,
 * sounds and effect, then lays out a row of four boxes that each hold one winter and one summer
 * item sequence, and activates the root last.
 */
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap1Game1, winter clothes: four boxes a page, each showing a winter item (iarna) or a
    /// summer one (vara); the player taps every winter item, over four pages.</summary>
    internal static class Cap1Game1Scene {

        private static readonly string[] Winter = { "caciula", "fular", "manusi", "geaca", "cizme", "pulover", "palton", "salopeta" };
        private static readonly string[] Summer = { "palarie", "sandale", "sort", "tricou", "rochie", "ochelari", "slapi", "sapca", "maieu", "fusta" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap1Game1");
            Cap1Game1Script game = root.AddComponent<Cap1Game1Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.pageChangeFX = Scene.Clip("pageChangeFX", 0.8f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            game.boxHaine = new GameObject[4];
            game.haineIarnaSequence = new ObjectSequence[4];
            game.haineVaraSequence = new ObjectSequence[4];
            for (int i = 0; i < 4; i++) {
                // x = -4.5 + 3i puts the boxes at -4.5, -1.5, 1.5 and 4.5. Both item sequences are
                // children of the box, so index i means the same box in all three arrays.
                GameObject box = Scene.Button("boxHaine[" + i + "]", root.transform, -4.5f + 3f * i, 0f, "cutie", 2.5f, 2.5f);
                game.boxHaine[i] = box;
                game.haineIarnaSequence[i] = Scene.Sequence("haineIarnaSequence[" + i + "]", box.transform, Winter, 2f, 2f);
                game.haineVaraSequence[i] = Scene.Sequence("haineVaraSequence[" + i + "]", box.transform, Summer, 2f, 2f);
            }
            game.paginaAnimator = Scene.Animator(Scene.Add("paginaAnimator", root.transform), 1f, "page");
            // Activation comes only after every field the script reads has been assigned.
            root.SetActive(true);
            return game;
        }
    }
}
