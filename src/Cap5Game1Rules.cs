/*
 * Builds the seven rounds of the equipment game from one Random. Each round gets a distinct slot
 * 0–6, the equipment kind that slot maps to, a correct card index and, for four cards, a color, a
 * sign, a sign scale and an angle. Slot order, correct indices and sign sets are shuffled once,
 * while colors and distractor signs are reshuffled for every round. Kinds 0, 2 and 3 each keep one
 * color for the whole game.
 */
using System;

internal static class Cap5Game1Rules
{
    internal static Round[] Build(Random random)
    {
        int[] slots = { 0, 1, 2, 3, 4, 5, 6 };
        // Kind is looked up by slot, not by round: slot 0 is kind 1, slots 1–2 kind 2, slots 3–4
        // kind 3, slots 5–6 kind 0.
        int[] kinds = { 1, 2, 2, 3, 3, 0, 0 };
        // Card indices 0–3 spread over seven rounds, so after the shuffle each card position is
        // correct in one or two rounds.
        int[] correct = { 0, 1, 2, 3, 0, 1, 2 };
        // Each set of six signs serves one or two rounds; the correct card takes set*6 plus 0–5,
        // giving signs 0–23.
        int[] signSets = { 0, 1, 2, 3, 0, 1, 2 };
        Shuffle(slots, random);
        Shuffle(correct, random);
        Shuffle(signSets, random);

        // Indexed by kind and fixed for all rounds of that kind; kind 1 holds -1 and keeps
        // whatever color the shuffle gives its correct card.
        int[] selectedColors = { random.Next(5), -1, random.Next(5), random.Next(5) };
        Round[] rounds = new Round[7];
        for (int i = 0; i < 7; i++)
        {
            int[] colors = { 0, 1, 2, 3, 4 };
            int[] distractors = new int[22];
            for (int index = 0; index < distractors.Length; index++)
                distractors[index] = index;
            Shuffle(colors, random);
            Shuffle(distractors, random);
            Round round = new Round
            {
                Slot = slots[i],
                Kind = kinds[slots[i]],
                Correct = correct[i],
                Colors = new int[4],
                Signs = new int[4],
                SignScales = new float[4],
                SignAngles = new float[4]
            };
            // Each indicator card can collect only one color sprite, so pin
            // this fixed slot's required color to the card that scores it.
            if (selectedColors[round.Kind] >= 0)
            {
                // Example: colors {3,0,4,1,2}, required color 2, Correct 1 swaps indices 4 and 1
                // into {3,2,4,1,0}, so even the fifth color, which is otherwise never shown, can
                // be brought onto the scoring card.
                int required = Array.IndexOf(colors, selectedColors[round.Kind]);
                int cardColor = colors[round.Correct];
                colors[round.Correct] = colors[required];
                colors[required] = cardColor;
            }
            int distractor = 0;
            for (int card = 0; card < 4; card++)
            {
                round.Colors[card] = colors[card];
                // Distractor cards take consecutive entries of the shuffled 0–21 list, so the
                // three distractor signs in a round differ from each other.
                round.Signs[card] = card == round.Correct ? signSets[i] * 6 + random.Next(6)
                    : distractors[distractor++];
                // Random scale between 0.85 and 1.0.
                round.SignScales[card] = 0.85f + (float)random.NextDouble() * 0.15f;
                round.SignAngles[card] = 0f;
            }
            rounds[i] = round;
        }
        return rounds;
    }

    private static void Shuffle(int[] values, Random random)
    {
        for (int index = values.Length - 1; index > 0; index--)
        {
            int other = random.Next(index + 1);
            int temp = values[index];
            values[index] = values[other];
            values[other] = temp;
        }
    }

    internal sealed class Round
    {
        internal int Slot;
        internal int Kind;
        internal int Correct;
        internal int[] Colors;
        internal int[] Signs;
        internal float[] SignScales;
        internal float[] SignAngles;
    }
}
