using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap6Game2, the faces that turn into stars: faces (emopjiPrefab copies, "Emoji in miscare")
    /// rise over the forest (padure); each shows its stage, sad (emoji_trist), smiling (emoji_zambitor) or
    /// happy (emoji_fericit). The player taps two faces of the same stage to merge them into the next; a
    /// happy face becomes a falling star that fills the bar, a wrong pair drains it; sparkles come and go.</summary>
    internal static class Cap6Game2Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap6Game2");
            Cap6Game2Script game = root.AddComponent<Cap6Game2Script>();
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.fallingStarFX = Scene.Clip("fallingStarFX", 1f);
            game.uniteFX = Scene.Clip("uniteFX", 0.5f);
            game.clickFX = Scene.Clip("clickFX", 0.2f);
            game.gameCamera = Scene.Add("gameCamera", root.transform).AddComponent<Camera>();
            game.gameCamera.transform.position = new Vector3(0f, 0f, -10f);
            game.padure = Scene.Sprite(Scene.Add("padure", root.transform, 0f, -4f), "padure", 17.8f, 2f);
            game.scenePreviews = new GameObject[0];
            Transform prefabs = Scene.Prefabs();
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.sparkleEffectPrefab = Scene.Add("sparkleEffectPrefab", prefabs).AddComponent<ParticleSystem>();
            game.steaAparePrefab = Scene.Add("steaAparePrefab", prefabs);
            Scene.Sprite(game.steaAparePrefab, "stea", 1f, 1f);
            game.steaCazatoarePrefab = Scene.Add("steaCazatoarePrefab", prefabs);
            Scene.Sprite(game.steaCazatoarePrefab, "stea_cazatoare", 0.8f, 0.8f);
            game.emopjiPrefab = Scene.Sequence("emopjiPrefab", prefabs, new[] { "emoji_trist", "emoji_zambitor", "emoji_fericit" }, 1.2f, 1.2f);
            game.emopjiPrefab.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 1.2f);
            root.SetActive(true);
            return game;
        }
    }
}
