using System;
using System.Collections.Generic;
using UnityEngine;

internal static class Cap6Game2Rules
{
    /// <summary>
    /// Tracks a meter that starts at 0.1 and reaches 1 after target arrivals; callers Reserve
    /// before each Arrive, and Hit can drain it to failure.
    /// </summary>
    internal sealed class Progress
    {
        readonly float gain;
        internal int Count { get; private set; }
        internal int Pending { get; private set; }
        internal float Fraction { get; private set; }
        internal bool Failed { get; private set; }
        /// <summary>
        /// True once current progress plus every pending arrival would fill the meter, so Reserve
        /// stops handing out slots that could overshoot.
        /// </summary>
        internal bool FullyReserved => Failed || Fraction + Pending * gain >= 1f - 0.00001f;
        internal bool Complete => Fraction >= 1f;
        internal Progress(int target)
        {
            // With target 3, gain is 0.3, so arrivals take Fraction 0.1 to 0.4, 0.7, then 1.0; a
            // target of zero or less counts as 1.
            gain = 0.9f / Math.Max(1, target);
            Fraction = 0.1f;
        }
        internal bool Reserve()
        {
            if (FullyReserved) return false;
            Pending++;
            return true;
        }
        internal void Arrive()
        {
            // An arrival without a prior Reserve, or after the meter has finished, changes
            // nothing.
            if (Pending == 0 || Failed || Complete) return;
            Pending--;
            Count++;
            Fraction = Math.Min(1f, Fraction + gain);
            if (Fraction >= 1f - 0.00001f) Fraction = 1f;
        }
        internal bool Hit(float loss)
        {
            // Once complete, hits no longer lower the meter and report false.
            if (Failed || Complete) return Failed;
            Fraction = Math.Max(0f, Fraction - Math.Max(0f, loss));
            if (Fraction <= 0.00001f) { Fraction = 0f; Failed = true; }
            return Failed;
        }
    }

    /// <summary>
    /// Only equal stages 0 or 1 merge.
    /// </summary>
    internal static bool CanMerge(int first, int second) => first == second && first >= 0 && first < 2;

    internal static int SpawnStage(System.Random random)
    {
        // Stage 1 with 20% chance, otherwise stage 0.
        return random.NextDouble() < .2 ? 1 : 0;
    }

    internal static bool TryPlace(System.Random random, Rect area, float spacing, List<Vector2> reserved, out Vector2 result)
    {
        if (area.width <= 0 || area.height <= 0 || spacing <= 0)
        {
            result = Vector2.zero;
            return false;
        }
        // Up to 64 random tries, then a grid scan at spacing steps from the lower corner.
        for (int attempt = 0; attempt < 64; attempt++)
        {
            result = new Vector2(Mathf.Lerp(area.xMin, area.xMax, (float)random.NextDouble()), Mathf.Lerp(area.yMin, area.yMax, (float)random.NextDouble()));
            if (IsFree(result, spacing, reserved)) return true;
        }
        for (float y = area.yMin; y <= area.yMax; y += spacing)
            for (float x = area.xMin; x <= area.xMax; x += spacing)
            {
                result = new Vector2(x, y);
                if (IsFree(result, spacing, reserved)) return true;
            }
        result = Vector2.zero;
        return false;
    }

    static bool IsFree(Vector2 point, float spacing, List<Vector2> reserved)
    {
        foreach (var previous in reserved)
            if (Vector2.Distance(point, previous) < spacing) return false;
        return true;
    }

    internal static Vector3 Arc(Vector3 start, Vector3 control, Vector3 end, float t)
    {
        float inverse = 1f - t;
        // Quadratic Bezier: t 0 gives start, t 1 gives end, and control bends the path.
        return inverse * inverse * start + 2f * inverse * t * control + t * t * end;
    }
}
