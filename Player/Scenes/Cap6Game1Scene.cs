using EduUtils.Interface;
using UnityEngine;

namespace Player {

    /// <summary>Cap6Game1, the animals by size: seven of the nine animals (animale, smallest first; the
    /// wolf or the roe deer, the stag or the boar) stand shuffled in a row on the ground; the player taps
    /// two to swap them until they stand from the smallest to the largest, then the tick (okButton).</summary>
    internal static class Cap6Game1Scene {

        private static readonly string[] Animals = { "soarece", "arici", "iepure", "vulpe", "lup", "caprioara", "cerb", "mistret", "urs" };
        private static readonly int[] Places = { 0, 1, 2, 3, 4, 4, 5, 5, 6 };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap6Game1");
            Cap6Game1Script game = root.AddComponent<Cap6Game1Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.clickFX = Scene.Clip("clickFX", 0.2f);
            game.swapFX = Scene.Clip("swapFX", 0.4f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            // Each animal stands on the ground line at its place by size; alternates share a place.
            game.animale = new GameObject[9];
            for (int i = 0; i < 9; i++) {
                int rank = Places[i];
                float width = 1f + 0.15f * rank, height = 0.8f + 0.4f * rank;
                GameObject animal = Scene.Button("animale[" + i + "]", root.transform, -6f + 2f * rank, -3f + height / 2f, Animals[i], width, height);
                Scene.Animator(animal, 1f, Animals[i] + "_idle", Animals[i] + "_ok");
                game.animale[i] = animal;
            }
            game.okButton = Scene.Button("okButton", root.transform, 6.5f, 3.5f, "bifa", 1.2f, 1.2f);
            root.SetActive(true);
            return game;
        }
    }
}
