/*
 * Holds the phone game's pure rules: judging an answer, limiting digit entry, checking image index
 * pools and dealing five shuffled rounds. Build assumes at least three emergency and two ordinary
 * indices, which ValidPools checks.
 */
using System;
using System.Collections.Generic;

internal static class Cap5Game3Rules {
	internal sealed class Round {
		public int ImageIndex;
		public bool Emergency;
	} // Round

	/// <summary>
	/// A call is right only on an emergency round with exactly "112" entered; on other rounds
	/// hanging up is right whatever was typed.
	/// </summary>
	internal static bool IsCorrect (bool emergency, string number, bool calling) { return emergency ? calling && number == "112" : !calling; }
	/// <summary>
	/// Digits outside 1 to 9 and any fourth digit are ignored; e.g. "11" plus 2 gives "112", and
	/// "112" plus 5 stays "112".
	/// </summary>
	internal static string AppendDigit (string number, int digit) { return digit >= 1 && digit <= 9 && number.Length < 3 ? number + digit : number; }
	internal static bool ValidPools (int[] emergencies, int[] ordinary, int imageCount) {
		if (emergencies == null || emergencies.Length < 3 || ordinary == null || ordinary.Length < 2) return false;
		HashSet<int> used = new HashSet<int>();
		// One shared set means a repeated index, within a pool or across both, fails validation,
		// as does any index outside 0 to imageCount-1.
		foreach (int index in emergencies) if (index < 0 || index >= imageCount || !used.Add(index)) return false;
		foreach (int index in ordinary) if (index < 0 || index >= imageCount || !used.Add(index)) return false;
		return true;
	} // ValidPools
	internal static Round[] Build (int[] emergencies, int[] ordinary, Random random) {
		// Cloning keeps the caller's arrays from being reordered.
		int[] emergency = (int[])emergencies.Clone(), normal = (int[])ordinary.Clone();
		Shuffle(emergency, random); Shuffle(normal, random);
		Round[] rounds = new Round[5];
		for (int i = 0; i < 3; i++) rounds[i] = new Round { ImageIndex = emergency[i], Emergency = true };
		for (int i = 3; i < rounds.Length; i++) rounds[i] = new Round { ImageIndex = normal[i - 3], Emergency = false };
		// Rounds 0-2 are emergencies and 3-4 ordinary until this final shuffle mixes their order.
		Shuffle(rounds, random);
		return rounds;
	} // Build
	private static void Shuffle<T> (T[] values, Random random) {
		for (int i = values.Length - 1; i > 0; i--) {
			int j = random.Next(i + 1); T t = values[i]; values[i] = values[j]; values[j] = t;
		}
	} // Shuffle
} // Cap5Game3Rules
