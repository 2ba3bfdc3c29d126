/*
 * Builds the Cap4Game4 scene. There are four shelves, one for each piece count from 3 to 6, all
 * placed at one point. Each shelf has a row of piece buttons and a light over each slot. A belt
 * template sequence (cubBandaPrefab) mirrors those shelves, one child sequence per shelf with one
 * piece per slot, each piece copying its shelf button's sprite. So shelf index s and piece index p
 * mean the same piece in rafturi, cuburiRaft, luminiRaft, schitaDeRaft and the template. The root
 * is switched on last.
 */
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap4Game4, the shelf from the belt: a shelf (raft) of 3, 4, 5 or 6 pieces, one slot lit
    /// (lumina); pieces ride the belt (banda) and the player taps the one that fits the lit slot, over
    /// three shelves.</summary>
    internal static class Cap4Game4Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap4Game4");
            Transform prefabs = Scene.Prefabs();
            Cap4Game4Script game = root.AddComponent<Cap4Game4Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.clickFX = Scene.Clip("clickFX", 0.2f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", prefabs, 0.5f);
            game.reloadButton = Scene.Button("reloadButton", root.transform, 7f, 4.5f, "reincarca", 1f, 1f);
            game.banda = Scene.Add("banda", root.transform, 0f, -3f);
            Scene.Sprite(game.banda, "banda", 16f, 1.5f);
            // Shader.Find gives null for a shader name that is not in the build, so either of
            // these fields can be null.
            game.beltSurfaceShader = Shader.Find("suprafata benzii");
            game.outlineShader = Shader.Find("contur");
            game.rotiBanda = new Transform[2];
            for (int i = 0; i < 2; i++) {
                // x = -7.5 + 15i puts the two wheels at -7.5 and 7.5, at y -3.5, half a unit below
                // the belt's y of -3.
                game.rotiBanda[i] = Scene.Add("rotiBanda[" + i + "]", root.transform, -7.5f + 15f * i, -3.5f).transform;
                Scene.Sprite(game.rotiBanda[i].gameObject, "roata", 1f, 1f);
            }
            game.suportSchema = Scene.Add("suportSchema", root.transform, -5f, 1f).transform;
            Scene.Sprite(game.suportSchema.gameObject, "suport", 3f, 3.5f);
            // The sketches follow the same order as the shelves, so index s is the sketch for s +
            // 3 pieces, the same index as rafturi[s].
            game.schitaDeRaft = Scene.Sequence("schitaDeRaft", root.transform, new[] { "schita3", "schita4", "schita5", "schita6" }, 2.5f, 2.5f, -5f, 1.5f);

            // Each belt piece shows the very sprite of its shelf piece, under a sequence of shelves.
            ObjectSequence belt = Scene.Add("cubBandaPrefab", prefabs).AddComponent<ObjectSequence>();
            // The template has one child sequence per shelf. Picking child s and then piece p
            // gives the belt twin of cuburiRaft[s].elements[p].
            belt.children = new GameObject[4];
            game.rafturi = new GameObject[4];
            game.cuburiRaft = new MultiDimensionalGameObjectArray[4];
            game.luminiRaft = new MultiDimensionalGameObjectArray[4];
            for (int s = 0; s < 4; s++) {
                // Shelf s has s + 3 pieces, so s = 0 to 3 gives 3, 4, 5 and 6. Every shelf is
                // added at (1.5, 1.5), so they overlap.
                int count = s + 3;
                GameObject shelf = game.rafturi[s] = Scene.Add("rafturi[" + s + "]", root.transform, 1.5f, 1.5f);
                Scene.Sprite(shelf, "raft", 5f, 3f);
                ObjectSequence pieces = Scene.Add("raft[" + s + "]", belt.transform).AddComponent<ObjectSequence>();
                belt.children[s] = pieces.gameObject;
                pieces.children = new GameObject[count];
                game.cuburiRaft[s] = new MultiDimensionalGameObjectArray { elements = new GameObject[count] };
                game.luminiRaft[s] = new MultiDimensionalGameObjectArray { elements = new GameObject[count] };
                for (int p = 0; p < count; p++) {
                    string name = "[" + s + "][" + p + "]";
                    // This centres the row on the shelf with pieces 0.75 apart. For count 4, p = 0
                    // to 3 gives x -1.125, -0.375, 0.375 and 1.125.
                    float x = 0.75f * (p - (count - 1) * 0.5f);
                    // Light p takes the same x as piece p on the same shelf, so index p lights
                    // that piece's slot.
                    game.luminiRaft[s].elements[p] = Scene.Add("luminiRaft" + name, shelf.transform, x);
                    Scene.Sprite(game.luminiRaft[s].elements[p], "lumina", 0.7f, 0.7f);
                    // Sprite names start at piesa1, so piece p uses piesa(p + 1). The first piece
                    // of every shelf shares piesa1.
                    GameObject piece = game.cuburiRaft[s].elements[p] = Scene.Button("cuburiRaft" + name, shelf.transform, x, 0f, "piesa" + (p + 1), 0.6f, 0.6f);
                    pieces.children[p] = Scene.Add("piesa" + (p + 1), pieces.transform);
                    // The sprite is read back from the shelf button built on the line above, so
                    // this step has to come after it. The belt piece and its slot then share one
                    // sprite.
                    pieces.children[p].AddComponent<SpriteRenderer>().sprite = piece.GetComponent<SpriteRenderer>().sprite;
                    pieces.children[p].AddComponent<BoxCollider2D>();
                }
            }
            game.cubBandaPrefab = belt.gameObject;
            game.spuffEffectPrefab = Scene.Add("spuffEffectPrefab", prefabs).AddComponent<ParticleSystem>();
            game.spuffEffectPrefab.gameObject.AddComponent<ParticleSystemRenderer>();
            // The root is switched on after the script's fields are all filled.
            root.SetActive(true);
            return game;
        }
    }
}
