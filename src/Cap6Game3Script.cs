/*
 * Runs a counting game: each round from Cap6Game3Rules.BuildRounds sets a starting stack of
 * pancakes and a target number shown in the dream bubble. Tapping the pan flies one more pancake
 * onto the stack, reload drops the stack back to its starting size, and OK submits the count.
 * Every click handler turns input off through SetInput and starts one coroutine that turns it back
 * on when its tweens end, so only one action runs at a time. Start snapshots every transform and
 * sorting value the animations change, and RestorePancakes and HideToppings restore them before
 * each round. A wrong count costs a life; a right one has the bear eat the stack, with a parachute
 * topping and gem on the last round, then DoStart runs the next round or die ends the game.
 */
using System.Collections;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class Cap6Game3Script : MainGameScript
{
    /// <summary>
    /// Caps the rounds played: it is clamped between 1 and the number of built rounds, so 6 with 8
    /// rounds plays 6, and 20 with 8 plays 8.
    /// </summary>
    public int ture = 6;
    public LifeHUD lifeHUD;

    public AudioClip goodFX, badFX, clickFX, zmeuraFX, eatFX, zmeuraLandingFX;
    public ParticleSystemCleaner goodEffectPrefab;

    public ParticleSystem smoke, sparkle;
    public GameObject okButton, reloadButton;
    public Animator bearAnimator;

    public GameObject dreamBubble;
    public ObjectSequence dreamBubbleNumber;

    public GameObject[] clatite;
    public GameObject zmeuraParasuta;
    public Animator zmeuraAnimator;
    public GameObject gem, parasutaPleaca;
    public Animator clatiteTigaieAnimator;
    public GameObject clatiteTigaie;

    /// <summary>
    /// These values feed the DOTween calls in AddPancake and AddRaspberry. bearMouthOffset is in
    /// the bear's local space and becomes a world point through TransformPoint each time pancakes
    /// are sent to be eaten.
    /// </summary>
    [Header("Animații")]
    [Min(0.2f)] public float pancakeFlightDuration = 0.65f;
    [Min(0.1f)] public float pancakeArcHeight = 2.4f;
    [Min(0.4f)] public float parachuteDuration = 2.1f;
    public Vector3 bearMouthOffset = new Vector3(1.55f, 1.34f, 0);

    /// <summary>
    /// Master input flag, read by the click handlers and by the cooking loops, which pause while it
    /// is false.
    /// </summary>
    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, clickFXClip, zmeuraFXClip,
        eatFXClip, zmeuraLandingFXClip;
    private MouseEventSystem okEvents, reloadEvents, panEvents;
    /// <summary>
    /// These arrays and the snapshot arrays below share clatite's indexes and are filled once in
    /// Start. panSpriteEnabled keeps each pan sprite's starting enabled state, so SetPanVisible
    /// never shows a sprite that began disabled.
    /// </summary>
    private SpriteRenderer[] pancakeSprites, panSprites;
    private bool[] panSpriteEnabled;
    private Vector3[] pancakePositions, pancakeScales;
    private Quaternion[] pancakeRotations;
    private int[] pancakeLayers, pancakeOrders;
    /// <summary>
    /// Positions, scales and rotations captured in Start that HideToppings moves the topping
    /// objects back to.
    /// </summary>
    private Vector3 bubbleScale, gemScale, parachuteHome, splashHome,
        gemHome, departureHome, parachuteScale, panSource;
    private Quaternion parachuteRotation;
    private Vector3 okScale, reloadScale;
    /// <summary>
    /// Distance from the parachute root down to its lowest sprite bottom, zero or negative, used to
    /// land the topping with its bottom resting on the top pancake.
    /// </summary>
    private float raspberryBottomOffset;
    private string bearGoodState, bearEatingState;

    private Cap6Game3Rules.Round[] rounds;
    /// <summary>
    /// count is the number of active pancakes, always a stack from index 0 up. initialCount is the
    /// round's start. rejectedCount is the last count judged wrong; -1 means none, since count is
    /// never negative.
    /// </summary>
    private int roundIndex, initialCount, count = 0, rejectedCount = -1;
    /// <summary>
    /// Kept so StopCookingJump can end the idle loops and the pan pop-in tween before any new
    /// action starts.
    /// </summary>
    private Coroutine cookingJumpRoutine;
    private Coroutine cookingSmokeRoutine;
    private Tween cookingAppearance;

    private void Start()
    {
        // When validation fails nothing below is set and no round starts; the null checks in
        // OnDisable cover this case.
        if (!ValidateSetup())
            return;

        SoundManager.reset();
        sManager = SoundManager.getInstance();
        // A missing AudioClip leaves its SoundClip null, and Play skips null clips.
        goodFXClip = goodFX != null ? sManager.addSound(goodFX, "SFX") : null;
        badFXClip = badFX != null ? sManager.addSound(badFX, "SFX") : null;
        clickFXClip = clickFX != null ? sManager.addSound(clickFX, "SFX") : null;
        zmeuraFXClip = zmeuraFX != null ? sManager.addSound(zmeuraFX, "SFX") : null;
        eatFXClip = eatFX != null ? sManager.addSound(eatFX, "SFX") : null;
        zmeuraLandingFXClip = zmeuraLandingFX != null ? sManager.addSound(zmeuraLandingFX, "SFX") : null;
        // The returned event components let SetInput gate each target and let OnDisable
        // unsubscribe.
        okEvents = Bind(okButton, OkButtonClicked);
        reloadEvents = Bind(reloadButton, ReloadButtonClicked);
        panEvents = Bind(clatiteTigaie, clatiteTigaieClicked);
        okScale = okButton.transform.localScale;
        reloadScale = reloadButton.transform.localScale;
        bubbleScale = dreamBubble.transform.localScale;
        gemScale = gem.transform.localScale;
        parachuteHome = zmeuraParasuta.transform.position;
        parachuteScale = zmeuraParasuta.transform.localScale;
        parachuteRotation = zmeuraParasuta.transform.rotation;
        splashHome = zmeuraAnimator.transform.position;
        gemHome = gem.transform.position;
        departureHome = parasutaPleaca.transform.position;
        // Snapshots let RestorePancakes undo the flight, the eating scale-down and the sorting
        // changes.
        pancakeSprites = new SpriteRenderer[clatite.Length];
        pancakePositions = new Vector3[clatite.Length];
        pancakeScales = new Vector3[clatite.Length];
        pancakeRotations = new Quaternion[clatite.Length];
        pancakeLayers = new int[clatite.Length];
        pancakeOrders = new int[clatite.Length];
        for (int i = 0; i < clatite.Length; i++)
        {
            pancakeSprites[i] = clatite[i].GetComponent<SpriteRenderer>();
            pancakePositions[i] = clatite[i].transform.position;
            pancakeScales[i] = clatite[i].transform.localScale;
            pancakeRotations[i] = clatite[i].transform.rotation;
            pancakeLayers[i] = pancakeSprites[i].sortingLayerID;
            pancakeOrders[i] = pancakeSprites[i].sortingOrder;
        }
        panSprites = clatiteTigaie.GetComponentsInChildren<SpriteRenderer>(true);
        panSpriteEnabled = new bool[panSprites.Length];
        for (int i = 0; i < panSprites.Length; i++)
            panSpriteEnabled[i] = panSprites[i].enabled;
        // Starts at zero and keeps the minimum over all child sprites, so it never goes above
        // zero. Example: a lowest sprite bottom 0.9 below the root gives -0.9.
        raspberryBottomOffset = 0;
        foreach (var raspberry in zmeuraParasuta.GetComponentsInChildren<SpriteRenderer>(true))
            raspberryBottomOffset = Mathf.Min(raspberryBottomOffset,
                raspberry.transform.position.y + raspberry.sprite.bounds.min.y *
                raspberry.transform.lossyScale.y - parachuteHome.y);
        // Uses the first name when that state exists on layer 0, otherwise the second.
        bearGoodState = ResolveState(bearAnimator, "bear_ok", "bear_clatita_farfurie");
        bearEatingState = ResolveState(bearAnimator, "bear_parasuta", "bear_clatita_jump");

        // Smoke loops until stopped and does not start by itself; stopAction None leaves the
        // object alone when emission stops. It is cleared so no particles show before the first
        // puff.
        var smokeSettings = smoke.main;
        smokeSettings.loop = true;
        smokeSettings.playOnAwake = false;
        smokeSettings.stopAction = ParticleSystemStopAction.None;
        smoke.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var sparkleSettings = sparkle.main;
        sparkleSettings.loop = false;
        sparkleSettings.stopAction = ParticleSystemStopAction.None;

        // Seeding System.Random from Unity's Random gives a different round sequence each run.
        rounds = Cap6Game3Rules.BuildRounds(new System.Random(Random.Range(0, int.MaxValue)));
        StartCoroutine(DoStart());
    }

    /// <summary>
    /// Prepares a round with input off and enables input once the bubble has grown. GoodAnswer also
    /// runs it with yield return, so the next round continues inside that coroutine.
    /// </summary>
    IEnumerator DoStart()
    {
        SetInput(false);
        HideToppings();
        initialCount = rounds[roundIndex].Initial;
        count = initialCount;
        rejectedCount = -1;
        RestorePancakes();
        PlayAnimation(bearAnimator, "bear_idle");
        StartCooking(true);
        // The bubble's children are indexed from zero, so a target of 1 shows child 0; validation
        // requires at least ten children.
        dreamBubbleNumber.setCurrentChildIndex(rounds[roundIndex].Target - 1);
        dreamBubble.transform.localScale = Vector3.zero;
        dreamBubble.SetActive(true);
        var enter = dreamBubble.transform.DOScale(bubbleScale, 0.4f).SetEase(Ease.OutBack).SetTarget(this);
        // Checking IsActive stops the wait if the tween is killed, for example by OnDisable.
        while (enter.IsActive() && !enter.IsComplete())
            yield return null;
        SetInput(true);
    }

    void OkButtonClicked(GameObject target, MouseEventType type)
    {
        // The handlers repeat the SetInput conditions, so a stray event can still neither submit
        // the starting count nor resubmit a rejected one.
        if (type != MouseEventType.DOWN || !canClick)
            return;
        if (count == initialCount || count == rejectedCount)
            return;
        StopCookingJump();
        SetInput(false);
        ButtonPress(okButton.transform, okScale);
        // The answer is right only when the stack size equals the round's target exactly.
        StartCoroutine(count == rounds[roundIndex].Target ? GoodAnswer() : BadAnswer());
    }

    void ReloadButtonClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick)
            return;
        if (count == initialCount)
            return;
        StopCookingJump();
        SetInput(false);
        Play(clickFXClip);
        ButtonPress(reloadButton.transform, reloadScale);
        StartCoroutine(ResetPlate());
    }

    void clatiteTigaieClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick)
            return;
        // Once every pancake slot is filled, pan clicks do nothing.
        if (count >= clatite.Length)
            return;
        StopCookingJump();
        SetInput(false);
        Play(clickFXClip);
        StartCoroutine(AddPancake());
    }

    IEnumerator AddPancake()
    {
        smoke.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        PlayAnimation(clatiteTigaieAnimator, "clatita_jump");
        // The short wait lets the pan's jump begin before the pan is hidden and the pancake takes
        // over.
        yield return new WaitForSeconds(0.10f);
        // The launch point is the center of the first visible pan sprite; if none is visible,
        // panSource keeps its previous value.
        foreach (var pan in panSprites)
            if (pan.enabled && pan.gameObject.activeInHierarchy)
            { panSource = pan.bounds.center; break; }
        clatiteTigaieAnimator.enabled = false;
        SetPanVisible(false);
        // Fills the slot just above the stack: with count 4, clatite[4] flies and count becomes 5
        // before the flight starts.
        int index = count++;
        var pancake = clatite[index].transform;
        pancake.position = panSource;
        // Starting at 75% scale with sorting order 30 makes the pancake draw above the stack while
        // it grows to full size in flight.
        pancake.localScale = pancakeScales[index] * 0.75f;
        pancakeSprites[index].sortingOrder = 30;
        clatite[index].SetActive(true);
        var flight = DOTween.Sequence().SetTarget(this);
        flight.Append(pancake.DOJump(pancakePositions[index], pancakeArcHeight, 1, pancakeFlightDuration)
            .SetEase(Ease.Linear));
        flight.Join(pancake.DOScale(pancakeScales[index], pancakeFlightDuration).SetEase(Ease.InOutSine));
        flight.Join(pancake.DORotate(new Vector3(0, 0, 360), pancakeFlightDuration, RotateMode.LocalAxisAdd)
            .SetEase(Ease.Linear));
        while (flight.IsActive() && !flight.IsComplete())
            yield return null;
        // Snaps to the exact stored pose after the 360° spin and restores the stack's sorting
        // order.
        pancake.SetPositionAndRotation(pancakePositions[index], pancakeRotations[index]);
        pancakeSprites[index].sortingOrder = pancakeOrders[index];
        // Brings the pan back with its pop-in, or keeps it hidden when the stack is full; SetInput
        // leaves pan clicks off until the pop-in completes.
        StartCooking(true);
        SetInput(true);
    }

    IEnumerator ResetPlate()
    {
        var reset = DOTween.Sequence().SetTarget(this);
        // Only pancakes added this round shrink, each 0.035s after the previous one. With
        // initialCount 3 and count 7, four tweens start at 0, 0.035, 0.07 and 0.105s, ending by
        // 0.255s.
        for (int i = initialCount; i < count; i++)
            reset.Insert((i - initialCount) * 0.035f,
                clatite[i].transform.DOScale(Vector3.zero, 0.15f).SetEase(Ease.InBack));
        while (reset.IsActive() && !reset.IsComplete())
            yield return null;
        // RestorePancakes restores the shrunken pancakes' scale and deactivates those above the
        // starting stack.
        count = initialCount;
        rejectedCount = -1;
        RestorePancakes();
        PlayAnimation(bearAnimator, "bear_idle");
        StartCooking(false);
        SetInput(true);
    }

    IEnumerator BadAnswer()
    {
        // Blocks OK for this count until the stack changes or is reset.
        rejectedCount = count;
        Play(badFXClip);
        int lives = lifeHUD.decreaseLifes();
        string reaction = Random.value < 0.5f ? "bear_sad" : "bear_look_bubble_bad";
        PlayAnimation(bearAnimator, reaction);
        // Waits for the full reaction clip, or 1 second when ClipLength finds no clip of that
        // name.
        yield return new WaitForSeconds(ClipLength(bearAnimator, reaction));
        // When the returned value is zero or less, die(0) runs and input stays off.
        if (lives <= 0) { die(0); yield break; }
        PlayAnimation(bearAnimator, "bear_idle");
        StartCooking(false);
        SetInput(true);
    }

    IEnumerator GoodAnswer()
    {
        Play(goodFXClip);
        smoke.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        PlayAnimation(bearAnimator, bearGoodState);

        dreamBubble.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InBack).SetTarget(this);
        // Example: ture 6 with 8 rounds makes roundIndex 5 the final round, which adds the
        // parachute topping instead of the plain effect.
        bool finalRound = roundIndex + 1 >= Mathf.Clamp(ture, 1, rounds.Length);
        if (finalRound)
            yield return AddRaspberry();
        else
        {
            GoodEffect(pancakeSprites[count - 1].bounds.center);
            yield return new WaitForSeconds(0.35f);
        }

        // After 0.55s of the eating state, the bear is set to that same moment as a fraction of
        // the bear_parasuta clip length and frozen with speed 0. A 1.1s clip gives 0.5; a missing
        // clip gives 0.55.
        PlayAnimation(bearAnimator, bearEatingState);
        yield return new WaitForSeconds(0.55f);
        bearAnimator.Play(bearEatingState, 0, 0.55f / ClipLength(bearAnimator, "bear_parasuta"));
        bearAnimator.Update(0);
        bearAnimator.speed = 0;
        var eat = DOTween.Sequence().SetTarget(this);
        // Pancakes leave from the top down, 0.14s apart, each taking 0.5s. With count 5, index 4
        // leaves at 0 and index 0 at 0.56s, so the sequence lasts 1.06s.
        for (int i = count - 1; i >= 0; i--)
        {
            var pancake = clatite[i].transform;
            // Read each pass from the bear's transform, so the mouth follows the bear's current
            // pose.
            Vector3 mouth = bearAnimator.transform.TransformPoint(bearMouthOffset);
            float offset = (count - 1 - i) * 0.14f;
            // Moving onto the gem's sorting layer at order 30 keeps the flying pancakes drawn
            // alongside the gem.
            pancakeSprites[i].sortingLayerID = gem.GetComponent<SpriteRenderer>().sortingLayerID;
            pancakeSprites[i].sortingOrder = 30;
            eat.InsertCallback(offset, () => Play(eatFXClip));
            eat.Insert(offset, pancake.DOJump(mouth, 0.8f, 1, 0.5f).SetEase(Ease.Linear));
            eat.Insert(offset, pancake.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InQuad));
            // On the final round the gem rides along with the top pancake.
            if (finalRound && i == count - 1)
            {
                eat.Insert(offset, gem.transform.DOJump(mouth, 0.8f, 1, 0.5f).SetEase(Ease.Linear));
                eat.Insert(offset, gem.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InQuad));
            }
        }
        while (eat.IsActive() && !eat.IsComplete())
            yield return null;
        // Pancakes end at zero scale; the next RestorePancakes restores their scale before they
        // show again.
        foreach (var pancake in clatite)
            pancake.SetActive(false);
        gem.SetActive(false);
        bearAnimator.speed = 1;
        yield return new WaitForSeconds(0.25f);
        PlayAnimation(bearAnimator, bearGoodState);
        yield return new WaitForSeconds(ClipLength(bearAnimator, bearGoodState));

        roundIndex++;
        int totalRounds = Mathf.Clamp(ture, 1, rounds.Length);
        // After the last counted round die(1) runs; otherwise the next round starts in this
        // coroutine.
        if (roundIndex >= totalRounds) { die(1); yield break; }
        yield return DoStart();
    }

    IEnumerator AddRaspberry()
    {
        // The landing puts the parachute's lowest sprite bottom on the top pancake's upper edge.
        // With the pancake top at y 2.0 and raspberryBottomOffset -0.9, the root lands at y 2.9.
        var topPancake = pancakeSprites[count - 1];
        Vector3 jamPosition = topPancake.bounds.center + Vector3.up * 0.32f;
        Vector3 landing = new Vector3(topPancake.bounds.center.x,
            topPancake.bounds.max.y - raspberryBottomOffset, parachuteHome.z);
        // Entry sits 0.7 right of the first heart and at least 1.4 above both that heart and the
        // landing point.
        Vector3 entry = new Vector3(lifeHUD.hearts[0].bounds.center.x + 0.7f,
            Mathf.Max(lifeHUD.hearts[0].bounds.center.y + 1.4f, landing.y + 1.4f), landing.z);
        zmeuraParasuta.transform.SetPositionAndRotation(entry, parachuteRotation);
        zmeuraParasuta.transform.localScale = parachuteScale * 0.35f;
        zmeuraParasuta.SetActive(true);
        Play(zmeuraFXClip);
        // t runs from 0 to 1 with InOutSine. Sway is zero at t 0, 0.5 and 1; at t 0.25 it is about
        // 0.707, moving x by 1.27 and tilting -7°, and at t 0.75 it mirrors to the other side.
        // Scale grows from 35% to full.
        var descent = DOVirtual.Float(0, 1, parachuteDuration, t =>
        {
            float sway = Mathf.Sin(t * Mathf.PI * 2) * Mathf.Sin(t * Mathf.PI);
            Vector3 position = Vector3.Lerp(entry, landing, t);
            position.x += sway * 1.8f;
            zmeuraParasuta.transform.position = position;
            zmeuraParasuta.transform.localScale = parachuteScale * Mathf.Lerp(0.35f, 1, t);
            zmeuraParasuta.transform.rotation = parachuteRotation *
                Quaternion.Euler(0, 0, -sway * 10);
        }).SetEase(Ease.InOutSine).SetTarget(this);
        while (descent.IsActive() && !descent.IsComplete())
            yield return null;
        // Snaps to the exact landing pose before hiding the parachute.
        zmeuraParasuta.transform.SetPositionAndRotation(landing, parachuteRotation);
        zmeuraParasuta.transform.localScale = parachuteScale;
        Play(zmeuraLandingFXClip);
        zmeuraParasuta.SetActive(false);

        zmeuraAnimator.transform.position = jamPosition;
        zmeuraAnimator.gameObject.SetActive(true);
        PlayAnimation(zmeuraAnimator, "zmeura_splash");
        // Speeds the splash so it finishes in 0.18s: a 0.6s clip plays at speed 3.33.
        // PlayAnimation resets speed to 1 the next time it runs.
        zmeuraAnimator.speed = ClipLength(zmeuraAnimator, "zmeura_splash") / 0.18f;
        sparkle.transform.position = jamPosition;
        sparkle.gameObject.SetActive(true);
        // Clearing first restarts the sparkle burst from nothing even if an earlier one is still
        // showing.
        sparkle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        sparkle.Play(true);
        GoodEffect(jamPosition);
        yield return new WaitForSeconds(0.18f);

        zmeuraAnimator.gameObject.SetActive(false);
        gem.transform.position = jamPosition;
        gem.transform.localScale = gemScale;
        gem.SetActive(true);
        // The departing parachute starts 1.6 above the jam point and rises 9 units in 0.8s, then
        // hides.
        parasutaPleaca.transform.position = jamPosition + Vector3.up * 1.6f;
        parasutaPleaca.SetActive(true);
        var departure = parasutaPleaca.transform.DOMoveY(jamPosition.y + 9, 0.8f)
            .SetEase(Ease.InQuad).SetTarget(this);
        while (departure.IsActive() && !departure.IsComplete())
            yield return null;
        parasutaPleaca.SetActive(false);
    }

    /// <summary>
    /// Stops any running loops first so they never run twice, then shows the pan and starts the
    /// idle smoke and jump loops. A full stack hides the pan and starts nothing.
    /// </summary>
    void StartCooking(bool appear = false)
    {
        StopCookingJump();
        if (count >= clatite.Length)
        { clatiteTigaieAnimator.enabled = false; SetPanVisible(false);
          smoke.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); return; }
        SetPanVisible(true);
        PlayAnimation(clatiteTigaieAnimator, "clatita_tremura");
        smoke.gameObject.SetActive(true);
        if (appear)
            foreach (var pan in panSprites)
                if (pan.enabled && pan.gameObject.activeInHierarchy)
                {
                    var panTransform = pan.transform;
                    Vector3 panScale = panTransform.localScale;
                    // The animator is disabled during the pop-in so it cannot overwrite the scale
                    // tween; OnComplete re-enables it and calls SetInput with the current flag to
                    // recompute pan clicks.
                    clatiteTigaieAnimator.enabled = false;
                    panTransform.localScale = Vector3.zero;
                    cookingAppearance = panTransform.DOScale(panScale, 0.30f)
                        .SetEase(Ease.OutBack).SetTarget(this)
                        .OnComplete(() =>
                        {
                            clatiteTigaieAnimator.enabled = true;
                            SetInput(canClick);
                        });
                    break;
                }
        cookingJumpRoutine = StartCoroutine(CookingJumps());
        cookingSmokeRoutine = StartCoroutine(CookingSmoke());
    }

    /// <summary>
    /// Endless loop: waits 2–4.5s, then waits while input is off, then puffs smoke for 0.35–0.7s.
    /// Only StopCookingJump or OnDisable ends it.
    /// </summary>
    IEnumerator CookingSmoke()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(2.0f, 4.5f));
            while (!canClick)
                yield return null;
            smoke.Play(true);
            yield return new WaitForSeconds(Random.Range(0.35f, 0.70f));
            smoke.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    /// <summary>
    /// Endless loop like CookingSmoke: after 1.8–4s and only while input is on, plays one jump and
    /// returns to the tremble state.
    /// </summary>
    IEnumerator CookingJumps()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(1.8f, 4.0f));
            while (!canClick)
                yield return null;
            PlayAnimation(clatiteTigaieAnimator, "clatita_jump");
            yield return new WaitForSeconds(ClipLength(clatiteTigaieAnimator, "clatita_jump"));
            PlayAnimation(clatiteTigaieAnimator, "clatita_tremura");
        }
    }

    void StopCookingJump()
    {
        if (cookingSmokeRoutine != null)
            StopCoroutine(cookingSmokeRoutine);
        cookingSmokeRoutine = null;
        smoke.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        // Kill(false) ends the pop-in without running its OnComplete callback.
        if (cookingAppearance != null && cookingAppearance.IsActive())
            cookingAppearance.Kill(false);
        cookingAppearance = null;
        // The pan returns to its tremble state only when a jump loop was running.
        if (cookingJumpRoutine == null)
            return;
        StopCoroutine(cookingJumpRoutine);
        cookingJumpRoutine = null;
        PlayAnimation(clatiteTigaieAnimator, "clatita_tremura");
    }

    void SetPanVisible(bool value)
    {
        // Sprites that started disabled stay disabled even when the pan is shown.
        for (int i = 0; i < panSprites.Length; i++)
            panSprites[i].enabled = value && panSpriteEnabled[i];
    }

    /// <summary>
    /// Puts every pancake back to its Start pose, scale and sorting, and activates only the first
    /// count of them, so the stack always fills from index 0.
    /// </summary>
    void RestorePancakes()
    {
        for (int i = 0; i < clatite.Length; i++)
        {
            clatite[i].transform.SetPositionAndRotation(pancakePositions[i], pancakeRotations[i]);
            clatite[i].transform.localScale = pancakeScales[i];
            pancakeSprites[i].sortingLayerID = pancakeLayers[i];
            pancakeSprites[i].sortingOrder = pancakeOrders[i];
            clatite[i].SetActive(i < count);
        }
    }

    /// <summary>
    /// Hides every topping object and returns it to its home pose so the final-round sequence can
    /// run again from a known state.
    /// </summary>
    void HideToppings()
    {
        zmeuraParasuta.SetActive(false);
        zmeuraAnimator.gameObject.SetActive(false);
        gem.SetActive(false);
        parasutaPleaca.SetActive(false);
        zmeuraParasuta.transform.SetPositionAndRotation(parachuteHome, parachuteRotation);
        zmeuraParasuta.transform.localScale = parachuteScale;
        zmeuraAnimator.transform.position = splashHome;
        gem.transform.position = gemHome;
        gem.transform.localScale = gemScale;
        parasutaPleaca.transform.position = departureHome;
        sparkle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        sparkle.gameObject.SetActive(false);
    }

    /// <summary>
    /// Squashes the button to 92% over 0.07s, then springs back to its stored scale over 0.15s.
    /// </summary>
    void ButtonPress(Transform button, Vector3 scale)
    {
        var press = DOTween.Sequence().SetTarget(this);
        press.Append(button.DOScale(scale * 0.92f, 0.07f));
        press.Append(button.DOScale(scale, 0.15f).SetEase(Ease.OutBack));
    }

    /// <summary>
    /// Does nothing without a prefab; the instance is parented to this object.
    /// </summary>
    void GoodEffect(Vector3 position)
    {
        if (goodEffectPrefab == null)
            return;
        var effect = Instantiate(goodEffectPrefab, position, Quaternion.identity, transform);
        effect.GetComponent<ParticleSystem>().Play(true);
    }

    void Play(SoundClip clip) { if (clip != null) sManager.Play(clip); }

    /// <summary>
    /// Reuses the target's MouseEventSystem or adds one, turns off double click and subscribes the
    /// handler.
    /// </summary>
    static MouseEventSystem Bind(GameObject target, GenericMouseEvent<GameObject>.MouseDelegate callback)
    {
        var events = target.GetOrAddComponent<MouseEventSystem>();
        events.hasDoubleClick = false;
        events.MouseEvent += callback;
        return events;
    }

    /// <summary>
    /// Each target is gated separately: OK needs pancakes above the start and a count not rejected,
    /// reload needs pancakes above the start, and the pan needs a free slot and no pop-in still
    /// running.
    /// </summary>
    void SetInput(bool value)
    {
        canClick = value;
        if (okEvents != null) okEvents.canProces = value && count > initialCount && count != rejectedCount;
        if (reloadEvents != null) reloadEvents.canProces = value && count > initialCount;
        if (panEvents != null) panEvents.canProces = value && count < clatite.Length &&
            (cookingAppearance == null || !cookingAppearance.IsActive() || cookingAppearance.IsComplete());
    }

    static string ResolveState(Animator animator, string preferred, string authored)
    {
        return animator.HasState(0, Animator.StringToHash(preferred)) ? preferred : authored;
    }

    /// <summary>
    /// Rebind resets the animator, speed goes back to 1, the state plays from its start, and
    /// Update(0) applies the first frame at once.
    /// </summary>
    static void PlayAnimation(Animator animator, string state)
    {
        animator.enabled = true;
        animator.Rebind();
        animator.speed = 1;
        animator.Play(state, 0, 0);
        animator.Update(0);
    }

    /// <summary>
    /// Matches clip names, not state names, returns the first match, and falls back to 1 second
    /// when none matches.
    /// </summary>
    static float ClipLength(Animator animator, string name)
    {
        foreach (var clip in animator.runtimeAnimatorController.animationClips)
            if (clip.name == name)
                return clip.length;
        return 1;
    }

    /// <summary>
    /// Requires at least ten pancakes and ten bubble numbers, the first heart and the gem's
    /// SpriteRenderer, which the final round reads.
    /// </summary>
    bool ValidateSetup()
    {
        if (lifeHUD == null || lifeHUD.hearts == null || lifeHUD.hearts.Length == 0 ||
            okButton == null || reloadButton == null || clatiteTigaie == null || bearAnimator == null ||
            clatiteTigaieAnimator == null || zmeuraAnimator == null || dreamBubble == null ||
            dreamBubbleNumber == null || dreamBubbleNumber.children == null ||
            dreamBubbleNumber.children.Length < 10 || clatite == null || clatite.Length < 10 ||
            zmeuraParasuta == null || gem == null || parasutaPleaca == null ||
            smoke == null || sparkle == null || gem.GetComponent<SpriteRenderer>() == null)
        {
            Debug.LogError("Cap6Game3: verifică referințele SCRIPT, cele 10 clătite și numerele 1–10 din dreamBubbleNumber.", this);
            return false;
        }
        // The click targets need a Collider2D to receive mouse events.
        foreach (var target in new[] { okButton, reloadButton, clatiteTigaie })
            if (target.GetComponent<Collider2D>() == null)
            {
                Debug.LogError("Cap6Game3: butoanele și clătita din tigaie au nevoie de Collider2D.", this);
                return false;
            }
        // HashSet.Add returns false for a repeat, so the same pancake listed twice fails
        // validation.
        var pancakes = new System.Collections.Generic.HashSet<GameObject>();
        foreach (var pancake in clatite)
            if (pancake == null || !pancakes.Add(pancake) || pancake.GetComponent<SpriteRenderer>() == null)
            {
                Debug.LogError("Cap6Game3: leagă clătitele o singură dată, de jos în sus, fiecare cu SpriteRenderer.", this);
                return false;
            }
        return true;
    }

    /// <summary>
    /// Stops every coroutine and every tween targeted at this object, including the endless cooking
    /// loops, and removes the click handlers. The null checks cover a run where validation failed.
    /// </summary>
    void OnDisable()
    {
        SetInput(false);
        StopAllCoroutines();
        DOTween.Kill(this, false);
        if (okEvents != null) okEvents.MouseEvent -= OkButtonClicked;
        if (reloadEvents != null) reloadEvents.MouseEvent -= ReloadButtonClicked;
        if (panEvents != null) panEvents.MouseEvent -= clatiteTigaieClicked;
        if (smoke != null) smoke.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (sparkle != null) sparkle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
}
