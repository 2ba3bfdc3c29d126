/*
 * Runs a snowball counting game in Unity: each round the mouse shows a random pile of snowballs,
 * the player adds rabbit snowballs with the plus button, and the OK button checks that the rabbit
 * has exactly one more. Start validates references, records original scales, positions and active
 * states, adds a tenth rabbit ball if needed, and wires the three buttons before DoStart opens the
 * first round. CheckAnswer waits for pending plus jumps, scores the answer, and runs
 * ThrowSnowball, which shares the projectile and followedHand fields with LateUpdate. It then
 * either starts another round or calls die. OnDestroy stops coroutines and tweens and puts the
 * recorded state back.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class Cap3Game1Script : MainGameScript
{
    /// <summary>
    /// The timing and height values are clamped again where they are used, so a value set below the
    /// attribute minimum still gives a positive duration and a non-negative height.
    /// </summary>
    [Header("Animatie")]
    [SerializeField] [Min(0.05f)] private float pickupDuration = 0.3f; // sec
    [SerializeField] [Min(0.05f)] private float flightDuration = 0.4f;  // sec
    [SerializeField] [Min(0f)] private float flightArcHeight = 2.3f;    // unitati
   [SerializeField] [Min(0.05f)] private float plusJumpDuration = 0.35f; // sec
    [SerializeField] [Min(0f)] private float plusJumpHeight = 1.2f;       // unitati

    public LifeHUD lifeHUD;
    public AudioClip goodFX, badFX, snowballFlyFX, snowballSplashFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public GameObject reloadButton, okButton, plusButton;
    public Animator mouseAnimator, iepureAnimator;
    public GameObject[] bulgariIepure, bulgariMouse, zapadaIepure, zapadaMouse;

    [Header("Referinte pentru aruncare")]
    [SerializeField] private SpriteRenderer bulgareManaIepure;
    [SerializeField] private SpriteRenderer bulgareManaMouse;
    [SerializeField] private Transform tintaIepure;
    [SerializeField] private Transform tintaMouse;

    /// <summary>
    /// RoundCount is the number of correct answers that wins; MaxBadAnswers must match the heart
    /// count, which ValidateReferences enforces.
    /// </summary>
    private const int RoundCount = 6, MaxBadAnswers = 5;
    /// <summary>
    /// The mouse count stays within 1..9, so the right answer stays within 2..10, which is why the
    /// rabbit side needs ten balls.
    /// </summary>
    private const int MaxMouseCount = 9, MaxRabbitCount = 10;
    private const string RabbitThrow = "rabbit_shoot";
    private const string MouseThrow = "mouse_hit";

    /// <summary>
    /// Balls in this list appear in list order as plus is pressed, so rabbitCount doubles as the
    /// index of the next ball.
    /// </summary>
    private readonly List<GameObject> rabbitBalls = new();
    /// <summary>
    /// Jump tweens are kept here so a reload can kill them mid-flight.
    /// </summary>
    private readonly List<Sequence> ballJumps = new();
    private MouseEventSystem okEvent, plusEvent, reloadEvent;
    private Sequence okTween, plusTween, reloadTween;
    private GameObject extraRabbitBall;
    /// <summary>
    /// projectile and followedHand are set by ThrowSnowball and read by LateUpdate to hold the ball
    /// in the throwing hand.
    /// </summary>
    private GameObject projectile;
    private Transform followedHand;
    private bool rabbitHandWasEnabled, mouseHandWasEnabled, initialized;

    /// <summary>
    /// ballsInFlight counts plus jumps that have not finished; CheckAnswer waits until it reaches
    /// zero.
    /// </summary>
    private int roundIndex, currentMouseCount, rabbitCount, ballsInFlight, badCount;
    private bool canClick;
    /// <summary>
    /// The stored local transforms serve as landing spots for plus jumps and as the values restored
    /// in OnDestroy.
    /// </summary>
    private readonly Dictionary<Transform, Vector3> originalScales = new(), originalPositions = new();
    private readonly Dictionary<GameObject, bool> originalActive = new();
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, snowballFlyFXClip, snowballSplashFXClip;

    void Start()
    {
        // On failure nothing is wired and initialized stays false, so the game does nothing and
        // OnDestroy leaves the hand renderers alone.
        if (!ValidateReferences()) return;
        RememberObjects(bulgariIepure); RememberObjects(bulgariMouse);
        RememberObjects(zapadaIepure); RememberObjects(zapadaMouse);
        originalActive[iepureAnimator.gameObject] = iepureAnimator.gameObject.activeSelf;
        originalActive[mouseAnimator.gameObject] = mouseAnimator.gameObject.activeSelf;
        originalScales[okButton.transform] = okButton.transform.localScale;
        originalScales[plusButton.transform] = plusButton.transform.localScale;
        originalScales[reloadButton.transform] = reloadButton.transform.localScale;
        // rabbitBalls must be filled before AddTenthRabbitBall, which averages their positions to
        // place the extra ball.
        rabbitBalls.AddRange(bulgariIepure);
        AddTenthRabbitBall();
        rabbitHandWasEnabled = bulgareManaIepure.enabled; mouseHandWasEnabled = bulgareManaMouse.enabled;
        // The hand renderers stay hidden; they only supply the sprite, sorting settings and hand
        // position for the thrown projectile.
        bulgareManaIepure.enabled = false; bulgareManaMouse.enabled = false;
        initialized = true;
        SetVisibleCount(zapadaIepure, 1); SetVisibleCount(zapadaMouse, 1);
        SoundManager.reset(); sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");
        snowballFlyFXClip = sManager.addSound(snowballFlyFX, "SFX");
        snowballSplashFXClip = sManager.addSound(snowballSplashFX, "SFX");
        okEvent = okButton.GetOrAddComponent<MouseEventSystem>();
        plusEvent = plusButton.GetOrAddComponent<MouseEventSystem>();
        reloadEvent = reloadButton.GetOrAddComponent<MouseEventSystem>();
        okEvent.MouseEvent += OkButtonClicked;
        plusEvent.MouseEvent += PlusButtonClicked;
        reloadEvent.MouseEvent += ReloadButtonClicked;
        DoStart();
    }

    private void DoStart()
    {
        // A zero count marks the first round, where Range(1, 10) gives 1..9.
        if (currentMouseCount == 0) currentMouseCount = Random.Range(1, MaxRabbitCount);
        else { int next = Random.Range(1, MaxMouseCount); if (next >= currentMouseCount) next++; currentMouseCount = next; }
        ResetRabbitBalls(); SetVisibleCount(bulgariMouse, currentMouseCount); PlayIdle();
        Debug.Log("cerinta: Soricelul are " + currentMouseCount + " bulgari. Pregateste-i iepurasului cu unul mai mult.");
        canClick = true;
    }

    private void OkButtonClicked(GameObject target, MouseEventType type)
    {
        // Clearing canClick blocks all three buttons until DoStart sets it again after the answer
        // plays out.
        if (type != MouseEventType.CLICK || !canClick || gameIsDead || rabbitCount == 0) return;
        canClick = false; PulseButton(okButton.transform, ref okTween); StartCoroutine(CheckAnswer());
    }

    private void PlusButtonClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead || rabbitCount >= MaxRabbitCount) return;
        PulseButton(plusButton.transform, ref plusTween);
        // With rabbitCount at 0 this takes rabbitBalls[0] and leaves the count at 1; the guard
        // above keeps the index below ten.
        Transform ball = rabbitBalls[rabbitCount++].transform;
        Vector3 originalScale = originalScales[ball];
        // DOJump moves in world space, so the stored local position is converted through the
        // parent.
        Vector3 landing = ball.parent != null ? ball.parent.TransformPoint(originalPositions[ball]) : originalPositions[ball];
        // The ball starts at the plus button at 55% size and grows back to full size over the
        // first half of the jump.
        ball.position = plusButton.transform.position;
        ball.localScale = originalScale * 0.55f;
        ball.gameObject.SetActive(true);
        ballsInFlight++;
        float duration = Mathf.Max(0.05f, plusJumpDuration);
        Sequence jump = DOTween.Sequence().SetTarget(this);
        ballJumps.Add(jump);
        jump.Append(ball.DOJump(landing, Mathf.Max(0f, plusJumpHeight), 1, duration, false).SetEase(Ease.Linear));
        jump.Join(ball.DOScale(originalScale, duration * 0.5f).SetEase(Ease.OutQuad));
        jump.OnComplete(() =>
        {
            // Snapping to the stored local values after the tween removes any drift from the
            // world-space jump.
            ball.localPosition = originalPositions[ball];
            ball.localScale = originalScale;
            ballsInFlight--;
            ballJumps.Remove(jump);
        });
    }

    private void ReloadButtonClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        PulseButton(reloadButton.transform, ref reloadTween); ResetRabbitBalls();
    }

    private void ResetRabbitBalls()
    {
        // Kill(false) does not run OnComplete, so the in-flight counter is zeroed directly below
        // instead of being decremented by the callbacks.
        foreach (Sequence jump in ballJumps) if (jump.IsActive()) jump.Kill(false);
        ballJumps.Clear();
        ballsInFlight = 0;
        rabbitCount = 0;
        foreach (GameObject ball in rabbitBalls)
        {
            ball.transform.localPosition = originalPositions[ball.transform];
            ball.transform.localScale = originalScales[ball.transform];
            ball.SetActive(false);
        }
    }

    IEnumerator CheckAnswer()
    {
        while (ballsInFlight > 0) yield return null;
        bool correct = rabbitCount == currentMouseCount + 1;
        sManager.Play(correct ? goodFXClip : badFXClip);
        // The life count is read first so a correct answer still has a value; on a wrong answer
        // decreaseLifes supplies the remaining lives.
        int lifesAvailable = lifeHUD._currentLifes;
        if (!correct) { badCount++; lifesAvailable = lifeHUD.decreaseLifes(); }
        Animator receiver = correct ? mouseAnimator : iepureAnimator;
        // hits counts rounds won including this one when correct, or wrong answers so far when
        // not; lastSnow marks the sixth win, the fifth miss or no lives left.
        int hits = correct ? roundIndex + 1 : badCount;
        GameObject[] snow = correct ? zapadaMouse : zapadaIepure;
        bool lastSnow = correct ? hits >= RoundCount : hits >= MaxBadAnswers || lifesAvailable <= 0;

        yield return ThrowSnowball(correct);
        if (correct && goodEffectPrefab != null) Instantiate(goodEffectPrefab, tintaMouse.position, Quaternion.identity);
        if (!lastSnow)
        {
            // Two of the splash state names differ from their clip names, so the clip name used
            // for timing is mapped separately; an unmatched name falls back to one second in
            // ClipDuration.
            string snowState = correct ? (Random.value < 0.5f ? "mouse_splash1" : "mouse_splash_1") : (Random.value < 0.5f ? "rabiit splash" : "rabbit_splash_2");
            string clipName = snowState == "mouse_splash_1" ? "mouse_splash2" : snowState == "rabiit splash" ? "rabiit_splash" : snowState;
            PlayState(receiver, snowState); yield return new WaitForSeconds(ClipDuration(receiver, clipName));
        }
        // Snow patch 1 appears on the third hit and the last patch on the final hit; with three
        // patches the final hit reveals index 2.
        if (hits == 3) RevealSnow(snow, 1); else if (lastSnow) RevealSnow(snow, snow.Length - 1);
        // Hiding the receiver makes PlayState skip it from then on, since it checks
        // isActiveAndEnabled.
        if (lastSnow) receiver.gameObject.SetActive(false);
        PlayState(correct ? iepureAnimator : mouseAnimator, correct ? "rabbit_happy" : "mouse_happy");
        if (!lastSnow) PlayState(receiver, correct ? "mouse_sad" : "rabbit_sad");
        // The pause waits for the longer of the two reaction clips.
        float finalPose = Mathf.Max(ClipDuration(iepureAnimator, correct ? "rabbit_happy" : "rabbit_sad"), ClipDuration(mouseAnimator, correct ? "mouse_sad" : "mouse_happy"));
        bool finished = lastSnow || (correct && roundIndex + 1 == RoundCount);
        yield return new WaitForSeconds(finished ? 3f : finalPose + 0.4f);
        if (correct) roundIndex++;
        // die receives 1 when the last answer was correct and 0 otherwise.
        if (finished) die(correct ? 1 : 0); else DoStart();
    }

    /// <summary>
    /// Moves a snowball in three phases: a short arc from the pile into the thrower's hand, a hold
    /// in the hand while the throw animation plays, and an arcing flight to the target.
    /// </summary>
    IEnumerator ThrowSnowball(bool rabbitThrows)
    {
        // The source is the thrower's last visible ball; both indexes are at least 0 because OK
        // needs rabbitCount above zero and the mouse count is at least 1.
        GameObject source = rabbitThrows ? rabbitBalls[rabbitCount - 1] : bulgariMouse[currentMouseCount - 1];
        SpriteRenderer hand = rabbitThrows ? bulgareManaIepure : bulgareManaMouse;
        Transform target = rabbitThrows ? tintaMouse : tintaIepure;
        Animator thrower = rabbitThrows ? iepureAnimator : mouseAnimator;

        projectile = new GameObject("BulgareAruncat");
        SpriteRenderer renderer = projectile.AddComponent<SpriteRenderer>();
        renderer.sprite = hand.sprite; renderer.sharedMaterial = hand.sharedMaterial;
        // Raising the sorting order by MaxRabbitCount draws the projectile above the ball piles.
        renderer.sortingLayerID = hand.sortingLayerID; renderer.sortingOrder = hand.sortingOrder + MaxRabbitCount;
        projectile.transform.position = source.transform.position;
        // The new object has no parent, so the source's world scale can be used directly as its
        // local scale.
        projectile.transform.localScale = source.transform.lossyScale;
        source.SetActive(false);

        Vector3 startScale = projectile.transform.localScale, handScale = hand.transform.lossyScale;
        Vector3 start = projectile.transform.position;
        float duration = Mathf.Max(0.05f, pickupDuration), elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float progress = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            // The added lift 1.2·p·(1−p) peaks at 0.3 units halfway through the pickup.
            projectile.transform.position = Vector3.Lerp(start, hand.transform.position, progress) + Vector3.up * (1.2f * progress * (1f - progress));
            projectile.transform.localScale = Vector3.Lerp(startScale, handScale, progress);
            yield return null;
        }

        // From here LateUpdate copies the hand's pose each frame, after the animator has moved the
        // hand.
        followedHand = hand.transform;
        PlayState(thrower, rabbitThrows ? RabbitThrow : MouseThrow, false);
        // The release delay is fixed for each thrower rather than read from the clip.
        yield return new WaitForSeconds(rabbitThrows ? 0.525f : 1.0166667f);

        projectile.transform.position = hand.transform.position;
        followedHand = null;
        start = projectile.transform.position;
        duration = Mathf.Max(0.05f, flightDuration); elapsed = 0f;
        sManager.Play(snowballFlyFXClip);
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsed / duration);
            // The lift 4·h·p·(1−p) peaks at exactly h halfway; with the default 2.3 the ball
            // passes 2.3 units above the midpoint of the straight line.
            projectile.transform.position = Vector3.Lerp(start, target.position, progress) + Vector3.up * (Mathf.Max(0f, flightArcHeight) * 4f * progress * (1f - progress));
            // The projectile spins one full turn per second, in opposite directions for the two
            // throwers.
            projectile.transform.Rotate(0f, 0f, (rabbitThrows ? -360f : 360f) * Time.deltaTime);
            yield return null;
        }
        sManager.Play(snowballSplashFXClip);
        Destroy(projectile); projectile = null;
    }

    void LateUpdate()
    {
        if (followedHand == null || projectile == null) return;
        projectile.transform.position = followedHand.position;
        projectile.transform.rotation = followedHand.rotation;
        projectile.transform.localScale = followedHand.lossyScale;
    }

    private void PlayIdle() { PlayState(iepureAnimator, "rabbit_idle"); PlayState(mouseAnimator, "mouse_idle"); }

    private static void PlayState(Animator animator, string state, bool blend = true)
    {
        if (!animator.isActiveAndEnabled) return;
        if (blend) { animator.CrossFadeInFixedTime(state, 0.07f, 0, 0f); return; }
        // Update(0) applies the first frame at once, so the hand is already posed when the
        // projectile snaps to it.
        animator.Play(state, 0, 0f); animator.Update(0f);
    }

    /// <summary>
    /// Adds the 0.07 s crossfade to the clip length and falls back to one second when no clip has
    /// that name.
    /// </summary>
    private static float ClipDuration(Animator animator, string name)
    {
        foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            if (clip.name == name) return clip.length + 0.07f;
        return 1f;
    }

    private void RevealSnow(GameObject[] snow, int index)
    {
        if (index < 0 || index >= snow.Length) return;
        Transform item = snow[index].transform; item.gameObject.SetActive(true);
        // The patch pops from 85% to full size; targeting this component lets OnDestroy kill the
        // tween.
        Vector3 scale = originalScales[item]; item.localScale = scale * 0.85f; item.DOScale(scale, 0.25f).SetEase(Ease.OutBack).SetTarget(this);
    }

    private void PulseButton(Transform button, ref Sequence tween)
    {
        // Killing the previous pulse and resetting the scale first keeps rapid clicks from
        // shrinking the button step by step.
        if (tween != null) tween.Kill();
        Vector3 scale = originalScales[button];
        button.localScale = scale;
        tween = DOTween.Sequence().SetTarget(this);
        tween.Append(button.DOScale(scale * 0.9f, 0.07f).SetEase(Ease.OutQuad));
        tween.Append(button.DOScale(scale, 0.12f).SetEase(Ease.OutBack));
    }

    private void RememberObjects(GameObject[] objects)
    {
        foreach (GameObject item in objects)
        {
            originalScales[item.transform] = item.transform.localScale;
            originalPositions[item.transform] = item.transform.localPosition;
            originalActive[item] = item.activeSelf;
        }
    }

    private static void SetVisibleCount(IList<GameObject> objects, int count)
    {
        // The first count objects are shown and the rest hidden; a count beyond the length shows
        // all.
        for (int i = 0; i < objects.Count; i++) objects[i].SetActive(i < count);
    }

    /// <summary>
    /// Clones the first rabbit ball and places it at the average position of the pile, raised to
    /// 0.75 of a sprite height above the highest ball; with balls topping out at y = 1 and sprite
    /// height 0.4, it sits at y = 1.3.
    /// </summary>
    private void AddTenthRabbitBall()
    {
        if (rabbitBalls.Count >= MaxRabbitCount) return;
        GameObject template = rabbitBalls[0];
        extraRabbitBall = Instantiate(template, template.transform.parent);
        extraRabbitBall.name = "BulgareIepure10";
        Vector3 center = Vector3.zero;
        float topY = float.NegativeInfinity;
        foreach (GameObject ball in rabbitBalls) { center += ball.transform.position; topY = Mathf.Max(topY, ball.transform.position.y); }
        center /= rabbitBalls.Count;
        center.y = topY + template.GetComponent<SpriteRenderer>().bounds.size.y * 0.75f;
        extraRabbitBall.transform.position = center;
        rabbitBalls.Add(extraRabbitBall);
        // The clone gets no originalActive entry; OnDestroy destroys it instead of restoring it.
        originalScales[extraRabbitBall.transform] = extraRabbitBall.transform.localScale;
        originalPositions[extraRabbitBall.transform] = extraRabbitBall.transform.localPosition;
    }

    private bool ValidateReferences()
    {
        // Needs exactly five hearts, a collider on reload, animator controllers, at least nine
        // balls on each side, at least three snow patches on each side and a SpriteRenderer on the
        // first rabbit ball.
        if (lifeHUD == null || lifeHUD.hearts == null || lifeHUD.hearts.Length != MaxBadAnswers || reloadButton == null || reloadButton.GetComponent<Collider2D>() == null || okButton == null || plusButton == null
            || mouseAnimator == null || iepureAnimator == null || mouseAnimator.runtimeAnimatorController == null || iepureAnimator.runtimeAnimatorController == null
            || bulgareManaIepure == null || bulgareManaMouse == null || tintaIepure == null || tintaMouse == null
            || !HasObjects(bulgariIepure, MaxMouseCount) || !HasObjects(bulgariMouse, MaxMouseCount) || !HasObjects(zapadaIepure, 3) || !HasObjects(zapadaMouse, 3)
            || bulgariIepure[0].GetComponent<SpriteRenderer>() == null)
        {
            Debug.LogError("Cap3Game1: completeaza referintele din SCRIPT (inclusiv LifeHUD cu 5 inimi, reload, mainile si tintele aruncarii).", this);
            return false;
        }
        return true;
    }

    private static bool HasObjects(GameObject[] objects, int minimum)
    {
        // A null array, a short array or any null element fails.
        if (objects == null || objects.Length < minimum) return false;
        foreach (GameObject item in objects) if (item == null) return false;
        return true;
    }

    void OnDestroy()
    {
        canClick = false;
        // Coroutines and tweens are stopped before the restore loops so nothing moves the objects
        // again afterwards.
        StopAllCoroutines();
        DOTween.Kill(this, false);
        if (okEvent != null) okEvent.MouseEvent -= OkButtonClicked;
        if (plusEvent != null) plusEvent.MouseEvent -= PlusButtonClicked;
        if (reloadEvent != null) reloadEvent.MouseEvent -= ReloadButtonClicked;
        if (projectile != null) Destroy(projectile);
        foreach (KeyValuePair<Transform, Vector3> item in originalScales) if (item.Key != null) item.Key.localScale = item.Value;
        foreach (KeyValuePair<Transform, Vector3> item in originalPositions) if (item.Key != null) item.Key.localPosition = item.Value;
        foreach (KeyValuePair<GameObject, bool> item in originalActive) if (item.Key != null) item.Key.SetActive(item.Value);
        if (extraRabbitBall != null) Destroy(extraRabbitBall);
        if (initialized)
        {
            if (bulgareManaIepure != null) bulgareManaIepure.enabled = rabbitHandWasEnabled;
            if (bulgareManaMouse != null) bulgareManaMouse.enabled = mouseHandWasEnabled;
        }
    }
}
