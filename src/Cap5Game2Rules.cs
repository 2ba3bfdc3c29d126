/*
 * Builds six random rounds: targets 0, 1 and 2 appear twice each in shuffled order, and each round
 * gets a distinct type and its own shuffled order of sizes 0 to 2.
 */
using System;

internal static class Cap5Game2Rules {
	internal sealed class Round {
		public int Target;
		public int Type;
		public int[] Sizes;
	} // Round

	internal static Round[] Build (Random random) {
		int[] targets = { 0, 0, 1, 1, 2, 2 };
		// Only the first six of the eight shuffled types are used, so two values are left out each
		// time.
		int[] types = { 0, 1, 2, 3, 4, 5, 6, 7 };
		Shuffle(targets, random); Shuffle(types, random);
		Round[] rounds = new Round[6];
		for (int i = 0; i < rounds.Length; i++) {
			int[] sizes = { 0, 1, 2 }; Shuffle(sizes, random);
			rounds[i] = new Round { Target = targets[i], Type = types[i], Sizes = sizes };
		}
		return rounds;
	} // Build

	private static void Shuffle (int[] values, Random random) {
		for (int i = values.Length - 1; i > 0; i--) {
			int j = random.Next(i + 1);
			int t = values[i]; values[i] = values[j]; values[j] = t;
		}
	} // Shuffle
} // Cap5Game2Rules
