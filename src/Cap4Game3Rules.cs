/*
 * Clamps a y value and builds two random sequences from a caller-supplied Random: an eight-entry
 * 0/1 row picked uniformly among qualifying rows, and a shuffled order of 0 to 3.
 */
using System;
using System.Collections.Generic;

internal static class Cap4Game3Rules
{
    internal static float ClampCastorY(float y)
    {
        // Values above -0.97 become -0.97, and lower values pass through unchanged.
        return Math.Min(y, -0.97f);
    }

    internal static int[] BuildDirections(Random random)
    {
        List<int[]> rows = new List<int[]>();
        // Bit col of bits gives column col, so 0b00001111 yields 1,1,1,1,0,0,0,0, which is
        // rejected because its run of four exceeds three.
        for (int bits = 0; bits < 256; bits++)
        {
            int[] candidate = new int[8];
            int rightCount = 0;
            int run = 0;
            int previous = -1;
            bool valid = true;
            for (int col = 0; col < candidate.Length; col++)
            {
                int direction = (bits >> col) & 1;
                candidate[col] = direction;
                rightCount += direction;
                run = direction == previous ? run + 1 : 1;
                previous = direction;
                if (run > 3)
                {
                    valid = false;
                }
            }
            if (valid && rightCount == 4)
            {
                rows.Add(candidate);
            }
        }
        return rows[random.Next(rows.Count)];
    }

    internal static int[] BuildHoleOrder(Random random)
    {
        int[] order = { 0, 1, 2, 3 };
        for (int i = order.Length - 1; i > 0; i--)
        {
            // j ranges over 0..i inclusive, giving a Fisher-Yates shuffle where every permutation
            // is equally likely.
            int j = random.Next(i + 1);
            int value = order[i];
            order[i] = order[j];
            order[j] = value;
        }
        return order;
    }
}
