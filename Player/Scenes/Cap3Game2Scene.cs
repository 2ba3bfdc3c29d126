using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap3Game2, the squirrel (veverita) follows the tracks: 17 animal tracks (urmeDeAnimale) on
    /// the snow, each with a sign (semneDeAnimale) showing a letter (litere) or a symbol (simboluri), and two
    /// tracks on stones in the river (urmeRau). In each section the player picks every track whose sign
    /// shows a letter, then OK; the camera pans to the next section.</summary>
    internal static class Cap3Game2Scene {

        private static readonly string[] Variants = { "urme1", "urme2", "urme3", "urme4" };
        private static readonly string[] Letters = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O" };
        private static readonly string[] Symbols = { "stea", "inima", "cerc", "triunghi", "patrat", "romb", "luna", "nor", "fulg", "soare", "cruce", "sageata", "spirala" };
        // Land tracks by section (7, 2, 5, 3), then the two river tracks, each at least 17.1 so the
        // river section fits the camera.
        private static readonly float[] TrackX = { -6f, -4f, -2f, 0f, 2f, 4f, 7.5f, 9.5f, 11.5f, 26f, 27.5f, 29f, 30.5f, 32f, 36f, 38f, 40f, 17.5f, 19.5f };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap3Game2");
            Transform prefabs = Scene.Prefabs();
            Cap3Game2Script game = root.AddComponent<Cap3Game2Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.snowStepFX = Scene.Clip("snowStepFX", 0.2f);
            game.jumpFX = Scene.Clip("jumpFX", 0.4f);
            game.pickupFX = Scene.Clip("pickupFX", 0.4f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.heartsEffectPrefab = Scene.Effect("heartsEffectPrefab", prefabs, 0.8f);
            game.sceneCamera = Scene.Add("sceneCamera", root.transform).transform;
            game.sceneCamera.position = new Vector3(0f, 0f, -10f);
            game.sceneCamera.gameObject.AddComponent<Camera>();
            game.okButton = Scene.Button("okButton", game.sceneCamera, 7.8f, -3.9f, "bifa", 1f, 1f);
            game.closeButtonTransform = Scene.Add("closeButtonTransform", root.transform, 8.3f, 4.5f).transform;
            Scene.Sprite(game.closeButtonTransform.gameObject, "inchide", 0.6f, 0.6f);
            game.endBackground = Scene.Sprite(Scene.Add("endBackground", root.transform, 40f, 0f), "fundalFinal", 20f, 10f);
            game.umbraVeveritaPrefab = Scene.Add("umbraVeveritaPrefab", root.transform, -7f, 0f);
            Scene.Sprite(game.umbraVeveritaPrefab, "umbraVeverita", 0.3f, 0.15f);
            GameObject squirrel = Scene.Add("veveritaAnimator", root.transform, -7f, 0f);
            game.veveritaAnimator = Scene.Animator(squirrel, 1f, "alunita_idle", "alunita_wait", "alunita_sad", "veverita_happy", "alunita_happy2", "alunita_walk", "alunita_jump");
            game.leftFoot = Scene.Sprite(Scene.Add("leftFoot", squirrel.transform, -0.2f, 0.1f), "picior", 0.2f, 0.2f);
            game.rightFoot = Scene.Sprite(Scene.Add("rightFoot", squirrel.transform, 0.2f, 0.1f), "picior", 0.2f, 0.2f);
            game.singleTreePrefab = Scene.Add("singleTreePrefab", prefabs);
            Scene.Sprite(game.singleTreePrefab, "brad", 1.5f, 3f);
            game.multipleTreesPrefab = Scene.Add("multipleTreesPrefab", prefabs);
            for (int i = 0; i < 3; i++) {
                Scene.Sprite(Scene.Add("brad", game.multipleTreesPrefab.transform, i - 1f), "brad", 1.5f, 3f);
            }
            game.trackShadowTemplate = Scene.Sprite(Scene.Add("trackShadowTemplate", root.transform), "umbraUrma", 1f, 0.6f);
            game.urmeDeAnimale = new ObjectSequence[17];
            game.semneDeAnimale = new ObjectSequence[17];
            for (int i = 0; i < 17; i++) {
                game.urmeDeAnimale[i] = Scene.Sequence("urmeDeAnimale[" + i + "]", root.transform, Variants, 1f, 0.6f, TrackX[i]);
                game.semneDeAnimale[i] = Sign("semneDeAnimale[" + i + "]", root.transform, TrackX[i]);
            }
            game.urmeRau = new ObjectSequence[2];
            for (int i = 0; i < 2; i++) {
                game.urmeRau[i] = Scene.Sequence("urmeRau[" + i + "]", root.transform, Variants, 1f, 0.6f, TrackX[17 + i]);
            }
            root.SetActive(true);
            return game;
        }

        /// <summary>A sign above a track: a clickable board whose first child shows a letter, its second a symbol.</summary>
        private static ObjectSequence Sign(string name, Transform parent, float x) {
            ObjectSequence sign = Scene.Add(name, parent, x, 1.3f).AddComponent<ObjectSequence>();
            sign.gameObject.AddComponent<BoxCollider2D>();
            sign.children = new[] {
                Scene.Sequence("litere", sign.transform, Letters, 0.8f, 0.8f).gameObject,
                Scene.Sequence("simboluri", sign.transform, Symbols, 0.8f, 0.8f).gameObject,
            };
            return sign;
        }
    }
}
