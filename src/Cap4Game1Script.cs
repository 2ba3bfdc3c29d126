/*
 * Runs a round-based counting game. Each round shows a target through numere, the player selects
 * bark points by clicking, then confirms with okButton or clears the attempt with relistenButton.
 * A correct count strikes ciocan on each selected point in selection order while the
 * "castorul_speriat" clip is scrubbed forward, then reveals the next crapaturi stage. A wrong
 * count costs a life and plays a reaction. The shared state is hitCount plus pointOrder, whose
 * first hitCount entries are the selected points. SetInput gates every click while coroutines run,
 * and each tween targets this, so OnDisable can kill them all at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;


public class Cap4Game1Script : MainGameScript
{
    public LifeHUD lifeHUD;
    public AudioClip goodFX, badFX, ciocanFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public GameObject relistenButton, okButton;
    public ObjectSequence numere;
    public GameObject[] crapaturi;
    public Animator castorAnimator;
    public GameObject castorFinal;
    public GameObject ciocan;
    public Animator puffAnimator, hitEffectAnimator;
    public GameObject[] puncteDeLovit;
    public SpriteRenderer castorHead;
    public GameObject[] finalBarkChildren;
    /// <summary>
    /// Seconds for the final stretch of the scared clip before the playback speed is applied; the
    /// default 1.25 plays in about 0.78 s at HitFlowSpeed 1.6.
    /// </summary>
    [Min(0.1f)] public float scaredFinishDuration = 1.25f;
    /// <summary>
    /// ValidateSetup rejects the scene unless this is exactly 5.
    /// </summary>
    public int ture = 5;

    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, ciocanFXClip;
    private MouseEventSystem okEvents, resetEvents, barkEvents;
    private readonly List<MouseEventSystem> pointEvents = new List<MouseEventSystem>();
    /// <summary>
    /// These arrays are parallel to puncteDeLovit: a sprite, its original colour and scale, its
    /// selection tween and its hit mark per point.
    /// </summary>
    private SpriteRenderer[] pointSprites;
    private Color[] pointColors;
    private Vector3[] pointScales;
    private Tween[] selectionTweens;
    private GameObject[] hitMarks;
    private Material crackMaterial;
    /// <summary>
    /// hammerContact is the point on the ciocan sprite that touches the target, as a local offset
    /// already scaled by the hammer's scale.
    /// </summary>
    private Vector3 hammerHome, hammerScale, hammerContact, okScale, resetScale;
    private Quaternion hammerRotation;
    private int[] questions, pointOrder;
    /// <summary>
    /// lastRejectedCount holds the hit count of the last wrong answer so the same count cannot be
    /// resubmitted; -1 means none.
    /// </summary>
    private int roundIndex, hitCount, lastRejectedCount = -1;
    private System.Random random;
    private Coroutine idleRoutine, impactRoutine;
    private Tween scaredTween;
    /// <summary>
    /// Times in seconds on the scared clip; Cap4Game1Rules.ScaredMark turns a hit count into one of
    /// these marks. secondScaredMark must stay below the clip length, which ValidateSetup checks.
    /// </summary>
    private float scaredLength, firstScaredMark, secondScaredMark = 2f;
    private const float HitFlowSpeed = 1.6f;
    private const float FinalAnimationSpeed = 2f;
    private const float HitEffectScaleMultiplier = 1.8f;
    private const float HitEffectPlaybackSpeed = 0.4f;
    /// <summary>
    /// Travel, windup and strike add up to about 0.375 s, which HitBark uses as the length of each
    /// scared segment so the pose advances during the swing.
    /// </summary>
    private const float TravelDuration = 0.19999999f;
    private const float WindupDuration = 0.0875f;
    private const float StrikeDuration = 0.0875f;

    private void Start()
    {
        // Nothing below runs on a bad setup, so every handler relies on the fields being set here.
        if (!ValidateSetup()) return;
        SoundManager.reset(); sManager = SoundManager.getInstance();
        goodFXClip = RegisterSound(goodFX); badFXClip = RegisterSound(badFX); ciocanFXClip = RegisterSound(ciocanFX);
        // One System.Random, seeded once, drives both the question list and every point shuffle in
        // ClearHits.
        random = new System.Random(UnityEngine.Random.Range(0, int.MaxValue));
        questions = Cap4Game1Rules.BuildQuestions(random);
        var scared = Clip("castorul_speriat");
        scaredLength = scared.length;
        // Example: at 20 fps this gives 1 + 0.5 = 1.5 s.
        firstScaredMark = 1f + 10f / scared.frameRate;

        var hammer = ciocan.GetComponent<SpriteRenderer>(); var bounds = hammer.sprite.bounds;
        hammerHome = ciocan.transform.position; hammerScale = ciocan.transform.localScale; hammerRotation = ciocan.transform.rotation;
        // Example: a sprite with max.y 1 and height 2 gives a contact y of 1 - 0.3 = 0.7 before
        // scaling, so the strike lands just below the top of the sprite.
        hammerContact = Vector3.Scale(new Vector3(bounds.center.x, bounds.max.y - bounds.size.y * 0.15f, 0f), hammerScale);
        okScale = okButton.transform.localScale; resetScale = relistenButton.transform.localScale;
        hitEffectAnimator.transform.localScale *= HitEffectScaleMultiplier;
        pointSprites = new SpriteRenderer[puncteDeLovit.Length]; pointColors = new Color[puncteDeLovit.Length];
        pointScales = new Vector3[puncteDeLovit.Length]; selectionTweens = new Tween[puncteDeLovit.Length]; hitMarks = new GameObject[puncteDeLovit.Length];
        // A copy of the hammer material with a white texture, so the hit-mark lines show their
        // vertex colour; OnDestroy destroys this copy.
        crackMaterial = new Material(hammer.sharedMaterial); crackMaterial.mainTexture = Texture2D.whiteTexture;
        for (int i = 0; i < puncteDeLovit.Length; i++)
        {
            pointSprites[i] = puncteDeLovit[i].GetComponent<SpriteRenderer>(); pointColors[i] = pointSprites[i].color;
            pointScales[i] = puncteDeLovit[i].transform.localScale;
            // Points draw two orders below the hammer and hit marks one below, so the hammer
            // covers the mark, which covers the point.
            pointSprites[i].sortingLayerID = hammer.sortingLayerID; pointSprites[i].sortingOrder = hammer.sortingOrder - 2;
            hitMarks[i] = CreateHitMark(puncteDeLovit[i].transform, hammer.sortingLayerID, hammer.sortingOrder - 1);
            // Every point click goes to the same handler, which finds the point by its index in
            // puncteDeLovit.
            var events = puncteDeLovit[i].GetOrAddComponent<MouseEventSystem>(); events.hasDoubleClick = false; events.MouseEvent += PunctDeLovitClicked; pointEvents.Add(events);
        }
        CreateBarkInput();
        okEvents = okButton.GetOrAddComponent<MouseEventSystem>(); resetEvents = relistenButton.GetOrAddComponent<MouseEventSystem>();
        okEvents.hasDoubleClick = resetEvents.hasDoubleClick = false; okEvents.MouseEvent += OkButtonClicked; resetEvents.MouseEvent += RelistenButtonClicked;
        // A question value of n selects child n - 2, so a target of 2 shows the first child.
        numere.startRandom = false; numere.setCurrentChildIndex(questions[0] - 2); castorFinal.SetActive(false);
        castorAnimator.gameObject.SetActive(true); ciocan.SetActive(false);
        puffAnimator.gameObject.SetActive(false); hitEffectAnimator.gameObject.SetActive(false); ShowBarkStage(0); DoStart();
    }

    private void CreateBarkInput()
    {
        // The click surface covers the bounds of crapaturi[0] and sits 0.1 behind the hammer's z.
        // A click here is not a point, so the handler selects the next unselected point in
        // pointOrder.
        var front = crapaturi[0].GetComponent<SpriteRenderer>().bounds; var target = new GameObject("Suprafață clic scoarță");
        target.transform.SetParent(transform, false); target.transform.position = new Vector3(front.center.x, front.center.y, hammerHome.z + 0.1f);
        target.AddComponent<BoxCollider2D>().size = new Vector2(front.size.x, front.size.y);
        barkEvents = target.AddComponent<MouseEventSystem>(); barkEvents.hasDoubleClick = false; barkEvents.MouseEvent += PunctDeLovitClicked;
    }

    private void DoStart()
    {
        // ClearHits reshuffles pointOrder and resets the counters, so each round and each retry
        // starts with no selection.
        ClearHits(); ciocan.transform.SetPositionAndRotation(hammerHome, hammerRotation);
        ciocan.transform.localScale = hammerScale; ciocan.SetActive(false);
        numere.setCurrentChildIndex(questions[roundIndex] - 2);
        Debug.Log("cerinta: lovește scoarța de " + questions[roundIndex] + " ori, apoi apasă bifa verde.");
        StartIdle(); SetInput(true);
    }

    private void PunctDeLovitClicked(GameObject target, MouseEventType type)
    {
        // Clicks stop once every point is selected; without the hitCount check,
        // pointOrder[hitCount] below would run past the end.
        if (type != MouseEventType.CLICK || !canClick || gameIsDead || hitCount >= puncteDeLovit.Length) return;
        // A miss on any point (index -1, the bark surface) takes pointOrder[hitCount], the next
        // unselected point in the current shuffle.
        int tapped = Array.IndexOf(puncteDeLovit, target); SelectPoint(tapped >= 0 ? tapped : pointOrder[hitCount]);
    }

    private void SelectPoint(int index)
    {
        // pointOrder keeps the selected points in its first hitCount slots, so a position below
        // hitCount means the point is already chosen and the click is ignored.
        int selected = Array.IndexOf(pointOrder, index);
        if (selected < hitCount) return;
        // The tapped point is swapped into slot hitCount. Example: [3,0,5,1,2,4] with hitCount 0
        // and a tap on 5 gives [5,0,3,1,2,4] and hitCount 1. SetInput is called again so ok/reset
        // are enabled and point input is disabled once all points are used.
        pointOrder[selected] = pointOrder[hitCount]; pointOrder[hitCount] = index; hitCount++; ShowSelection(index); SetInput(true);
    }

    private void ShowSelection(int index)
    {
        // Tints halfway toward a warm colour but keeps the original alpha; ClearSelection restores
        // colour and scale.
        pointSprites[index].color = Color.Lerp(pointColors[index],
        new Color(1f, 0.8f, 0.45f, pointColors[index].a), 0.5f);
        selectionTweens[index] = puncteDeLovit[index].transform.DOScale(pointScales[index] * 1.45f, 0.15f)
        .SetEase(Ease.OutBack).SetTarget(this);
    }

    private void OkButtonClicked(GameObject target, MouseEventType type)
    {
        // The handler refuses an empty selection and the same count that was just rejected,
        // matching the canProces flags set in SetInput.
        if (type == MouseEventType.CLICK && canClick && !gameIsDead && hitCount > 0
        && hitCount != lastRejectedCount) { SetInput(false); StopIdle(); PulseButton(okButton.transform, okScale); StartCoroutine(CheckAnswer()); }
    }

    private void RelistenButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.CLICK && canClick && !gameIsDead && hitCount > 0)
        {
            SetInput(false); StopIdle(); PulseButton(relistenButton.transform, resetScale); StartCoroutine(ResetAttempt());
        }
    }

    private IEnumerator HitBark(int completedHits)
    {
        // pointOrder[completedHits] is the point selected at that position, so strikes replay the
        // player's selection order.
        int index = pointOrder[completedHits];
        float from = Cap4Game1Rules.ScaredMark(completedHits, firstScaredMark, secondScaredMark);
        float to = Cap4Game1Rules.ScaredMark(completedHits + 1, firstScaredMark, secondScaredMark);
        // When the hammer is hidden, the segment is stretched by the puff time EnsureHammer spends
        // first. Example: a 0.8 s puff adds 0.5 s, for 0.875 s in total.
        float duration = 0.375f + (ciocan.activeSelf ? 0f : ClipLength(puffAnimator, "puff") / HitFlowSpeed);
        // Clears leftover animated values from idle before the first scared sample.
        if (completedHits == 0) castorAnimator.WriteDefaultValues();
        BeginScaredSegment(from, to, duration);
        yield return EnsureHammer();
        yield return StrikeAt(puncteDeLovit[index].transform.position, () =>
        {
            // At impact the tween is stopped and the pose snapped to the target mark, so the pose
            // matches the hit count even if the tween has not finished.
            StopScaredTween(); SampleScared(to); ClearSelection(index);
            pointSprites[index].enabled = false; hitMarks[index].SetActive(true);
        });
    }

    private IEnumerator EnsureHammer()
    {
        // Does nothing when the hammer is already visible, so only the first strike in a sequence
        // shows the puff.
        if (ciocan.activeSelf) yield break; ciocan.transform.SetPositionAndRotation(hammerHome, hammerRotation);
        puffAnimator.transform.position = ciocan.transform.TransformPoint(ciocan.GetComponent<SpriteRenderer>().sprite.bounds.center);
        PlayEffect(puffAnimator, "puff", HitFlowSpeed); var duration = ClipLength(puffAnimator, "puff") / HitFlowSpeed;
        // The hammer appears 45% into the puff, while the cloud hides the switch; the puff object
        // turns off after the remaining 55%.
        yield return new WaitForSeconds(duration * 0.45f); ciocan.SetActive(true);
        yield return new WaitForSeconds(duration * 0.55f); puffAnimator.gameObject.SetActive(false);
    }

    private IEnumerator HideHammer()
    {
        // Mirror of EnsureHammer: the hammer disappears 45% into the puff.
        if (!ciocan.activeSelf) yield break;
        puffAnimator.transform.position = ciocan.transform.TransformPoint(ciocan.GetComponent<SpriteRenderer>().sprite.bounds.center);
        PlayEffect(puffAnimator, "puff", HitFlowSpeed); var duration = ClipLength(puffAnimator, "puff") / HitFlowSpeed;
        yield return new WaitForSeconds(duration * 0.45f); ciocan.SetActive(false);
        yield return new WaitForSeconds(duration * 0.55f); puffAnimator.gameObject.SetActive(false);
    }

    private IEnumerator StrikeAt(Vector3 point, Action impact)
    {
        // The target keeps the hammer's own z, and the contact offset is rotated by the 25° the
        // strike ends at, so that contact point lands exactly on the target.
        point.z = hammerHome.z; var restingRotation = Quaternion.Euler(0f, 0f, 25f);
        Vector3 contactPosition = point - restingRotation * hammerContact;
        // Three steps: move above the contact while turning to -55°, wind back to -65°, then drop
        // to contact while swinging to 25°. The coroutine waits until the sequence completes.
        var windup = DOTween.Sequence().SetTarget(this).Append(ciocan.transform.DOMove(contactPosition + Vector3.up * 0.25f,
        TravelDuration, false).SetEase(Ease.InOutSine)).Join(ciocan.transform.DORotate(new Vector3(0f, 0f, -55f), TravelDuration).SetEase(Ease.InOutSine)).Append(ciocan.transform.DORotate(new Vector3(0f, 0f, -65f), WindupDuration).SetEase(Ease.OutSine)).Append(ciocan.transform.DOMove(contactPosition, StrikeDuration, false).SetEase(Ease.InQuad)).Join(ciocan.transform.DORotate(new Vector3(0f, 0f, 25f), StrikeDuration).SetEase(Ease.InQuad)); yield return AwaitTween(windup);
        // Restarting the impact coroutine lets a quick second strike replay the hit effect instead
        // of being hidden by the earlier one. The caller's impact action runs after the sound, at
        // the moment of contact.
        Play(ciocanFXClip); if (impactRoutine != null) StopCoroutine(impactRoutine); impactRoutine = StartCoroutine(ShowImpact(point)); impact();
        // A short bounce 0.16 up and back to -8°, about 0.075 s.
        var rebound = DOTween.Sequence().SetTarget(this).Join(ciocan.transform.DOMove(contactPosition + Vector3.up * 0.16f, 0.074999996f, false).SetEase(Ease.OutSine)).Join(ciocan.transform.DORotate(new Vector3(0f, 0f, -8f), 0.074999996f)); yield return AwaitTween(rebound);
    }

    private IEnumerator ShowImpact(Vector3 point)
    {
        hitEffectAnimator.transform.position = point;
        // The effect plays at 0.4 speed, so the wait divides the clip length by the same factor to
        // match its real running time.
        PlayEffect(hitEffectAnimator, "hit", HitEffectPlaybackSpeed); yield return new WaitForSeconds(ClipLength(hitEffectAnimator,
        "hit") / HitEffectPlaybackSpeed); hitEffectAnimator.gameObject.SetActive(false); impactRoutine = null;
    }

    private IEnumerator CheckAnswer()
    {
        // lives starts at 1 so the correct branch can never reach the death check.
        bool correct = Cap4Game1Rules.IsCorrect(questions[roundIndex], hitCount); int lives = 1;
        if (correct) Play(goodFXClip); else { lastRejectedCount = hitCount; Play(badFXClip); lives = lifeHUD.decreaseLifes(); }
        if (!correct)
        {
            // Either reaction is picked with even odds; only "castorul_hit1" uses the hammer.
            var state = UnityEngine.Random.value < 0.5f ? "castorul_hit1" : "castor_hm";
            yield return PlayBadReaction(state);
            // A wrong answer keeps the current selection, so the player can add points or reset
            // and then resubmit.
            if (lives <= 0) { die(0); yield break; } StartIdle(); SetInput(true); yield break;
        }
        // Unselected points are hidden before the strikes so only the chosen ones remain visible.
        HideUnselectedPoints();
        for (int step = 0; step < hitCount; step++) yield return HitBark(step);
        yield return FinishScared(); yield return HideHammer();
        string happy = UnityEngine.Random.value < 0.5f ? "castorul_happy" : "castorul_happy2"; PlayCastor(happy, HitFlowSpeed); roundIndex++;
        // roundIndex is raised first, so the next bark stage is shown; the effect spawns at the
        // last point struck, pointOrder[hitCount - 1].
        ShowBarkStage(roundIndex); SpawnGoodEffect(puncteDeLovit[pointOrder[hitCount - 1]].transform.position);
        // Shakes the stage just revealed. ClearHits runs only after the shake, so the hit marks
        // stay visible during it.
        yield return AwaitTween(crapaturi[roundIndex].transform.DOShakePosition(0.21875f, new Vector3(0.06f, 0.04f, 0f), 12, 70f, false, true).SetTarget(this)); ClearHits();
        // Past the last question, the points and the two children of the last bark stage are
        // hidden, the final object pops in from 85% scale, and die(1) ends the game after 0.8 s.
        if (roundIndex >= questions.Length)
        {
            foreach (var point in puncteDeLovit) point.SetActive(false);
            foreach (var child in finalBarkChildren) child.SetActive(false);
            castorAnimator.gameObject.SetActive(false); castorFinal.SetActive(true);
            castorFinal.GetComponent<Animator>().speed = FinalAnimationSpeed; var finalScale = castorFinal.transform.localScale;
            castorFinal.transform.localScale = finalScale * 0.85f; yield return AwaitTween(castorFinal.transform.DOScale(finalScale, 0.175f)
            .SetEase(Ease.OutBack).SetTarget(this)); yield return new WaitForSeconds(0.8f); die(1); yield break;
        }
        // The next round starts 0.35 s before the happy clip would end at its raised speed, with a
        // floor of 0.1 s.
        yield return new WaitForSeconds(Mathf.Max(0.1f, (ClipLength(castorAnimator, happy) - 0.35f) / HitFlowSpeed)); DoStart();
    }

    private void HideUnselectedPoints()
    {
        for (int step = hitCount; step < pointOrder.Length; step++)
        { int point = pointOrder[step]; pointSprites[point].enabled = false; }
    }

    private IEnumerator PlayBadReaction(string state)
    {
        // The hammer reaction lasts HitFlowSpeed seconds (1.6) and the other 0.7 s. Each clip's
        // speed is its length divided by that duration, so both fill it exactly.
        float reactionDuration = state == "castorul_hit1" ? HitFlowSpeed : 0.7f; float reactionStartedAt = Time.time;
        if (state == "castorul_hit1")
        {
            yield return EnsureHammer(); var head = castorHead.sprite.bounds;
            var point = castorHead.transform.TransformPoint(new Vector3(head.center.x, head.max.y - head.size.y * 0.1f, 0f));
            // The head is struck about 10% below its sprite top. The start time is reset at
            // impact, so the remaining wait is measured from the hit rather than from the hammer's
            // approach.
            yield return StrikeAt(point, () => { reactionStartedAt = Time.time;
            PlayCastor(state, ClipLength(castorAnimator, state) / reactionDuration); }); yield return HideHammer();
        }
        else PlayCastor(state, ClipLength(castorAnimator, state) / reactionDuration);
        // Waits only for whatever part of the reaction is still playing; time spent hiding the
        // hammer counts toward it.
        float remaining = reactionDuration - (Time.time - reactionStartedAt); if (remaining > 0f) yield return new WaitForSeconds(remaining);
    }

    private IEnumerator ResetAttempt()
    {
        // The scared tween is stopped before the hammer hides so the pose no longer changes; idle
        // then replaces it.
        StopScaredTween(); yield return HideHammer(); ClearHits(); StartIdle(); SetInput(true);
    }

    private void ClearHits()
    {
        // Resetting lastRejectedCount makes any count valid again after a reset or a new round.
        hitCount = 0; lastRejectedCount = -1; pointOrder = Cap4Game1Rules.BuildPointOrder(random, puncteDeLovit.Length);
        for (int i = 0; i < pointSprites.Length; i++)
        { pointSprites[i].enabled = true; ClearSelection(i); hitMarks[i].SetActive(false); }
    }

    private void ClearSelection(int index)
    {
        // Only a live tween is killed; a finished or already killed one is just cleared.
        if (selectionTweens[index] != null && selectionTweens[index].IsActive()) selectionTweens[index].Kill();
        selectionTweens[index] = null; puncteDeLovit[index].transform.localScale = pointScales[index];
        pointSprites[index].color = pointColors[index];
    }

    /// <summary>
    /// Only the stage with this index is active. A stage outside 0..crapaturi.Length - 1 leaves all
    /// of them inactive.
    /// </summary>
    private void ShowBarkStage(int stage) { for (int i = 0; i < crapaturi.Length; i++) crapaturi[i].SetActive(i == stage); }

    private void BeginScaredSegment(float from, float to, float duration)
    {
        StopScaredTween(); SampleScared(from);
        // When the segment has no length (to ≤ from), the pose is only sampled at from and
        // scaredTween stays null.
        if (to > from)
            scaredTween = DOVirtual.Float(from, to, duration, SampleScared).SetEase(Ease.Linear).SetTarget(this);
    }

    private IEnumerator FinishScared()
    {
        // Plays from the mark of the last hit to the clip end. AwaitTween returns at once if
        // BeginScaredSegment made no tween.
        StopScaredTween(); float from = Cap4Game1Rules.ScaredMark(hitCount, firstScaredMark, secondScaredMark);
        BeginScaredSegment(from, scaredLength, scaredFinishDuration / HitFlowSpeed); yield return AwaitTween(scaredTween);
    }

    private void SampleScared(float time)
    { castorAnimator.speed = 0f; castorAnimator.Play("castorul_speriat", 0, time / scaredLength); castorAnimator.Update(0f); }

    private void StopScaredTween()
    { if (scaredTween != null && scaredTween.IsActive()) scaredTween.Kill(); scaredTween = null; }

    private void StartIdle() { StopIdle(); idleRoutine = StartCoroutine(Idle()); }

    private IEnumerator Idle()
    {
        // A random start picks which idle plays first; the two then alternate, each waiting its
        // own clip length, until StopIdle.
        bool alternate = UnityEngine.Random.value < 0.5f;
        while (true)
        {
            string state = alternate ? "castorul_idle" : "castorul_idle2";
            PlayCastor(state); yield return new WaitForSeconds(ClipLength(castorAnimator, state)); alternate = !alternate;
        }
    }

    private void StopIdle()
    { if (idleRoutine != null) StopCoroutine(idleRoutine); idleRoutine = null; }

    private void PlayCastor(string state, float speed = 1f)
    { castorAnimator.WriteDefaultValues(); castorAnimator.speed = speed; castorAnimator.Play(state, 0, 0f); castorAnimator.Update(0f); }

    private static void PlayEffect(Animator animator, string state, float speed = 1f)
    {
        // Effect objects are turned on here and turned off by the coroutine that waits out their
        // clip.
        animator.gameObject.SetActive(true);
        animator.WriteDefaultValues(); animator.speed = speed; animator.Play(state, 0, 0f); animator.Update(0f);
    }

    private AnimationClip Clip(string name)
    { var clips = castorAnimator.runtimeAnimatorController.animationClips; foreach (var c in clips) if (c.name == name) return c; return null; }

    /// <summary>
    /// Returns at least 0.05 s so callers that divide by the length or wait on it get a positive
    /// value; an unknown state falls back to 0.3 s.
    /// </summary>
    private static float ClipLength(Animator animator, string name)
    { var clips = animator.runtimeAnimatorController.animationClips; foreach (var c in clips) if (c.name == name) return Mathf.Max(0.05f, c.length); return 0.3f; }

    private void SetInput(bool ready)
    {
        // Dead games never accept input. Point and bark clicks are enabled only while there are
        // still points to select.
        canClick = ready && !gameIsDead; bool filling = canClick && hitCount < puncteDeLovit.Length;
        barkEvents.canProces = filling; foreach (var point in pointEvents) point.canProces = filling;
        // These flags follow the same rules as the ok and reset handlers, so the buttons stop
        // processing exactly when their handlers would reject the click.
        okEvents.canProces = canClick && hitCount > 0 && hitCount != lastRejectedCount; resetEvents.canProces = canClick && hitCount > 0;
    }

    private void PulseButton(Transform button, Vector3 scale)
    { var sequence = DOTween.Sequence().SetTarget(this); sequence.Append(button.DOScale(scale * 0.92f, 0.07f));
    sequence.Append(button.DOScale(scale, 0.15f).SetEase(Ease.OutBack)); }

    private GameObject CreateHitMark(Transform parent, int layer, int order)
    {
        var mark = new GameObject("Crăpătură lovitură"); mark.transform.SetParent(parent, false);
        // Local-space points keep the mark attached to its point's transform.
        var line = mark.AddComponent<LineRenderer>(); line.sharedMaterial = crackMaterial; line.useWorldSpace = false;
        line.widthMultiplier = 0.025f; line.numCornerVertices = 2;
        line.startColor = line.endColor = new Color(0.22f, 0.1f, 0.025f, 0.9f); line.sortingLayerID = layer; line.sortingOrder = order;
        // The path goes out and back through zero to draw several branches from the centre in one
        // line.
        var points = new[] { new Vector3(-0.2f, 0.18f), new Vector3(-0.06f, 0.07f), Vector3.zero, new Vector3(0.04f, -0.13f),
        new Vector3(0.17f, -0.22f), new Vector3(0.04f, -0.13f), Vector3.zero, new Vector3(0.13f, 0.08f), new Vector3(0.24f, 0.06f) };
        line.positionCount = points.Length; line.SetPositions(points); mark.SetActive(false); return mark;
    }

    private void SpawnGoodEffect(Vector3 point)
    {
        if (goodEffectPrefab == null) return;
        // Particles use the points' sorting layer at order 10 so they draw over the bark.
        var effect = Instantiate(goodEffectPrefab, point, Quaternion.identity, transform); int layer = pointSprites[0].sortingLayerID;
        foreach (var renderer in effect.GetComponentsInChildren<ParticleSystemRenderer>(true))
        { renderer.sortingLayerID = layer; renderer.sortingOrder = 10; }
    }

    /// <summary>
    /// A missing clip gives null, and Play skips null, so sounds are optional.
    /// </summary>
    private SoundClip RegisterSound(AudioClip clip) => clip == null ? null : sManager.addSound(clip, "SFX");
    private static void Play(SoundClip clip) { if (clip != null) clip.Play(); }

    private static IEnumerator AwaitTween(Tween tween)
    { while (tween != null && tween.IsActive() && !tween.IsComplete()) yield return null; }

    private bool ValidateSetup()
    {
        // The counts checked here are 5 number children, 6 bark stages, 6 points and 2 final
        // children; other methods index crapaturi[5] and use these sizes.
        bool ready = ture == 5 && lifeHUD != null && lifeHUD.hearts != null && lifeHUD.hearts.Length > 0
        && okButton != null && relistenButton != null && castorAnimator != null && castorFinal != null && ciocan != null
        && castorHead != null && castorHead.sprite != null && puffAnimator != null && hitEffectAnimator != null
        && castorAnimator.runtimeAnimatorController != null && puffAnimator.runtimeAnimatorController != null
        && hitEffectAnimator.runtimeAnimatorController != null && numere != null
        && numere.children != null && numere.children.Length == 5 && crapaturi != null && crapaturi.Length == 6
        && puncteDeLovit != null && puncteDeLovit.Length == 6 && finalBarkChildren != null && finalBarkChildren.Length == 2;
        // The element checks run only after the arrays are known to be non-null and of the right
        // length.
        if (ready) { foreach (var h in lifeHUD.hearts) ready &= h != null; foreach (var n in numere.children) ready &= n != null;
        foreach (var c in crapaturi) ready &= c != null && c.GetComponent<SpriteRenderer>() != null;
        // Each final child must be parented to the last bark stage.
        foreach (var child in finalBarkChildren) ready &= child != null && crapaturi[5] != null
        && child.transform.parent == crapaturi[5].transform;
        foreach (var p in puncteDeLovit) ready &= p != null && p.GetComponent<SpriteRenderer>() != null && p.GetComponent<Collider2D>() != null;
        ready &= okButton.GetComponent<Collider2D>() != null && relistenButton.GetComponent<Collider2D>() != null
        && ciocan.GetComponent<SpriteRenderer>() != null && ciocan.GetComponent<SpriteRenderer>().sprite != null;
        foreach (var state in new[] { "castorul_idle", "castorul_idle2", "castorul_happy", "castorul_happy2", "castor_hm",
        "castorul_hit1", "castorul_speriat" }) ready &= castorAnimator.HasState(0, Animator.StringToHash(state)) && Clip(state) != null;
        ready &= puffAnimator.HasState(0, Animator.StringToHash("puff")) && hitEffectAnimator.HasState(0, Animator.StringToHash("hit"));
        // The scared clip needs a positive frame rate for firstScaredMark and must be longer than
        // secondScaredMark.
        var scared = Clip("castorul_speriat"); ready &= scared != null && scared.frameRate > 0f && scared.length > secondScaredMark; }
        if (!ready) Debug.LogError("cap4game1: verifică referințele din SCRIPT (5 numere, 6 etape ale scoarței, cei 2 copii ai ultimei scoarțe, 6 puncte, capul castorului, ciocan și animații).", this);
        return ready;
    }

    /// <summary>
    /// Every tween is created with SetTarget(this), so this one call kills them all without
    /// completing them.
    /// </summary>
    private void OnDisable() { canClick = false; StopAllCoroutines(); DOTween.Kill(this, false); }

    private void OnDestroy()
    {
        if (okEvents != null) okEvents.MouseEvent -= OkButtonClicked;
        if (resetEvents != null) resetEvents.MouseEvent -= RelistenButtonClicked;
        // The bark surface was created by this script, so its object is destroyed along with the
        // generated hit marks and material copy.
        if (barkEvents != null) { barkEvents.MouseEvent -= PunctDeLovitClicked; Destroy(barkEvents.gameObject); }
        foreach (var point in pointEvents) if (point != null) point.MouseEvent -= PunctDeLovitClicked;
        if (hitMarks != null) foreach (var mark in hitMarks) if (mark != null) Destroy(mark);
        if (crackMaterial != null) Destroy(crackMaterial);
    }
}
