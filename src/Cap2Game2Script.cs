/*
 * Runs a shadow-matching quiz in which each round shows one shadow and three buttons, and only one
 * button shows the picture that matches the shadow. Start checks the inspector data, builds
 * per-group lists of variants with distinct sprites, records each button's resting pose and
 * subscribes to clicks, then calls DoStart. DoStart picks the answer and distractors, and
 * RevealRound animates them in and enables clicks. AnswerFeedback then either greys out a wrong
 * button and costs a life, or reveals the shadow and starts the next round. Level 1 draws
 * distractors from other groups and level 2 from other variants of the same group, and finishing
 * both levels calls die(1).
 */
using System.Collections;
using System.Collections.Generic;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Events;
using EduUtils.Visual;
using EduUtils.Sound;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class Cap2Game2Script : MainGameScript
{
    /// <summary>
    /// Correct answers needed to finish each level. ValidateSetup limits it to 1 through group
    /// count minus 1, so the level 2 pool, which is one group smaller, never runs out.
    /// </summary>
    public int toAskPerLevel = 4;

    /// <summary>
    /// Distance below the resting position where buttons wait before sliding in and after sliding
    /// out.
    /// </summary>
    [SerializeField] private float buttonHiddenOffset = 10f;
    [SerializeField] private float entranceDuration = 0.45f;
    /// <summary>
    /// Stagger between button moves. Button i starts at i * buttonDelay seconds into the sequence.
    /// </summary>
    [SerializeField] private float buttonDelay = 0.08f;
    [SerializeField] private float correctAnswerDelay = 2.5f;

    public LifeHUD lifeHUD;
    public AudioClip goodFX;
    public AudioClip badFX;
    public ParticleSystemCleaner goodEffectPrefab;

    public GameObject[] buttons;
    public ObjectSequence[] animaleSiPlante;
    public MultiDimensionalSpriteArray[] elementeAnimaleSiPlante;
    public ObjectSequence animaleSiPlanteShadow;
    public ObjectSequence[] elementeAnimaleSiPlanteShadow;

    /// <summary>
    /// asked counts correct answers on the current level, and level is only ever 1 or 2.
    /// </summary>
    private int asked, level = 1;
    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip;
    private int correctButton;
    private Vector3[] buttonPositions, buttonScales;
    private Vector3 shadowScale;
    private MouseEventSystem[] buttonEvents;
    /// <summary>
    /// Buttons answered wrongly this round. They ignore further clicks until DoStart clears them.
    /// </summary>
    private bool[] rejectedButtons;
    /// <summary>
    /// Holds only the most recent sequence, which is the one OnDestroy kills.
    /// </summary>
    private Sequence roundTween;
    /// <summary>
    /// Groups not yet used as the shadow on this level, so no group is asked twice within a level.
    /// </summary>
    private readonly List<int> unusedGroups = new List<int>();
    /// <summary>
    /// Colors recorded before the first recolor in a round, so RestoreColors can undo every change.
    /// </summary>
    private readonly Dictionary<SpriteRenderer, Color> originalColors = new Dictionary<SpriteRenderer, Color>();
    /// <summary>
    /// For each group, the variant indices whose sprites are distinct, in ascending order.
    /// </summary>
    private List<int>[] uniqueVariants;

    void Start()
    {
        // Both checks log through SetupError. On failure the component disables itself, so no
        // round starts on bad data.
        if (!ValidateSetup() || !BuildUniqueVariants())
        {
            enabled = false;
            return;
        }

        buttonPositions = new Vector3[buttons.Length];
        buttonScales = new Vector3[buttons.Length];
        buttonEvents = new MouseEventSystem[buttons.Length];
        rejectedButtons = new bool[buttons.Length];
        shadowScale = animaleSiPlanteShadow.transform.localScale;

        animaleSiPlanteShadow.startRandom = false;
        // The shadow starts at zero scale, and RevealRound grows it to the recorded shadowScale.
        animaleSiPlanteShadow.transform.localScale = Vector3.zero;
        foreach (ObjectSequence element in elementeAnimaleSiPlanteShadow) element.startRandom = false;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");

        for (int i = 0; i < buttons.Length; i++)
        {
            buttonPositions[i] = buttons[i].transform.localPosition;
            buttonScales[i] = buttons[i].transform.localScale;
            // Buttons begin below their resting spot, and the entrance tween moves them back up.
            buttons[i].transform.localPosition = buttonPositions[i] + Vector3.down * buttonHiddenOffset;
            animaleSiPlante[i].startRandom = false;
            foreach (ObjectSequence element in elementeAnimaleSiPlante[i].elements) element.startRandom = false;
            buttonEvents[i] = buttons[i].GetOrAddComponent<MouseEventSystem>();
            buttonEvents[i].MouseEvent += ButtonClicked;
        }

        FillGroupPool();
        DoStart();
    }

    private void FillGroupPool()
    {
        unusedGroups.Clear();
        // Level 2 leaves out the last group, which may have only one distinct variant and so
        // cannot supply two same-group distractors. Example: with 5 groups, level 1 uses groups 0
        // to 4 and level 2 uses 0 to 3.
        int groups = elementeAnimaleSiPlanteShadow.Length - (level == 2 ? 1 : 0);
        for (int i = 0; i < groups; i++) unusedGroups.Add(i);
    }

    private int VariantCount(int group)
    {
        // The shortest child list among the shadow and all buttons limits the usable variants, so
        // any chosen index exists in every sequence.
        int count = elementeAnimaleSiPlanteShadow[group].children.Length;
        for (int i = 0; i < buttons.Length; i++)
            count = Mathf.Min(count, elementeAnimaleSiPlante[i][group].children.Length);
        return count;
    }

    private void ShowAnswer(int button, int group, int variant)
    {
        animaleSiPlante[button].setCurrentChildIndex(group);
        elementeAnimaleSiPlante[button][group].setCurrentChildIndex(variant);
    }

    // A gameplay variant is valid only when its shared child has a visible sprite.
    // Equal sprites in another child are alternate art and must not be shown twice.
    private bool BuildUniqueVariants()
    {
        uniqueVariants = new List<int>[elementeAnimaleSiPlanteShadow.Length];
        for (int group = 0; group < uniqueVariants.Length; group++)
        {
            uniqueVariants[group] = new List<int>();
            HashSet<Sprite> seen = new HashSet<Sprite>();
            for (int variant = 0; variant < VariantCount(group); variant++)
            {
                // Distinctness is judged by button 0's sprites only. A missing renderer or sprite
                // fails the whole setup.
                SpriteRenderer image = elementeAnimaleSiPlante[0][group].children[variant].GetComponent<SpriteRenderer>();
                if (image == null || image.sprite == null) return SetupError();
                // HashSet.Add returns false for a sprite already seen, so only the first variant
                // with each sprite is kept. Example: sprites A, B, A, C give variants 0, 1 and 3.
                if (seen.Add(image.sprite)) uniqueVariants[group].Add(variant);
            }

            // The last group needs only one unique variant; every other group
            // needs one unique variant per button. Invalid data is not repaired by duplicating.
            int needed = group == uniqueVariants.Length - 1 ? 1 : buttons.Length;
            if (uniqueVariants[group].Count < needed) return SetupError();
        }
        return true;
    }

    private void DoStart()
    {
        canClick = false;
        RestoreColors();
        System.Array.Clear(rejectedButtons, 0, rejectedButtons.Length);

        // Picking and then removing from the pool draws groups without repetition within a level.
        int pick = Random.Range(0, unusedGroups.Count);
        int shadowGroup = unusedGroups[pick];
        unusedGroups.RemoveAt(pick);
        List<int> legalVariants = uniqueVariants[shadowGroup];
        int shadowVariant = legalVariants[Random.Range(0, legalVariants.Count)];
        correctButton = Random.Range(0, buttons.Length);

        animaleSiPlanteShadow.setCurrentChildIndex(shadowGroup);
        elementeAnimaleSiPlanteShadow[shadowGroup].setCurrentChildIndex(shadowVariant);
        ShowAnswer(correctButton, shadowGroup, shadowVariant);

        List<int> distractors = new List<int>();
        // At level 1 the distractors are every other group, and at level 2 they are the other
        // distinct variants of the shadow's group. Example: at level 2, legal variants 0, 1 and 3
        // with shadow variant 1 give distractors 0 and 3.
        int distractorRange = level == 1 ? elementeAnimaleSiPlanteShadow.Length : legalVariants.Count;
        for (int i = 0; i < distractorRange; i++)
        {
            int value = level == 1 ? i : legalVariants[i];
            if (value != (level == 1 ? shadowGroup : shadowVariant)) distractors.Add(value);
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            if (i == correctButton) continue;
            // Removing each drawn distractor keeps the two wrong buttons different. At least two
            // always remain, because validation needs four groups and level 2 groups have three
            // distinct variants.
            int pick2 = Random.Range(0, distractors.Count);
            int value = distractors[pick2];
            distractors.RemoveAt(pick2);
            if (level == 1)
            {
                // A wrong group is shown with a random distinct variant of that group.
                List<int> other = uniqueVariants[value];
                ShowAnswer(i, value, other[Random.Range(0, other.Count)]);
            }
            else ShowAnswer(i, shadowGroup, value);
        }

        StartCoroutine(RevealRound());
    }

    private IEnumerator RevealRound()
    {
        animaleSiPlanteShadow.gameObject.SetActive(true);
        // The shadow and buttons are put back in their hidden pose before tweening, so every
        // entrance starts from the same state.
        animaleSiPlanteShadow.transform.localScale = Vector3.zero;
        roundTween = DOTween.Sequence();
        roundTween.Append(animaleSiPlanteShadow.transform.DOScale(shadowScale, entranceDuration).SetEase(Ease.OutBack));

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].SetActive(true);
            buttons[i].transform.localScale = buttonScales[i];
            buttons[i].transform.localPosition = buttonPositions[i] + Vector3.down * buttonHiddenOffset;
            // Insert overlaps the button moves with the shadow's growth. With the defaults, the
            // third button starts at 0.16 s and the sequence ends at 0.61 s.
            roundTween.Insert(i * buttonDelay, buttons[i].transform.DOLocalMove(buttonPositions[i], entranceDuration).SetEase(Ease.OutBack));
        }
        yield return roundTween.WaitForCompletion();
        // Clicks open only after the whole entrance finishes, and not at all if the game ended
        // meanwhile.
        canClick = !gameIsDead;
    }

    private void ButtonClicked(GameObject target, MouseEventType type)
    {
        // Only press events count, and canClick blocks input while animations play.
        if (type != MouseEventType.DOWN || !canClick || gameIsDead) return;
        int index = System.Array.IndexOf(buttons, target);
        // Ignores objects that are not buttons and buttons already rejected this round.
        if (index < 0 || rejectedButtons[index]) return;
        // Closed until feedback ends, so a second click cannot start overlapping feedback.
        canClick = false;
        StartCoroutine(AnswerFeedback(index));
    }

    private IEnumerator AnswerFeedback(int index)
    {
        bool correct = index == correctButton;
        sManager.Play(correct ? goodFXClip : badFXClip);

        if (correct)
        {
            Instantiate(goodEffectPrefab, buttons[index].transform.position, Quaternion.identity);
            int group = (int)animaleSiPlanteShadow.CurrentChildIndex;
            // Every sprite of the shadow's current variant turns white, and each original color is
            // recorded first for RestoreColors.
            foreach (SpriteRenderer image in elementeAnimaleSiPlanteShadow[group].CurrentChild.GetComponentsInChildren<SpriteRenderer>())
            {
                if (!originalColors.ContainsKey(image)) originalColors.Add(image, image.color);
                image.color = Color.white;
            }
        }
        else
        {
            rejectedButtons[index] = true;
            // The tint starts from the recorded original. Example: a white sprite becomes 0.84
            // grey with its alpha kept.
            foreach (SpriteRenderer image in buttons[index].GetComponentsInChildren<SpriteRenderer>())
            {
                if (!originalColors.ContainsKey(image)) originalColors.Add(image, image.color);
                Color color = originalColors[image];
                // Mark only this incorrect button as already tried; the shadow and other answers stay clickable.
                image.color = Color.Lerp(color, new Color(0.6f, 0.6f, 0.6f, color.a), 0.4f);
            }
        }

        roundTween = DOTween.Sequence();
        Transform button = buttons[index].transform;
        // Press effect: the button shrinks to 90% in 0.08 s, then springs back in 0.16 s. A wrong
        // answer joins a horizontal shake to the spring-back step.
        roundTween.Append(button.DOScale(buttonScales[index] * 0.9f, 0.08f).SetEase(Ease.OutQuad));
        roundTween.Append(button.DOScale(buttonScales[index], 0.16f).SetEase(Ease.OutBack));
        if (!correct) roundTween.Join(button.DOShakePosition(0.16f, new Vector3(0.12f, 0f, 0f), 8, 0f, false, true));

        // Only a wrong answer calls decreaseLifes, and its returned count decides below whether
        // the game ends.
        int lives = correct ? 1 : lifeHUD.decreaseLifes();
        yield return roundTween.WaitForCompletion();

        if (!correct)
        {
            // The shake moves the button, so it is snapped back to its resting position.
            button.localPosition = buttonPositions[index];
            // At zero lives die(0) ends the game. Otherwise clicks reopen for the remaining
            // buttons in the same round.
            if (lives <= 0) die(0); else canClick = !gameIsDead;
            yield break;
        }

        // The pause is clamped so a negative inspector value acts as zero.
        yield return new WaitForSeconds(Mathf.Max(0f, correctAnswerDelay));
        roundTween = DOTween.Sequence();
        // Exit mirrors the entrance: the shadow shrinks away and the buttons drop below, staggered
        // the same way.
        roundTween.Append(animaleSiPlanteShadow.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack));
        for (int i = 0; i < buttons.Length; i++)
            roundTween.Insert(i * buttonDelay, buttons[i].transform.DOLocalMove(buttonPositions[i] + Vector3.down * buttonHiddenOffset, 0.35f).SetEase(Ease.InBack));
        yield return roundTween.WaitForCompletion();

        // Example: with toAskPerLevel 4, the fourth correct answer on level 1 switches to level 2
        // with a fresh pool. The fourth on level 2 calls die(1), after eight rounds in all.
        asked++;
        if (asked >= toAskPerLevel)
        {
            if (level == 2)
            {
                die(1);
                yield break;
            }
            else
            {
                level = 2;
                asked = 0;
                FillGroupPool();
            }
        }
        DoStart();
    }

    /// <summary>
    /// Skips renderers destroyed since they were recorded. Clearing lets the next round record
    /// fresh originals.
    /// </summary>
    private void RestoreColors()
    {
        foreach (KeyValuePair<SpriteRenderer, Color> pair in originalColors)
            if (pair.Key != null) pair.Key.color = pair.Value;
        originalColors.Clear();
    }

    private bool ValidateSetup()
    {
        // Requires exactly three buttons with matching picture arrays, at least four groups, and
        // toAskPerLevel from 1 to group count minus 1.
        bool invalid = lifeHUD == null || goodFX == null || badFX == null ||
            goodEffectPrefab == null || buttons == null || buttons.Length != 3 ||
            animaleSiPlante == null || animaleSiPlante.Length != 3 ||
            elementeAnimaleSiPlante == null || elementeAnimaleSiPlante.Length != 3 ||
            animaleSiPlanteShadow == null || elementeAnimaleSiPlanteShadow == null ||
            elementeAnimaleSiPlanteShadow.Length < 4 ||
            toAskPerLevel < 1 || toAskPerLevel > elementeAnimaleSiPlanteShadow.Length - 1;
        if (invalid) return SetupError();

        int groups = elementeAnimaleSiPlanteShadow.Length;
        if (!ValidSequence(animaleSiPlanteShadow, groups)) return SetupError();
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i] == null || !ValidSequence(animaleSiPlante[i], groups) ||
                elementeAnimaleSiPlante[i] == null || elementeAnimaleSiPlante[i].elements == null ||
                elementeAnimaleSiPlante[i].Length != groups) return SetupError();
        }
        for (int group = 0; group < groups; group++)
        {
            // Matches BuildUniqueVariants: the last group needs one variant, and every other group
            // needs one per button.
            int minVariants = group == groups - 1 ? 1 : buttons.Length;
            if (!ValidSequence(elementeAnimaleSiPlanteShadow[group], minVariants)) return SetupError();
            for (int button = 0; button < buttons.Length; button++)
                if (!ValidSequence(elementeAnimaleSiPlante[button][group], minVariants)) return SetupError();
        }
        return true;
    }

    private static bool ValidSequence(ObjectSequence sequence, int minimum)
    {
        // A sequence is valid only if it exists and has at least minimum children, none of them
        // null.
        if (sequence == null || sequence.children == null || sequence.children.Length < minimum) return false;
        foreach (GameObject child in sequence.children) if (child == null) return false;
        return true;
    }

    private bool SetupError()
    {
        // Always returns false, so callers can write return SetupError(). The message is logged
        // with this component as context.
        Debug.LogError("Cap2Game2: verifică referințele din SCRIPT: 3 butoane, categoriile și variantele corespunzătoare ale imaginilor/umbrelor (ultimul grup: plante).", this);
        return false;
    }

    private void OnDestroy()
    {
        // Stops pending coroutines and the latest tween and restores recolored sprites. It then
        // unsubscribes ButtonClicked, so the button components no longer call into this destroyed
        // script.
        StopAllCoroutines();
        if (roundTween != null) roundTween.Kill();
        RestoreColors();
        if (buttonEvents != null)
            foreach (MouseEventSystem buttonEvent in buttonEvents)
                if (buttonEvent != null) buttonEvent.MouseEvent -= ButtonClicked;
    }
}
