/*
 * Builds the rounds of a three-choice game from a Random the caller supplies, so the same seed
 * gives the same rounds. Each round gets a different correct type, two other types as distractors
 * in shuffled order, a background different from the previous round's, and a mirror flag that is
 * set for floor(count/2) of the rounds.
 */
using System;
using System.Collections.Generic;

/// <summary>Selecție deterministă pentru variantele cap4game2.</summary>
internal static class Cap4Game2Rounds {
    internal sealed class Round {
        internal int Type;
        internal int Correct;
        internal int Background;
        internal bool Mirrored;
        internal int[] Options;
    }

    internal static Round[] Build(Random random, int count, int typeCount, int backgrounds) {
        // count may not exceed typeCount because each round takes its own entry of the shuffled
        // types. At least three types are needed so that two distractors exist.
        if (count < 1 || count > typeCount || typeCount < 3 || backgrounds < 1) {
            throw new ArgumentException("Configurație invalidă pentru turele cap4game2.");
        }
        List<int> types = new List<int>();
        for (int i = 0; i < typeCount; i++) {
            types.Add(i);
        }
        Shuffle(types, random);

        // Alternating 0 and 1 values are shuffled. With count 5 this gives two mirrored rounds and
        // three plain ones.
        List<int> mirrors = new List<int>();
        for (int i = 0; i < count; i++) {
            mirrors.Add(i % 2);
        }
        Shuffle(mirrors, random);

        Round[] rounds = new Round[count];
        int lastBackground = -1;
        for (int i = 0; i < count; i++) {
            List<int> distractors = new List<int>();
            for (int j = 0; j < typeCount; j++) {
                if (j != types[i]) {
                    distractors.Add(j);
                }
            }
            Shuffle(distractors, random);
            List<int> options = new List<int> { types[i], distractors[0], distractors[1] };
            Shuffle(options, random);

            // Adding 1..backgrounds-1 modulo backgrounds always moves off the previous value. With
            // 3 backgrounds and a repeat of 2, the result is 0 or 1.
            int background = random.Next(backgrounds);
            if (backgrounds > 1 && background == lastBackground) {
                background = (background + random.Next(1, backgrounds)) % backgrounds;
            }
            rounds[i] = new Round {
                Type = types[i],
                Options = options.ToArray(),
                Correct = options.IndexOf(types[i]),
                Background = background,
                Mirrored = mirrors[i] == 1
            };
            lastBackground = background;
        }
        return rounds;
    }

    /// <summary>
    /// Fisher–Yates shuffle done in place.
    /// </summary>
    private static void Shuffle(List<int> values, Random random) {
        for (int i = values.Count - 1; i > 0; i--) {
            int other = random.Next(i + 1);
            int value = values[i];
            values[i] = values[other];
            values[other] = value;
        }
    }
}
