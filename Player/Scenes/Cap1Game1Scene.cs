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
            game.toAsk = 4;
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.pageChangeFX = Scene.Clip("pageChangeFX", 0.8f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            game.boxHaine = new GameObject[4];
            game.haineIarnaSequence = new ObjectSequence[4];
            game.haineVaraSequence = new ObjectSequence[4];
            for (int i = 0; i < 4; i++) {
                GameObject box = Scene.Add("boxHaine[" + i + "]", root.transform, -4.5f + 3f * i, 0f);
                Scene.Sprite(box, "cutie", 2.5f, 2.5f);
                box.AddComponent<BoxCollider2D>();
                game.boxHaine[i] = box;
                game.haineIarnaSequence[i] = Sequence("haineIarnaSequence[" + i + "]", box.transform, Winter);
                game.haineVaraSequence[i] = Sequence("haineVaraSequence[" + i + "]", box.transform, Summer);
            }
            game.paginaAnimator = Scene.Add("paginaAnimator", root.transform).AddComponent<Animator>();
            game.paginaAnimator.runtimeAnimatorController = new RuntimeAnimatorController(Scene.Animation("page", 1f));
            root.SetActive(true);
            return game;
        }

        private static ObjectSequence Sequence(string name, Transform box, string[] items) {
            GameObject holder = Scene.Add(name, box);
            ObjectSequence sequence = holder.AddComponent<ObjectSequence>();
            sequence.children = new GameObject[items.Length];
            for (int i = 0; i < items.Length; i++) {
                sequence.children[i] = Scene.Add(items[i], holder.transform);
                Scene.Sprite(sequence.children[i], items[i], 2f, 2f);
            }
            return sequence;
        }
    }
}
