/*
 * Builds the Cap1Game3 scene. It creates the shared sounds, background, snow particles and
 * relisten button, then two level holders. Level fills each holder with a row of animals and
 * shadows and, below it, a row of boxes with frames and food. Both levels are built up front, and
 * the root is activated after the second.
 */
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap1Game3, which food each animal wants: a voice names an animal; the player taps it, then
    /// the box (cutie) showing its food; three animals and four boxes, then four animals and five boxes.
    /// Now and then snow (ninsoare) falls over the animals' background (fundal).</summary>
    internal static class Cap1Game3Scene {

        private static readonly string[] Animals = { "veverita", "vulpe", "caprioara", "arici", "iepure", "urs", "mistret" };
        private static readonly string[] Foods = { "ciuperci", "trifoi", "fructe", "iarba", "ghinde", "alune", "pesti" };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap1Game3");
            Cap1Game3Script game = root.AddComponent<Cap1Game3Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.cardTurnFX = Scene.Clip("cardTurnFX", 0.3f);
            // requestAudio[i] is the clip for Animals[i], in the same order.
            game.requestAudio = System.Array.ConvertAll(Animals, name => Scene.Clip(name, 2f));
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            Scene.Set(game, "animalsBackground", Scene.Sprite(Scene.Add("animalsBackground", root.transform), "fundal", 17.8f, 10f));
            game.snowParticleSystem = Scene.Add("snowParticleSystem", root.transform, 0f, 5f).AddComponent<ParticleSystem>();
            game.snowParticleSystem.gameObject.AddComponent<ParticleSystemRenderer>();
            game.relistenButton = Scene.Button("relistenButton", root.transform, -7.5f, 2.5f, "asculta", 1.2f, 1.2f);
            // The holders must exist before Level runs, because Level parents everything under
            // levels[level - 1].
            game.levels = new[] { Scene.Add("levels[0]", root.transform), Scene.Add("levels[1]", root.transform) };
            // Level 1 gets 3 animals and 4 boxes. Level 2 gets 4 animals and 5 boxes.
            Level(game, 1, 3, out game.level1Animals, out game.level1Boxes, out game.level1Foods, out game.level1BoxCadre);
            Level(game, 2, 4, out game.level2Animals, out game.level2Boxes, out game.level2Foods, out game.level2BoxCadre);
            root.SetActive(true);
            return game;
        }

        /// <summary>A level's animals with their shadows in a row, and below them one box more, each box
        /// with its four frames (face down, face up) and its food.</summary>
        private static void Level(Cap1Game3Script game, int level, int count, out ObjectSequence[] animals, out ObjectSequence[] boxes,
            out ObjectSequence[] foods, out MultiDimensionalSpriteArray[] cadre) {
            Transform parent = game.levels[level - 1].transform;
            string prefix = "level" + level;
            animals = new ObjectSequence[count];
            GameObject[] shadows = new GameObject[count];
            for (int i = 0; i < count; i++) {
                // Animals are centred on 0 and spaced three units apart. Count 3 gives x = -3, 0
                // and 3. Count 4 gives -4.5, -1.5, 1.5 and 4.5.
                float x = 3f * (i - (count - 1) * 0.5f);
                shadows[i] = Scene.Add(prefix + "Shadows[" + i + "]", parent, x, 0.4f);
                Scene.Sprite(shadows[i], "umbra", 2f, 0.5f);
                animals[i] = Scene.Sequence(prefix + "Animals[" + i + "]", parent, Animals, 2f, 2f, x, 1.8f);
                animals[i].gameObject.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            }
            Scene.Set(game, prefix + "Shadows", shadows);
            boxes = new ObjectSequence[count + 1];
            foods = new ObjectSequence[count + 1];
            cadre = new MultiDimensionalSpriteArray[count + 1];
            for (int i = 0; i <= count; i++) {
                // Boxes use count/2 rather than (count - 1)/2, so the extra box keeps the row
                // centred. Count 3 gives -4.5, -1.5, 1.5 and 4.5. Count 4 gives -6, -3, 0, 3 and
                // 6.
                GameObject box = Scene.Add(prefix + "Boxes[" + i + "]", parent, 3f * (i - count * 0.5f), -2.5f);
                box.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
                cadre[i] = new MultiDimensionalSpriteArray { elements = new ObjectSequence[4] };
                for (int k = 0; k < 4; k++) {
                    // Every box names its frames cadru[0] to cadru[3]. Their paths differ only by
                    // the parent box.
                    cadre[i].elements[k] = Scene.Sequence("cadru[" + k + "]", box.transform, new[] { "cadru spate", "cadru fata" }, 2f, 2f);
                }
                // The box's own sequence is added after its frames exist, so its children can be
                // gathered from cadre[i].
                boxes[i] = box.AddComponent<ObjectSequence>();
                boxes[i].children = System.Array.ConvertAll(cadre[i].elements, frame => frame.gameObject);
                // The food is created after the frames, so show lists it after them under the same
                // box.
                foods[i] = Scene.Sequence(prefix + "Foods[" + i + "]", box.transform, Foods, 1.4f, 1.4f);
            }
        }
    }
}
