/*
 * Builds shuffled target counts 2 to 6 and a shuffled index order, both through one in-place
 * shuffle using the caller's Random, and scores answers by exact match or by hit count.
 */
using System;

internal static class Cap4Game1Rules
{
    internal static int[] BuildQuestions(Random random)
    {
        int[] items = { 2, 3, 4, 5, 6 };
        Shuffle(items, random);
        return items;
    }

    internal static int[] BuildPointOrder(Random random, int count)
    {
        // A negative count throws on allocation, while zero returns an empty array.
        int[] order = new int[count];
        for (int index = 0; index < count; index++) order[index] = index;
        Shuffle(order, random);
        return order;
    }

    internal static bool IsCorrect(int target, int hits)
    {
        return target == hits;
    }

    internal static float ScaredMark(int hits, float first, float second)
    {
        if (hits == 1) return first;
        // Zero hits scores 0, and any other count, including a negative one, scores second.
        return hits == 0 ? 0f : second;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place; Next(index + 1) allows other == index so every permutation is
    /// equally likely.
    /// </summary>
    private static void Shuffle(int[] items, Random random)
    {
        // The loop stops at index 1, since slot 0 could only swap with itself.
        for (int index = items.Length - 1; index > 0; index--)
        {
            int other = random.Next(index + 1);
            int temp = items[index];
            items[index] = items[other];
            items[other] = temp;
        }
    }
}
