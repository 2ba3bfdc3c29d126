/*
 * Builds six rounds whose Target values run from 5 to 10, each with an Initial value below its
 * Target, and returns them in a random order.
 */
using System;

internal static class Cap6Game3Rules
{
    public struct Round
    {
        public int Target;
        public int Initial;
    }

    public static Round[] BuildRounds(Random random)
    {
        var rounds = new Round[6];
        for (var i = 0; i < rounds.Length; i += 1) {
            // random.Next(1, 4) yields 1 to 3, so for i = 0 Initial is 2, 3 or 4.
            rounds[i] = new Round { Target = i + 5, Initial = i + 5 - random.Next(1, 4) };
        }

        for (var i = rounds.Length - 1; i > 0; i -= 1) {
            var j = random.Next(i + 1);
            var swap = rounds[i];
            rounds[i] = rounds[j];
            rounds[j] = swap;
        }

        return rounds;
    }
}
