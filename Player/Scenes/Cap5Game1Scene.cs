/*
 * Builds the Cap5Game1 scene. Perla gets seven equipment slots, each holding one renderer for each
 * of the five colours. There are four boxes, each with a light, and a nest of sequences inside
 * each box. Which element kind shows is chosen by elements[i], its colour by
 * elementColors[i].elements[k], and its sign by elementSigns[i].elements[k]. In that last
 * sequence, child 0 holds the right signs and child 1 the wrong ones. The root is switched on
 * last.
 */
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap5Game1, Perla's protective equipment: four boxes a round, each an element (kind) in a
    /// colour (culoare) with a sign (semn); one shows a right sign (semneCorecte), the others wrong ones
    /// (semneGresite). The player taps the right box and the element goes onto Perla, over seven rounds.</summary>
    internal static class Cap5Game1Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap5Game1");
            Cap5Game1Script game = root.AddComponent<Cap5Game1Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            GameObject perla = Scene.Add("perlaAnimator", root.transform, -5f, 0f);
            Scene.Sprite(perla, "Perla", 2f, 4f);
            game.perlaAnimator = Scene.Animator(perla, 1f, "idle", "sad", "happy", "happy2", "happy.final");
            game.perlaEquipment = new Cap5Game1Script.EquipmentSlot[7];
            for (int s = 0; s < 7; s++) {
                // The slots are stacked from y 1.5 downward in steps of 0.5, so slot 6 is at y
                // -1.5.
                GameObject slot = Scene.Add("perlaEquipment[" + s + "]", perla.transform, 0f, 1.5f - 0.5f * s);
                SpriteRenderer[] colors = new SpriteRenderer[5];
                // Each slot holds culoare0 to culoare4, one renderer per colour, indexed by the
                // colour number.
                for (int c = 0; c < 5; c++) {
                    colors[c] = Scene.Sprite(Scene.Add("culoare" + c, slot.transform), "culoare" + c, 0.8f, 0.5f);
                }
                game.perlaEquipment[s] = new Cap5Game1Script.EquipmentSlot { root = slot, colors = colors };
            }

            game.boxes = new GameObject[4];
            game.boxLights = new GameObject[4];
            game.elements = new ObjectSequence[4];
            game.elementColors = new MultiDimensionalSpriteArray[4];
            game.elementSigns = new MultiDimensionalSpriteArray[4];
            for (int i = 0; i < 4; i++) {
                // x = -1.5 + 2.5i puts the four boxes at -1.5, 1, 3.5 and 6, all at y 0.
                GameObject box = game.boxes[i] = Scene.Button("boxes[" + i + "]", root.transform, -1.5f + 2.5f * i, 0f, "cutie", 2f, 2f);
                game.boxLights[i] = Scene.Add("boxLights[" + i + "]", box.transform);
                Scene.Sprite(game.boxLights[i], "lumina", 2.2f, 2.2f);
                // The element sequence's child k is the colour sequence of kind k. elements[i] and
                // elementColors[i].elements[k] therefore point into the same objects.
                ObjectSequence element = game.elements[i] = Scene.Add("elements[" + i + "]", box.transform).AddComponent<ObjectSequence>();
                element.children = new GameObject[4];
                game.elementColors[i] = new MultiDimensionalSpriteArray { elements = new ObjectSequence[4] };
                game.elementSigns[i] = new MultiDimensionalSpriteArray { elements = new ObjectSequence[4] };
                for (int k = 0; k < 4; k++) {
                    string name = "[" + i + "][" + k + "]";
                    ObjectSequence colors = Scene.Sequence("elementColors" + name, element.transform, Names("culoare", 5), 1.5f, 1.5f);
                    game.elementColors[i].elements[k] = colors;
                    element.children[k] = colors.gameObject;
                    // Each kind's signs are a child of its colour sequence at (0.4, -0.4), so they
                    // show only when that kind does. Child 0 holds the 24 right signs and child 1
                    // the 22 wrong ones.
                    ObjectSequence signs = game.elementSigns[i].elements[k] = Scene.Add("elementSigns" + name, colors.transform, 0.4f, -0.4f).AddComponent<ObjectSequence>();
                    signs.children = new[] {
                        Scene.Sequence("semneCorecte", signs.transform, Names("semnCorect", 24), 0.6f, 0.6f).gameObject,
                        Scene.Sequence("semneGresite", signs.transform, Names("semnGresit", 22), 0.6f, 0.6f).gameObject
                    };
                }
            }
            // The root is switched on after every field is set.
            root.SetActive(true);
            return game;
        }

        /// <summary>prefix0, prefix1 … for that many children.</summary>
        private static string[] Names(string prefix, int count) {
            // A count of 0 gives an empty array. Names("culoare", 5) gives culoare0 to culoare4,
            // the same names the slot renderers use.
            string[] names = new string[count];
            for (int i = 0; i < count; i++) {
                names[i] = prefix + i;
            }
            return names;
        }
    }
}
