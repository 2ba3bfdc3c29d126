using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap2Game2, match the shadow (umbra): a shadow of an animal or plant grows in, three picture
    /// buttons rise, and the player taps the picture that matches it; level 1 offers other groups,
    /// level 2 other animals of the same group. Plants (plante) come last and are asked in level 1 only.</summary>
    internal static class Cap2Game2Scene {

        private static readonly string[] Grupuri = { "mamifere", "pasari", "pesti", "insecte", "plante" };
        private static readonly string[][] Variante = {
            new[] { "urs", "vulpe", "iepure" },
            new[] { "barza", "vrabie", "bufnita" },
            new[] { "crap", "stiuca", "somn" },
            new[] { "fluture", "albina", "gandac" },
            new[] { "brad", "lalea" },
        };

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap2Game2");
            Cap2Game2Script game = root.AddComponent<Cap2Game2Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);
            game.buttons = new GameObject[3];
            game.animaleSiPlante = new ObjectSequence[3];
            game.elementeAnimaleSiPlante = new MultiDimensionalSpriteArray[3];
            for (int i = 0; i < 3; i++) {
                game.buttons[i] = Scene.Button("buttons[" + i + "]", root.transform, -4f + 4f * i, -2.8f, "buton", 2.2f, 2.2f);
                game.elementeAnimaleSiPlante[i] = new MultiDimensionalSpriteArray();
                game.animaleSiPlante[i] = Groups("animaleSiPlante[" + i + "]", game.buttons[i].transform, "", 1.8f, out game.elementeAnimaleSiPlante[i].elements);
            }
            game.animaleSiPlanteShadow = Groups("animaleSiPlanteShadow", root.transform, "umbra_", 3f, out game.elementeAnimaleSiPlanteShadow);
            game.animaleSiPlanteShadow.transform.localPosition = new Vector3(0f, 1.8f, 0f);
            root.SetActive(true);
            return game;
        }

        /// <summary>A sequence of the groups, each a sequence of its animals or plants, sprites prefixed.</summary>
        private static ObjectSequence Groups(string name, Transform parent, string prefix, float size, out ObjectSequence[] groups) {
            ObjectSequence sequence = Scene.Add(name, parent).AddComponent<ObjectSequence>();
            groups = new ObjectSequence[Grupuri.Length];
            sequence.children = new GameObject[Grupuri.Length];
            for (int g = 0; g < Grupuri.Length; g++) {
                groups[g] = Scene.Sequence(Grupuri[g], sequence.transform, System.Array.ConvertAll(Variante[g], v => prefix + v), size, size);
                sequence.children[g] = groups[g].gameObject;
            }
            return sequence;
        }
    }
}
