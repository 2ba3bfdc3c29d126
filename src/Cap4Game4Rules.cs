/*
 * Helpers for a piece-matching activity: they build the set of offered pieces, judge a pick,
 * choose a replacement piece and move horizontal positions back inside a span. All randomness
 * comes from the caller's Random.
 */
using System;
using System.Collections.Generic;

internal static class Cap4Game4Rules
{
    internal static bool Matches(int shelf, int target, int choice)
    {
        // On shelf 2, pieces 3 and 4 count as each other; on any other shelf only the target
        // matches.
        return choice == target || (shelf == 2 && (target == 3 || target == 4) &&
                                    (choice == 3 || choice == 4));
    }

    internal static int[] BuildChoices(int pieceCount, int target, Random random)
    {
        if (pieceCount < 3 || pieceCount > 6 || target < 0 || target >= pieceCount || random == null)
            throw new ArgumentOutOfRangeException();
        List<int> alternatives = new List<int>();
        for (int piece = 0; piece < pieceCount; piece++)
            if (piece != target)
                alternatives.Add(piece);
        Shuffle(alternatives, random);

        List<int> choices = new List<int> { target };
        // Offers min(4, pieceCount) pieces: with 6 pieces the target plus 3 random others, with 3
        // pieces the target plus both others; the second shuffle hides where the target sits.
        for (int index = 0; index < Math.Min(4, pieceCount) - 1; index++)
            choices.Add(alternatives[index]);
        Shuffle(choices, random);
        return choices.ToArray();
    }

    private static void Shuffle(List<int> values, Random random)
    {
        for (int index = values.Count - 1; index > 0; index--)
        {
            int other = random.Next(index + 1);
            int value = values[index];
            values[index] = values[other];
            values[other] = value;
        }
    }

    internal static float Wrap(float x, float left, float right)
    {
        if (!(x > right))
            return x;
        // Example: left 0, right 10, x 13 gives 3; any x up to right comes back unchanged.
        return left + (x - left) % (right - left);
    }

    internal static int ReplacementPiece(int pieceCount, int target, int[] retained, Random random)
    {
        // The target comes back whenever it is not displayed; otherwise a random piece that is not
        // in retained is used.
        if (Array.IndexOf(retained, target) < 0)
            return target;
        List<int> free = new List<int>();
        for (int piece = 0; piece < pieceCount; piece++)
            if (Array.IndexOf(retained, piece) < 0)
                free.Add(piece);
        return free[random.Next(free.Count)];
    }

    internal static float ReplacementEntry(float x, float left, float right)
    {
        if (!(x > left))
            return x;
        // Example: left 0, right 10, x 4 gives -6, one full span back.
        return x - (right - left);
    }
}
