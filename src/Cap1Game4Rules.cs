/*
 * Generates rows of obstacles for a three-lane track and tests a moving point against a box. Build
 * steps y from firstY toward lastY. Each row keeps one free lane that drifts by at most one lane
 * per row, and one or two of the other lanes get kinds drawn from a shuffled bag. A row is pushed
 * later when kind simpleTypes needs rabbitSpacing in its lane. SweptHit clips the movement's 0–1
 * parameter range one axis at a time.
 */
using System;

internal static class Cap1Game4Rules
{
    internal sealed class Spawn
    {
        internal int Lane;
        internal int Kind;
        internal int Row;
        internal float Y;
    }

    internal static Spawn[] Build(
        System.Random random,
        float firstY,
        float lastY,
        float spacing,
        int simpleTypes,
        float rabbitSpacing = 0f)
    {
        if (spacing <= 0f || simpleTypes < 1) { throw new ArgumentException("Invalid forest obstacle configuration"); }
        var spawns = new System.Collections.Generic.List<Spawn>();
        int lane = 1;
        int pick = 0;
        int row = 0;
        // Holds kinds 0 to simpleTypes+1 and is reshuffled every bag.Length picks, so each kind
        // appears once per cycle; simpleTypes 3 gives five kinds.
        var bag = new int[simpleTypes + 2];
        // Holds the y of the last row that used each lane, for any kind; negative infinity means a
        // lane's first spawn is never delayed.
        var rabbitReady = new[] { float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity };
        for (int i = 0; i < bag.Length; i++) { bag[i] = i; }
        for (float y = firstY; y <= lastY; )
        {
            // The free lane moves by -1, 0 or +1 and is clamped to lanes 0 to 2.
            lane = Math.Max(0, Math.Min(2, lane + random.Next(-1, 2)));
            // Adding 1 or 2 modulo 3 always picks a lane other than the free one.
            int firstObstacle = (lane + 1 + random.Next(2)) % 3;
            // Lanes 0+1+2 sum to 3, so this is the remaining lane. For example, lane 1 with
            // firstObstacle 2 gives secondObstacle 0, so the free lane itself never gets a spawn.
            int secondObstacle = 3 - lane - firstObstacle;
            int pairCount = random.Next(1, 3);
            int inserted = spawns.Count;
            float rowY = y;
            for (int rowLane = 0; rowLane < pairCount; rowLane++)
            {
                if (pick % bag.Length == 0)
                {
                    // Fisher–Yates shuffle, run once at the start of each bag cycle.
                    for (int i = bag.Length - 1; i > 0; i--)
                    {
                        int other = random.Next(i + 1);
                        int value = bag[i]; bag[i] = bag[other]; bag[other] = value;
                    }
                }
                int spawnLane = rowLane == 0 ? firstObstacle : secondObstacle;
                int kind = bag[pick++ % bag.Length];
                if (kind == simpleTypes) { rowY = Math.Max(rowY, rabbitReady[spawnLane] + rabbitSpacing); }
                // Y is provisional until the whole row is known; the loop below overwrites it with
                // rowY.
                spawns.Add(new Spawn {
                    Lane = spawnLane,
                    Kind = kind,
                    Row = row,
                    Y = y,
                });
            }
            // A row delayed past lastY is dropped and generation stops.
            if (rowY > lastY)
            {
                spawns.RemoveRange(inserted, pairCount);
                break;
            }
            for (int i = inserted; i < spawns.Count; i++)
            {
                spawns[i].Y = rowY;
                rabbitReady[spawns[i].Lane] = rowY;
            }
            // The next row is spaced from the delayed y, not the planned one.
            y = rowY;
            y += spacing;
            row++;
        }
        return spawns.ToArray();
    }

    internal static bool SweptHit(
        float fromX,
        float fromY,
        float toX,
        float toY,
        float halfWidth,
        float halfHeight)
    {
        float enter = 0f;
        float exit = 1f;
        return CrossAxis(fromX, toX - fromX, halfWidth, ref enter, ref exit) &&
            CrossAxis(fromY, toY - fromY, halfHeight, ref enter, ref exit);
    }

    private static bool CrossAxis(
        float start,
        float delta,
        float halfSize,
        ref float enter,
        ref float exit)
    {
        // Near-zero motion on this axis hits only if the start already lies inside the box's
        // extent.
        if (Math.Abs(delta) < 0.000001f) { return Math.Abs(start) <= halfSize; }
        // For start -3, delta 4 and halfSize 1, first is 0.5 and second is 1, so contact is in
        // [0.5, 1].
        float first = (-halfSize - start) / delta, second = (halfSize - start) / delta;
        enter = Math.Max(enter, Math.Min(first, second));
        exit = Math.Min(exit, Math.Max(first, second));
        return enter <= exit;
    }
}
