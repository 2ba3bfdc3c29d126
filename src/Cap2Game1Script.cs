/*
 * Runs a counting round game: a random number of snowballs (3 to 9) roll onto a pile, tabla slides
 * in, and the player clicks the shovel whose number matches the count. DoStart picks the count and
 * the shuffled answers, then PrepareRound animates the pile with DOTween and sets canClick.
 * LopataClicked sends a click to either WrongAnswer or ClearEntrance. WrongAnswer dims and blocks
 * the shovel and costs a life. ClearEntrance flings the snowballs away and either calls die(1)
 * after toAsk rounds or starts the next round. The canClick flag, the idle and bad-reaction
 * coroutines and the shared movement sequence keep these steps from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

// Cap. 2: bulgării trebuie numărați și curățați cu lopata corectă.
public class Cap2Game1Script : EduUtils.Interface.MainGameScript
{
    /// <summary>
    /// Scene-tuned timings and positions; most durations are floored with Mathf.Max where used, so
    /// zero or negative inspector values cannot produce instant or reversed tweens.
    /// </summary>
    [Header("Round presentation")]
    [SerializeField] private Vector3 tablaShownPosition = new Vector3(-7.14f, 0f, 0f);
    /// <summary>
    /// Time for tabla to slide in after the pile settles and out before the snowballs are cleared;
    /// floored at 0.1s.
    /// </summary>
    [SerializeField] private float tablaSlideDuration = 0.55f;
    /// <summary>
    /// Stagger between successive snowballs starting their fall; snowball i starts at i *
    /// spawnDelay, floored at 0.1s.
    /// </summary>
    [SerializeField] private float spawnDelay = 0.55f;
    /// <summary>
    /// Bottom-centre of the pile; GetPilePosition offsets every snowball from here in units of
    /// snowballRadius.
    /// </summary>
    [SerializeField] private Vector2 pileBaseCenter = new Vector2(-0.45f, -3f);
    [SerializeField] private float rollingDuration = 2.2f;
    /// <summary>
    /// Applied as the timeScale of the whole pile sequence, floored at 0.1, so 1.25 plays every
    /// fall 25% faster.
    /// </summary>
    [SerializeField] private float snowballAnimationSpeed = 1.25f;
    [SerializeField] private float spawnHeightOffset = 0.4f;
    [SerializeField] private float throwDuration = 0.1f;
    /// <summary>
    /// Height of the final arc's control point above the peak, measured in snowball radii;
    /// negatives are treated as 0.
    /// </summary>
    [SerializeField] private float fallArcHeight = 2.6f;

    /// <summary>
    /// Number of rounds; ValidateSetup only accepts 5 or 6, which keeps unusedCounts (7 values)
    /// from running out.
    /// </summary>
    public int toAsk = 5;
    public EduUtils.GameUtil.LifeHUD lifeHUD;
    public AudioClip goodFX, badFX, lopataFX, bulgariAsezatiFX;
    public ParticleSystemCleaner goodEffectPrefab, lopataEffectPrefab;
    public GameObject bulgarPrefab, tabla;

    /// <summary>
    /// Parallel arrays: lopeti[i] is a clickable shovel and numere[i] displays answers[i]; both
    /// must have the same length (3 or 4).
    /// </summary>
    public ObjectSequence[] lopeti, numere;
    /// <summary>
    /// The shovel shown while clearing the pile; it copies the look of the clicked shovel and is
    /// hidden between rounds.
    /// </summary>
    public ObjectSequence lopataLovit;
    public Animator ursAnimator;
    /// <summary>
    /// Rounds answered correctly so far; compared with toAsk after each cleared pile.
    /// </summary>
    private int asked;
    private bool canClick = false;
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, lopataFXClip, bulgariAsezatiFXClip;
    private SequenceMouseEvent[] shovelEvents;
    /// <summary>
    /// answers[i] is the number shown on shovel i this round; exactly one entry equals
    /// snowballCount.
    /// </summary>
    private int[] answers;
    /// <summary>
    /// Shovels already answered wrongly this round; their clicks are ignored until DoStart clears
    /// the flags.
    /// </summary>
    private bool[] blockedAnswers;
    private int snowballCount;
    /// <summary>
    /// Snowball counts not yet used; each round removes one, so no count repeats within a game.
    /// </summary>
    private readonly List<int> unusedCounts = new List<int>();
    private readonly List<Rigidbody2D> snowballs = new List<Rigidbody2D>();
    /// <summary>
    /// Original colour of every dimmed sprite, recorded once so repeated dimming does not compound
    /// and colours can be restored.
    /// </summary>
    private readonly Dictionary<SpriteRenderer, Color> disabledAnswerColors = new Dictionary<SpriteRenderer, Color>();
    /// <summary>
    /// Off-screen local position of tabla; Start may move it so it sits clearly left of the shown
    /// position.
    /// </summary>
    private Vector3 tablaHiddenPosition;
    private Vector3 shovelHomePosition, shovelHomeScale;
    private Quaternion shovelHomeRotation;
    /// <summary>
    /// Both coroutines are stopped together by StopIdle, so any click or new idle cycle cancels a
    /// running wrong-answer reaction.
    /// </summary>
    private Coroutine idleRoutine, badReactionRoutine;
    /// <summary>
    /// Current DOTween sequence; reused for the pile, the tabla slides and each shovel stroke, and
    /// killed in OnDestroy.
    /// </summary>
    private Sequence movement;
    /// <summary>
    /// World-space radius of one snowball, computed in PrepareRound before any pile position is
    /// requested.
    /// </summary>
    private float snowballRadius;
    private const string BlinkState = "urs_blik", HappyState = "urs_happy_jump";

    /// <summary>
    /// Validates references, stores home poses, registers sounds and click handlers, then starts
    /// the bear idle loop and the first round.
    /// </summary>
    private void Start()
    {
        // Disabling the component stops Unity from running the rest of the script on a broken
        // setup.
        if (!ValidateSetup()) { enabled = false; return; }

        tablaHiddenPosition = tabla.transform.localPosition;
        // If the scene's tabla is not at least 4 units left of the shown spot, it is parked 8
        // units left so the slide-in is visible; e.g. shown x -7.14 puts it at -15.14.
        if (tablaHiddenPosition.x > tablaShownPosition.x - 4f)
            tablaHiddenPosition = tablaShownPosition + Vector3.left * 8f;
        tabla.transform.localPosition = tablaHiddenPosition;
        // Home pose of the clearing shovel, restored after each ClearEntrance moves, rotates and
        // mirrors it.
        shovelHomePosition = lopataLovit.transform.position;
        shovelHomeScale = lopataLovit.transform.localScale;
        shovelHomeRotation = lopataLovit.transform.rotation;
        lopataLovit.startRandom = false;
        lopataLovit.gameObject.SetActive(false);
        answers = new int[lopeti.Length];
        blockedAnswers = new bool[lopeti.Length];
        shovelEvents = new SequenceMouseEvent[lopeti.Length];
        // Adds counts 3 through 9, giving seven possible rounds.
        for (int i = 3; i <= 9; i++) unusedCounts.Add(i);

        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");
        lopataFXClip = sManager.addSound(lopataFX, "SFX");
        bulgariAsezatiFXClip = sManager.addSound(bulgariAsezatiFX, "SFX");

        for (int i = 0; i < lopeti.Length; i++)
        {
            // Random start is turned off because DoStart sets each child index explicitly.
            lopeti[i].startRandom = false;
            numere[i].startRandom = false;
            shovelEvents[i] = lopeti[i].gameObject.GetOrAddComponent<SequenceMouseEvent>();
            shovelEvents[i].MouseEvent += LopataClicked;
        }
        StartIdle();
        DoStart();
    }

    /// <summary>
    /// Resets per-round state and builds the answers before starting the pile animation.
    /// </summary>
    private void DoStart()
    {
        canClick = false;
        RestoreAnswerColors();
        // Clears wrong-answer blocks from the previous round; canProces is reopened on every
        // shovel for the same reason.
        Array.Clear(blockedAnswers, 0, blockedAnswers.Length);
        foreach (var shovelEvent in shovelEvents) shovelEvent.canProces = true;
        int unused = UnityEngine.Random.Range(0, unusedCounts.Count);
        snowballCount = unusedCounts[unused];
        unusedCounts.RemoveAt(unused);

        // The answers are consecutive numbers from firstAnswer, and the clamp keeps the correct
        // count among them while staying within 1..9. Example with 4 shovels: count 7 and offset 2
        // give 5, so the answers are 5 to 8. Count 9 and offset 0 give 9, clamped to 6, so the
        // answers are 6 to 9.
        int firstAnswer = Mathf.Clamp(snowballCount - UnityEngine.Random.Range(0, lopeti.Length), 1, 10 - lopeti.Length);
        for (int i = 0; i < answers.Length; i++) answers[i] = firstAnswer + i;
        // Fisher–Yates shuffle so the correct number lands on a random shovel.
        for (int i = answers.Length - 1; i > 0; i--)
        {
            int swapIndex = UnityEngine.Random.Range(0, i + 1);
            int value = answers[i]; answers[i] = answers[swapIndex]; answers[swapIndex] = value;
        }
        for (int i = 0; i < lopeti.Length; i++)
        {
        // Shovel looks cycle through lopataLovit's 3 variants, so a fourth shovel reuses the first
        // look; numere children are indexed from 0 for the value 1.
        lopeti[i].setCurrentChildIndex(i % lopataLovit.children.Length);
        numere[i].setCurrentChildIndex(answers[i] - 1);
        }
        StartCoroutine(PrepareRound());
    }

    /// <summary>
    /// Accepts only clicks while the round is open and on shovels that are not blocked; canClick is
    /// dropped at once so a second click cannot start a parallel reaction.
    /// </summary>
    private void LopataClicked(ObjectSequence target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        int detectedIndex = Array.IndexOf(lopeti, target);
        if (detectedIndex < 0 || blockedAnswers[detectedIndex]) return;
        canClick = false;
        StopIdle();
        // A wrong-answer reaction is stored so a later click, via StopIdle, can cut it short.
        if (answers[detectedIndex] == snowballCount) StartCoroutine(ClearEntrance(detectedIndex));
        else badReactionRoutine = StartCoroutine(WrongAnswer(detectedIndex));
    }

    /// <summary>
    /// Drops any leftover snowballs, then spawns snowballCount balls and tweens them onto the pile.
    /// When all have landed it plays the settle sound, slides tabla in and only then enables
    /// clicking.
    /// </summary>
    private IEnumerator PrepareRound()
    {
        ClearSnowballs();
        tabla.transform.localPosition = tablaHiddenPosition;
        CircleCollider2D prefabCollider = bulgarPrefab.GetComponent<CircleCollider2D>();
        Vector3 scale = bulgarPrefab.transform.lossyScale;
        // Radius uses the larger absolute scale axis, e.g. collider radius 0.5 at scale 1.2 gives
        // 0.6.
        snowballRadius = prefabCollider.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
        Vector3 spawn = bulgarPrefab.transform.position + Vector3.up * spawnHeightOffset;
        movement = DOTween.Sequence();
        movement.timeScale = Mathf.Max(0.1f, snowballAnimationSpeed);
        for (int i = 0; i < snowballCount; i++)
        {
            GameObject ball = Instantiate(bulgarPrefab, spawn, Quaternion.identity);
            ball.name = "Bulgar " + (i + 1);
            ball.transform.localScale = bulgarPrefab.transform.localScale;
            ball.SetActive(true);
            Rigidbody2D rb = ball.GetComponent<Rigidbody2D>();
            // Physics is off while tweens drive the ball; ClearEntrance switches it on for the
            // throw.
            rb.simulated = false;
            SpriteRenderer sprite = ball.GetComponent<SpriteRenderer>();
            // Each later ball draws above earlier ones, so upper pile rows overlap the rows below
            // them.
            if (sprite != null) sprite.sortingOrder += i;
            snowballs.Add(rb);
            Vector3 landing = GetPilePosition(i, spawn.z);
            float rollingY = pileBaseCenter.y + snowballRadius;
            // With 3 or 4 balls the pile is a single row, so balls roll straight to their spot;
            // larger piles roll past to x 3.4 and then hop back onto the upper rows.
            bool rollsStraight = snowballCount < 5;
            Vector3 rollEnd = rollsStraight ? landing : new Vector3(3.4f, rollingY, spawn.z);
            Vector3[] path = { new Vector3(-8f, -0.5f, spawn.z), new Vector3(-5.2f, rollingY + .45f, spawn.z), new Vector3(-4f, rollingY + .12f, spawn.z), rollEnd };
            Sequence fall = DOTween.Sequence();
            Ease motionEase = rollsStraight ? Ease.OutQuad : Ease.InQuad;
            fall.Append(ball.transform.DOPath(path, Mathf.Max(.3f,rollingDuration), PathType.CatmullRom, PathMode.TopDown2D, 10).SetEase(motionEase));
            fall.Join(ball.transform.DORotate(new Vector3(0, 0, -720), Mathf.Max(.3f,rollingDuration), RotateMode.FastBeyond360).SetEase(motionEase));
            if (rollsStraight)
            {
                movement.Insert(i * Mathf.Max(.1f,spawnDelay), fall);
            }
            else
            {
                Vector3 peak = new Vector3(3.4f, landing.y + snowballRadius * 1.8f, spawn.z);
                Vector3 riseControl = new Vector3(rollEnd.x + snowballRadius * 1.3f, Mathf.Lerp(rollEnd.y, peak.y, .4f), peak.z);
                // Quadratic Bézier from rollEnd through riseControl to peak, evaluated by hand
                // because the curve is driven by progress 0..1.
                fall.Append(DOVirtual.Float(0f, 1f, 0.55f, progress => { float inverse = 1f - progress; ball.transform.position = inverse * inverse * rollEnd + 2f * inverse * progress * riseControl + progress * progress * peak; }).SetEase(Ease.OutQuad));
                fall.Join(ball.transform.DORotate(new Vector3(0, 0, -90), .55f, RotateMode.LocalAxisAdd));
                // Control point sits 85% of the way toward the landing x and above the peak,
                // giving an arc that drops onto the pile from above.
                Vector3 fallControl = new Vector3(Mathf.Lerp(peak.x, landing.x, .85f), peak.y + snowballRadius * Mathf.Max(0f, fallArcHeight), peak.z);
                fall.Append(DOVirtual.Float(0f, 1f, 0.95f, progress => { float inverse = 1f - progress; ball.transform.position = inverse * inverse * peak + 2f * inverse * progress * fallControl + progress * progress * landing; }).SetEase(Ease.OutQuad));
                fall.Join(ball.transform.DORotate(new Vector3(0, 0, -90), .95f, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuad));
                // Small 0.08 bounce up and back down at the landing spot.
                fall.Append(ball.transform.DOMoveY(landing.y + .08f, .07f).SetEase(Ease.OutQuad));
                fall.Append(ball.transform.DOMoveY(landing.y, .1f).SetEase(Ease.InQuad));
                movement.Insert(i * Mathf.Max(.1f,spawnDelay), fall);
            }
        }
        // Clicking stays disabled until every staggered fall has finished.
        yield return movement.WaitForCompletion();
        sManager.Play(bulgariAsezatiFXClip);
        movement = DOTween.Sequence();
        movement.Append(tabla.transform.DOLocalMove(tablaShownPosition, Mathf.Max(.1f,tablaSlideDuration)).SetEase(Ease.OutBack));
        yield return movement.WaitForCompletion();
        // If the game ended during the animation, clicks stay off.
        canClick = !gameIsDead;
    }

    /// <summary>
    /// Hex-packed pile with rows of 4, 3 and 2 (enough for 9 balls), spaced 2 radii apart
    /// horizontally and sqrt(3) radii apart vertically. Example with 7 balls: indices 0–3 sit at
    /// columns 3, 1, -1 and -3 on row 0, and indices 4–6 at columns 2, 0 and -2 one row up. A
    /// 3-ball pile instead centres as 2, 0, -2.
    /// </summary>
    private Vector3 GetPilePosition(int index, float z)
    {
        int firstRow = Mathf.Min(4, snowballCount);
        float column, row;
        if (index < firstRow) { column = (firstRow - 1) - index * 2; row = 0f; }
        else if (index < 7) { column = 2f - (index - 4) * 2f; row = Mathf.Sqrt(3f); }
        else { column = 1f - (index - 7) * 2f; row = Mathf.Sqrt(3f) * 2f; }
        return new Vector3(pileBaseCenter.x + column * snowballRadius, pileBaseCenter.y + (1f + row) * snowballRadius, z);
    }

    /// <summary>
    /// Restarts a state from its beginning and returns its length for timing. Update(0f) applies
    /// the Play immediately so the state info reports the new clip; the 0.2s floor keeps Idle from
    /// spinning on a zero-length state.
    /// </summary>
    private float PlayBear(string state)
    {
        ursAnimator.speed = 1f;
        ursAnimator.Play("Base Layer." + state, 0, 0f);
        ursAnimator.Update(0f);
        return Mathf.Max(0.2f, ursAnimator.GetCurrentAnimatorStateInfo(0).length);
    }

    private void StartIdle()
    {
        StopIdle();
        if (!gameIsDead) idleRoutine = StartCoroutine(Idle());
    }

    private void StopIdle()
    {
        if (idleRoutine != null) StopCoroutine(idleRoutine);
        idleRoutine = null;
        if (badReactionRoutine != null) StopCoroutine(badReactionRoutine);
        badReactionRoutine = null;
    }

    private IEnumerator Idle()
    {
        string[] states = { "urs_idle", BlinkState, "move_left-right" };
        int previous = -1;
        while (!gameIsDead)
        {
            int index = UnityEngine.Random.Range(0, states.Length);
            // Bumps a repeated pick to the next state, so the same idle animation never plays
            // twice in a row.
            if (index == previous) index = (index + 1) % states.Length;
            previous = index;
            yield return new WaitForSeconds(PlayBear(states[index]));
        }
    }

    /// <summary>
    /// Marks the shovel wrong, costs one life and reopens clicks at once, before the bear reaction
    /// finishes; a life count of 0 or less ends the game with die(0).
    /// </summary>
    private IEnumerator WrongAnswer(int index)
    {
        canClick = false;
        blockedAnswers[index] = true;
        shovelEvents[index].canProces = false;
        DimAnswer(lopeti[index]);
        DimAnswer(numere[index]);
        sManager.Play(badFXClip);
        int lifes = lifeHUD.decreaseLifes();
        float reactionDuration = PlayBear(UnityEngine.Random.Range(0, 2) == 0 ? "urs_no" : "urs_no1");
        if (lifes <= 0) { die(0); yield break; }
        canClick = !gameIsDead;
        yield return new WaitForSeconds(reactionDuration);
        badReactionRoutine = null;
        StartIdle();
    }

    /// <summary>
    /// Darkens RGB to 70% of the recorded original colour while keeping alpha.
    /// </summary>
    private void DimAnswer(ObjectSequence sequence)
    {
        GameObject current = sequence.CurrentChild;
        SpriteRenderer sprite = current.GetComponent<SpriteRenderer>();
        if (sprite == null) return;
        if (!disabledAnswerColors.ContainsKey(sprite)) disabledAnswerColors.Add(sprite, sprite.color);
        Color baseColor = disabledAnswerColors[sprite];
        sprite.color = new Color(baseColor.r * .7f, baseColor.g * .7f, baseColor.b * .7f, baseColor.a);
    }

    /// <summary>
    /// Null keys are skipped in case a dimmed sprite was destroyed before the restore.
    /// </summary>
    private void RestoreAnswerColors()
    {
        foreach (KeyValuePair<SpriteRenderer, Color> saved in disabledAnswerColors)
            if (saved.Key != null) saved.Key.color = saved.Value;
        disabledAnswerColors.Clear();
    }

    /// <summary>
    /// Correct answer: tabla slides out, then the shovel scoops each snowball from the last spawned
    /// down to the first and throws it with physics. Afterwards the pile is removed, the shovel
    /// goes home and either the game ends or a new round starts.
    /// </summary>
    private IEnumerator ClearEntrance(int shovelIndex)
    {
        sManager.Play(goodFXClip);
        PlayBear(HappyState);
        Instantiate(goodEffectPrefab, lopeti[shovelIndex].transform.position, Quaternion.identity);
        // The clearing shovel shows the same variant as the one clicked.
        lopataLovit.setCurrentChildIndex((int)lopeti[shovelIndex].CurrentChildIndex);
        SpriteRenderer shovelSprite = lopataLovit.CurrentChild.GetComponent<SpriteRenderer>();
        SpriteRenderer snowballSprite = bulgarPrefab.GetComponent<SpriteRenderer>();
        if (shovelSprite != null && snowballSprite != null)
        {
            shovelSprite.sortingLayerID = snowballSprite.sortingLayerID;
            // One sorting order below the snowball so the blade appears behind it.
            shovelSprite.sortingOrder = snowballSprite.sortingOrder - 1;
        }

        Transform shovel = lopataLovit.transform;
        Vector3 first = snowballs[snowballs.Count - 1].transform.position + new Vector3(-0.92f, -0.25f, 0f);
        first.z = shovelHomePosition.z;
        shovel.position = first;
        // Negative x scale mirrors the shovel for the scooping pose.
        shovel.localScale = new Vector3(-shovelHomeScale.x, shovelHomeScale.y, shovelHomeScale.z);
        Vector3 horizontalRotation = new Vector3(0f, 0f, -135f);
        Vector3 liftedRotation = new Vector3(0f, 0f, -80f);
        shovel.rotation = Quaternion.Euler(horizontalRotation);
        lopataLovit.gameObject.SetActive(true);
        movement = DOTween.Sequence();
        movement.Append(tabla.transform.DOLocalMove(tablaHiddenPosition, Mathf.Max(.1f,tablaSlideDuration)).SetEase(Ease.InBack));
        yield return movement.WaitForCompletion();
        // Going from the last index downward empties the top rows of the pile before the ones
        // beneath them.
        for (int i = snowballs.Count - 1; i >= 0; i--)
        {
            Rigidbody2D snowball = snowballs[i];
            // The shovel is placed a fixed offset below-left of each ball so the lift looks like
            // it comes from underneath.
            Vector3 under = snowball.transform.position + new Vector3(-0.92f, -0.25f, 0f);
            under.z = shovelHomePosition.z;
            movement = DOTween.Sequence();
            movement.Append(shovel.DOMove(under, 0.12f).SetEase(Ease.InOutQuad));
            movement.Join(shovel.DORotate(horizontalRotation, 0.12f));
            movement.AppendCallback(() => {
                sManager.Play(lopataFXClip);
                if (lopataEffectPrefab != null) Instantiate(lopataEffectPrefab, snowball.transform.position, Quaternion.identity);
            });
            movement.Append(shovel.DORotate(liftedRotation, 0.14f).SetEase(Ease.OutQuad));
            movement.Join(shovel.DOMove(under + new Vector3(0.3f, 0.85f, 0f), 0.14f).SetEase(Ease.OutQuad));
            yield return movement.WaitForCompletion();
            snowball.bodyType = RigidbodyType2D.Dynamic;
            snowball.simulated = true;
            snowball.drag = 0f;
            snowball.angularDrag = 0.05f;
            // The collider is disabled so thrown balls fly free instead of hitting the rest of the
            // pile.
            snowball.GetComponent<Collider2D>().enabled = false;
            snowball.velocity = new Vector2(UnityEngine.Random.Range(9f, 12f), UnityEngine.Random.Range(8f, 11f));
            snowball.angularVelocity = UnityEngine.Random.Range(-400f, -200f);
            yield return new WaitForSeconds(Mathf.Max(.1f,throwDuration));
        }
        // Gives the last thrown ball time to leave before every snowball is destroyed.
        yield return new WaitForSeconds(1f);
        ClearSnowballs();
        lopataLovit.gameObject.SetActive(false);
        shovel.position = shovelHomePosition; shovel.rotation = shovelHomeRotation; shovel.localScale = shovelHomeScale;
        // asked is incremented before the check, so with toAsk 5 the fifth correct answer ends the
        // game.
        if (++asked >= toAsk) die(1);
        else { StartIdle(); DoStart(); }
    }

    private void ClearSnowballs()
    {
        foreach (Rigidbody2D rb in snowballs) if (rb != null) Destroy(rb.gameObject);
        snowballs.Clear();
    }
    /// <summary>
    /// Checks every inspector reference, the 3–4 shovels with matching numere, toAsk of 5 or 6, the
    /// prefab's physics components, child counts and all six bear animator states; it logs the
    /// first problem found and returns false.
    /// </summary>
    private bool ValidateSetup()
    {
        if (lifeHUD == null || goodFX == null || badFX == null || goodEffectPrefab == null ||
            bulgarPrefab == null || tabla == null || lopataLovit == null || ursAnimator == null ||
            ursAnimator.runtimeAnimatorController == null || lopeti == null || lopeti.Length < 3 ||
            lopeti.Length > 4 || numere == null || numere.Length != lopeti.Length || toAsk < 5 || toAsk > 6)
        { Debug.LogError("Cap2Game1: verifică referințele din SCRIPT, cele 3–4 lopeți cu numere și toAsk (5 sau 6).", this); return false; }
        if (bulgarPrefab.GetComponent<Rigidbody2D>() == null || bulgarPrefab.GetComponent<CircleCollider2D>() == null)
        { Debug.LogError("Cap2Game1: bulgarPrefab necesită Rigidbody2D și CircleCollider2D.", this); return false; }
        if (!ValidSequence(lopataLovit, 3)) return false;
        foreach (ObjectSequence sequence in lopeti) if (!ValidSequence(sequence, 3)) return false;
        foreach (ObjectSequence sequence in numere) if (!ValidSequence(sequence, 9)) return false;
        foreach (string state in new[] { "urs_idle", BlinkState, "move_left-right", HappyState, "urs_no", "urs_no1" })
            if (!ursAnimator.HasState(0, Animator.StringToHash("Base Layer." + state)))
            { Debug.LogError("Cap2Game1: lipsește starea Animator " + state + ".", this); return false; }
        return true;
    }
    /// <summary>
    /// A sequence passes only when it is assigned and has exactly count children, all of them
    /// non-null.
    /// </summary>
    private bool ValidSequence(ObjectSequence sequence, int count)
    {
        if (sequence != null && sequence.children != null && sequence.children.Length == count &&
            Array.TrueForAll(sequence.children, child => child != null)) return true;
        Debug.LogError("Cap2Game1: ObjectSequence nelegat sau cu număr greșit de copii; necesari: " + count + ".", this);
        return false;
    }

    /// <summary>
    /// Stops coroutines and tweens first so no callback touches destroyed objects, then restores
    /// colours, removes the snowballs and unsubscribes the click handlers.
    /// </summary>
    private void OnDestroy()
    {
        canClick = false;
        StopAllCoroutines();
        movement?.Kill(false); RestoreAnswerColors(); ClearSnowballs();
        if (shovelEvents != null) foreach (SequenceMouseEvent shovelEvent in shovelEvents) {
            if (shovelEvent != null) shovelEvent.MouseEvent -= LopataClicked;
        }
    }
}
