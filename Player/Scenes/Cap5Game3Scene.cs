/*
 * Builds the Cap5Game3 scene and returns its script with every field set. It adds a root holding a
 * Cap5Game3Script, then sounds and the good effect. It makes one 17-frame picture sequence and a
 * phone. The phone has three screen digits, each over a line, and a 3×3 keypad. Below the keypad
 * are call, erase and hang-up buttons, and call and hang-up each carry a light.
 */
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Visual;
using UnityEngine;

namespace Player {

    /// <summary>Cap5Game3, the emergency phone: a picture (imagini) slides in with the phone, an emergency
    /// (urgenta) or an ordinary moment (obisnuit). On an emergency the player dials 1-1-2 on the keys (tasta)
    /// and calls (suna); otherwise the player hangs up (inchide), over five pictures.</summary>
    internal static class Cap5Game3Scene {

        internal static MainGameScript Build() {
            GameObject root = Scene.Root("Cap5Game3");
            Cap5Game3Script game = root.AddComponent<Cap5Game3Script>();
            game.lifeHUD = Scene.Lives(root.transform, 3);
            game.goodFX = Scene.Clip("goodFX", 0.5f);
            game.badFX = Scene.Clip("badFX", 0.5f);
            game.ringFX = Scene.Clip("ringFX", 1.5f);
            game.buttonFX = Scene.Clip("buttonFX", 0.1f);
            game.goodEffectPrefab = Scene.Effect("goodEffectPrefab", Scene.Prefabs(), 0.5f);

            // Pictures 8..16 are emergencies and 0..5 and 7 ordinary, as the script's pools have them;
            // picture 6 is in neither pool.
            string[] pictures = new string[17];
            for (int i = 0; i < pictures.Length; i++) {
                // The index is appended, so each frame's sprite name matches its position: i=3
                // gives obisnuit3, i=6 imagine6, i=10 urgenta10.
                pictures[i] = (i >= 8 ? "urgenta" : i == 6 ? "imagine" : "obisnuit") + i;
            }
            // The 6×5 picture sits at x 3.5, to the right of the phone at x -4.
            game.imagini = Scene.Sequence("imagini", root.transform, pictures, 6f, 5f, 3.5f, 0f);

            GameObject phone = Scene.Add("telefonTransform", root.transform, -4f, -0.5f);
            Scene.Sprite(phone, "telefon", 3.5f, 7f);
            game.telefonTransform = phone.transform;
            game.numereEcran = new ObjectSequence[3];
            game.liniiTelefon = new GameObject[3];
            string[] digits = new string[9];
            // Frame d shows digit d+1, so the screen digits run 1 to 9 and have no zero.
            for (int d = 0; d < 9; d++) {
                digits[d] = "cifra" + (d + 1);
            }
            for (int i = 0; i < 3; i++) {
                // The slots sit 0.6 apart at x -0.6, 0 and 0.6, and each line is 0.45 below its
                // digit.
                game.numereEcran[i] = Scene.Sequence("numereEcran[" + i + "]", phone.transform, digits, 0.5f, 0.7f, -0.6f + 0.6f * i, 2.5f);
                game.liniiTelefon[i] = Scene.Add("liniiTelefon[" + i + "]", phone.transform, -0.6f + 0.6f * i, 2.05f);
                Scene.Sprite(game.liniiTelefon[i], "linie", 0.5f, 0.08f);
            }
            game.buttoaneTelefon = new GameObject[9];
            for (int k = 0; k < 9; k++) {
                // Key k goes in column k%3 and row k/3 and bears digit k+1. For example, k=4 lands
                // at (0, 0.1) and k=8 at (0.9, -0.9).
                game.buttoaneTelefon[k] = Scene.Button("buttoaneTelefon[" + k + "]", phone.transform, -0.9f + 0.9f * (k % 3), 1.1f - 1f * (k / 3), "tasta" + (k + 1), 0.8f, 0.8f);
            }
            // The bottom row is 1.2 below the last key row.
            game.sunaButton = Scene.Button("sunaButton", phone.transform, -0.9f, -2.1f, "suna", 0.8f, 0.8f);
            game.resetButton = Scene.Button("resetButton", phone.transform, 0f, -2.1f, "sterge", 0.8f, 0.8f);
            game.inchideButton = Scene.Button("inchideButton", phone.transform, 0.9f, -2.1f, "inchide", 0.8f, 0.8f);
            // The lights are children of their buttons, so they move with them.
            game.sunaLight = Scene.Add("sunaLight", game.sunaButton.transform);
            Scene.Sprite(game.sunaLight, "lumina", 1f, 1f);
            game.inchideLight = Scene.Add("inchideLight", game.inchideButton.transform);
            Scene.Sprite(game.inchideLight, "lumina", 1f, 1f);
            root.SetActive(true);
            return game;
        }
    }
}
