/*
 * Builds the Cap1Game2 scene. It creates the lives, the voice clips for quantities and for items
 * in single and plural form, a row of six item boxes, the animated beaver, the basket with five
 * item slots, and three buttons. The root is activated once all of these are assigned.
 */
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap1Game2, the beaver's basket: the beaver (castor) asks for items, the player taps the
    /// six boxes to fill the five slots of the basket (cos), then OK; reload empties it, relisten repeats.</summary>
    internal static class Cap1Game2Scene {

        private static readonly string[] Items = { "aluna", "frunza", "scoarta", "con", "ghinda", "crenguta" };
        private static readonly string[] Quantities = { "doua", "trei", "patru", "cinci" };
        private static readonly string[] Single = { "o aluna de padure", "o frunza", "o bucata de scoarta", "un con", "o ghinda", "o crenguta" };
        private static readonly string[] Multiple = { "alune de padure", "frunze", "bucati de scoarta", "conuri", "ghinde", "crengute" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap1Game2");
            Cap1Game2Script game = root.AddComponent<Cap1Game2Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            // ConvertAll keeps order. So quantityAudio[k] is the clip for Quantities[k], and
            // singleItemAudio[i] and multipleItemsAudio[i] both name the item at Items[i].
            game.quantityAudio = System.Array.ConvertAll(Quantities, name => Scene.Clip(name, 0.6f));
            game.singleItemAudio = System.Array.ConvertAll(Single, name => Scene.Clip(name, 1f));
            game.multipleItemsAudio = System.Array.ConvertAll(Multiple, name => Scene.Clip(name, 0.9f));
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            game.boxes = new ObjectSequence[6];
            for (int i = 0; i < 6; i++) {
                // x = -3 + 1.9i places the boxes at -3, -1.1, 0.8, 2.7, 4.6 and 6.5 along y = 2.5.
                // Each box gets the cutie sprite and a collider, so a click aims at the collider's
                // centre.
                game.boxes[i] = Scene.Sequence("boxes[" + i + "]", root.transform, Items, 1.2f, 1.2f, -3f + 1.9f * i, 2.5f);
                Scene.Sprite(game.boxes[i].gameObject, "cutie", 1.6f, 1.6f);
                game.boxes[i].gameObject.AddComponent<BoxCollider2D>();
            }
            GameObject castor = Scene.Add("castorAnimator", root.transform, -6f, -1f);
            Scene.Sprite(castor, "castor", 3f, 4f);
            game.castorAnimator = Scene.Animator(castor, 1f, "castor_idle", "castor_idle1", "talk", "castor_look up", "castor_sad", "castor_happy");
            game.cos = Scene.Add("cos", root.transform, 1.5f, -2.5f);
            Scene.Sprite(game.cos, "cos", 4.5f, 2f);
            game.obiecteCos = new ObjectSequence[5];
            for (int i = 0; i < 5; i++) {
                // The slots are children of cos at x -1.6, -0.8, 0, 0.8 and 1.6. They move with
                // the basket and are listed under its path by show.
                game.obiecteCos[i] = Scene.Sequence("obiecteCos[" + i + "]", game.cos.transform, Items, 0.7f, 0.7f, -1.6f + 0.8f * i, 0.8f);
            }
            game.okButton = Scene.Button("okButton", root.transform, 7.5f, -3.5f, "ok", 1.5f, 1.5f);
            game.reloadButton = Scene.Button("reloadButton", root.transform, 7.5f, -1.5f, "reincarca", 1.5f, 1.5f);
            game.relistenButton = Scene.Button("relistenButton", root.transform, -6f, 2.5f, "asculta", 1.5f, 1.5f);
            root.SetActive(true);
            return game;
        }
    }
}
