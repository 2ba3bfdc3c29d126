using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap1Game4, Perla runs through the forest: the road scrolls down under her, stones, a rabbit
    /// (iepure) and a hedgehog (arici) come down three lanes, and the arrow keys steer her past them.</summary>
    internal static class Cap1Game4Scene {

        private static readonly string[] Stones = { "piatra_rotunda", "piatra_lata", "bolovan", "pietricele" };
        private static readonly string[] Forest = { "padure_jos", "padure_mijloc", "padure_sus" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap1Game4");
            Cap1Game4Script game = root.AddComponent<Cap1Game4Script>();
            Transform prefabs = Scene.Prefabs();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.poofEffectPrefab = Scene.Effect("poofEffectPrefab", prefabs, 0.5f);
            game.gameCamera = Scene.Add("gameCamera", root.transform).AddComponent<Camera>();
            game.gameCamera.transform.position = new Vector3(0f, 0f, -10f);
            // Three forest pieces the size of the view, stacked backgroundRepeats (3) times: about 80 units
            // of road, half a minute of running.
            game.background = Scene.Add("background", root.transform);
            game.backgroundParts = new GameObject[3];
            for (int i = 0; i < 3; i++) {
                game.backgroundParts[i] = Scene.Add("backgroundParts[" + i + "]", game.background.transform, 0f, 10.8f * i);
                Scene.Sprite(game.backgroundParts[i], Forest[i], 19.2f, 10.8f);
            }
            game.backgroundBlendShader = Shader.Find("backgroundBlendShader");
            GameObject perla = Scene.Button("perlaAnimator", root.transform, 0f, -3.2f, "Perla", 1.2f, 1.6f);
            game.perlaAnimator = Scene.Animator(perla, 0.8f, "Perla_idle", "Perla_walk", "Perla_run");
            game.arrowButtonPrefab = Scene.Add("arrowButtonPrefab", prefabs);
            Scene.Sprite(game.arrowButtonPrefab, "sageata", 1.2f, 1.2f);
            game.finishSnowPrefab = Scene.Add("finishSnowPrefab", prefabs).AddComponent<ParticleSystem>();
            game.finishSnowPrefab.gameObject.AddComponent<ParticleSystemRenderer>();
            // The stones are wider than 64% of a lane, so the script shrinks them; Perla fits the gap it leaves.
            game.stonePrefab = Scene.Sequence("stonePrefab", prefabs, Stones, 2f, 1.4f);
            game.stonePrefab.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2f, 1.4f);
            game.iepurePrefab = Scene.Button("iepurePrefab", prefabs, 0f, 0f, "iepure", 1.6f, 1.8f);
            game.ariciPrefab = Scene.Button("ariciPrefab", prefabs, 0f, 0f, "arici", 1.8f, 1.2f);
            game.obstacleSamples = new GameObject[3];
            string[] samples = { "piatra_rotunda", "iepure", "arici" };
            for (int i = 0; i < 3; i++) {
                game.obstacleSamples[i] = Scene.Add("obstacleSamples[" + i + "]", root.transform, -2f + 2f * i, 3f);
                Scene.Sprite(game.obstacleSamples[i], samples[i], 1.2f, 1.2f);
            }
            root.SetActive(true);
            return game;
        }
    }
}
