/*
 * Runs a round-based listening game in which a spoken request names one of three snowflake sizes
 * and the player clicks the matching flake. Start checks the scene references, registers sounds
 * and click handlers, and caches transforms. DoStart sets up one round from the rounds built by
 * Cap5Game2Rules, grows the flakes and plays the request. FlakeClicked then hands off to
 * GoodAnswer, which pulls Perla one step toward the shore and starts the next round, or to
 * BadAnswer, which costs a life and cracks the ice. LateUpdate rebuilds the characters and the
 * rope every frame from the cached state, and SetInput gates every click through canClick.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using EduUtils;
using EduUtils.Events;
using EduUtils.Sound;
using EduUtils.Interface;
using EduUtils.Visual;
using EduUtils.GameUtil;
using DG.Tweening;

public class Cap5Game2Script : MainGameScript
{
    /// <summary>
    /// Its decreaseLifes result decides in BadAnswer whether the game ends with die(0).
    /// </summary>
    public LifeHUD lifeHUD;
    /// <summary>
    /// ValidateSetup rejects the setup unless this is exactly 6.
    /// </summary>
    public int ture = 6;
    [Tooltip("Mic, mijlociu, mare. Pana sunt disponibile, cerintele sunt simulate.")]
    public AudioClip[] sizeFX = new AudioClip[3];
    public AudioClip goodFX;
    public AudioClip badFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public Animator perlaAnimator;
    public Animator ariciAnimator;
    public GameObject relistenButton;
    public ObjectSequence[] fulgi;
    public MultiDimensionalSpriteArray[] fulgiTypes;
    public GameObject efect;
    public Camera gameCamera;
    public SpriteRenderer ropeSprite;
    public Transform perlaRopeAnchor;
    public Transform ariciRopeAnchor;
    public float pullDuration = 1.1f;
    public float shoreDistance = 3.0f;

    /// <summary>
    /// Read by both click handlers; set only through SetInput, which keeps it false once gameIsDead
    /// is set.
    /// </summary>
    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip;
    private SoundClip badFXClip;
    private SoundClip[] requests = new SoundClip[3];
    private MouseEventSystem[] flakeEvents = new MouseEventSystem[3];
    private MouseEventSystem replayEvent;
    private AudibleSound playingRequest;
    private CircleCollider2D[] flakeColliders = new CircleCollider2D[3];
    /// <summary>
    /// Marks wrong flakes for the current round so they cannot be clicked again; DoStart clears it.
    /// </summary>
    private bool[] rejectedAnswers = new bool[3];
    private GameObject[] flakeObjects = new GameObject[3];
    private Vector3[] flakeScales = new Vector3[3];
    /// <summary>
    /// Indexed by the flake's type, not by its size: type 0 keeps full scale and type 2 is drawn at
    /// 0.6.
    /// </summary>
    private float[] sizeFactors = { 1.0f, 0.8f, 0.6f };
    private string[] sizeNames = { "mic", "mijlociu", "mare" };
    private Cap5Game2Rules.Round[] rounds;
    private int roundIndex;
    private bool initialized;
    /// <summary>
    /// The position LateUpdate forces onto Perla each frame; only the GoodAnswer tween moves it.
    /// </summary>
    private Vector3 perlaPosition;
    private Vector3 perlaStart;
    private Vector3 perlaEnd;
    private Vector3 perlaScale;
    private Vector3 ariciPosition;
    private Vector3 ariciScale;
    private Quaternion perlaRotation;
    private Quaternion ariciRotation;
    private Quaternion effectRotation;
    private Vector3 effectScale;
    private Vector3 replayScale;
    private Vector3 perlaRopeGripOffset;
    /// <summary>
    /// Vertical offset added to the rope's midpoint, animated by BadAnswer and reset to zero when
    /// that animation ends.
    /// </summary>
    private float ropeShake;
    private Tween clickEffectTween;
    private int iceSortingLayerID;
    private int iceSortingOrder;

    void Start()
    {
        // With a missing reference nothing is registered and initialized stays false, so
        // LateUpdate does nothing and no round starts.
        if (!ValidateSetup()) return;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = goodFX != null ? sManager.addSound(goodFX, "SFX") : null;
        badFXClip = badFX != null ? sManager.addSound(badFX, "SFX") : null;
        for (int size = 0; size < 3; size++)
        {
            // A missing voice clip leaves requests[size] null, and SpeakRequest then just waits
            // instead of playing a sound.
            if (sizeFX != null && size < sizeFX.Length && sizeFX[size] != null)
                requests[size] = sManager.addSound(sizeFX[size], "VOICE");
            flakeObjects[size] = fulgi[size].gameObject;
            flakeScales[size] = fulgi[size].transform.localScale;
            flakeColliders[size] = flakeObjects[size].GetComponent<CircleCollider2D>();
            flakeEvents[size] = flakeObjects[size].GetOrAddComponent<MouseEventSystem>();
            flakeEvents[size].hasDoubleClick = false;
            flakeEvents[size].MouseEvent += FlakeClicked;
            fulgi[size].startRandom = false;
            // Each flake is raised one unit and shrunk to zero; it stays hidden until ScaleFlakes
            // grows it back to the cached scale.
            fulgi[size].transform.position += Vector3.up;
            fulgi[size].transform.localScale = Vector3.zero;
            for (int type = 0; type < 3; type++)
            {
                fulgiTypes[size][type].startRandom = false;
                // The type children are shrunk once here, so the collider radius set in DoStart
                // has to apply the same factor.
                fulgiTypes[size][type].transform.localScale *= sizeFactors[type];
            }
        }
        replayEvent = relistenButton.GetOrAddComponent<MouseEventSystem>();
        replayEvent.hasDoubleClick = false;
        replayEvent.MouseEvent += ReplayClicked;
        replayScale = relistenButton.transform.localScale;
        perlaPosition = perlaAnimator.transform.position;
        perlaScale = perlaAnimator.transform.localScale;
        perlaRotation = perlaAnimator.transform.rotation;
        CacheIceSorting();
        // AlwaysAnimate keeps the characters animating even when their renderers are off screen.
        perlaAnimator.cullingMode = ariciAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        ariciPosition = ariciAnimator.transform.position;
        ariciScale = ariciAnimator.transform.localScale;
        ariciRotation = ariciAnimator.transform.rotation;
        // The grip point sits level with the rope sprite's centre and is stored in Perla's anchor
        // space, so LateUpdate can follow the anchor as Perla moves.
        Vector3 ropeGrip = perlaRopeAnchor.position;
        ropeGrip.y = ropeSprite.bounds.center.y;
        perlaRopeGripOffset = perlaRopeAnchor.InverseTransformPoint(ropeGrip);
        float rightViewLimit = gameCamera.ViewportToWorldPoint(new Vector3(1, 0.5f,
            Mathf.Abs(gameCamera.transform.position.z - perlaPosition.z))).x;
        // Keeps Perla at least 2.7 times her horizontal scale inside the right edge of the view,
        // measured at her depth.
        perlaPosition.x = Mathf.Min(perlaPosition.x, rightViewLimit - 2.7f * Mathf.Abs(perlaScale.x));
        perlaStart = perlaPosition;
        // The pull ends shoreDistance units left of Aricel, at Perla's own height and depth.
        perlaEnd = new Vector3(ariciPosition.x - shoreDistance, perlaPosition.y, perlaPosition.z);
        effectScale = efect.transform.localScale;
        effectRotation = efect.transform.localRotation;
        efect.SetActive(false);
        // Unity's random generator supplies the seed, so each session gets a new set of rounds.
        rounds = Cap5Game2Rules.Build(new System.Random(Random.Range(0, int.MaxValue)));
        initialized = true;
        // Runs after initialized is set so the idle poses start together with the first LateUpdate
        // placement.
        PlayIdle();
        StartCoroutine(DoStart());
    }

    IEnumerator DoStart()
    {
        // Input stays off until SpeakRequest finishes the request.
        SetInput(false);
        System.Array.Clear(rejectedAnswers, 0, rejectedAnswers.Length);
        Cap5Game2Rules.Round round = rounds[roundIndex];
        for (int size = 0; size < 3; size++)
        {
            fulgi[size].transform.localScale = flakeScales[size];
            // Reverses the size index into a child index. For example, Sizes[size] = 0 gives type
            // 2, whose sprites were shrunk to 0.6 in Start.
            int type = 2 - round.Sizes[size];
            fulgi[size].setCurrentChildIndex(type);
            ObjectSequence sequence = fulgiTypes[size][type];
            sequence.setCurrentChildIndex(round.Type);
            SpriteRenderer renderer = sequence.CurrentChild.GetComponent<SpriteRenderer>();
            // The scale is restored first so that InverseTransformPoint and the sprite bounds are
            // measured at full size. It is set back to zero afterwards so ScaleFlakes can grow the
            // flake in.
            flakeColliders[size].offset = fulgi[size].transform.InverseTransformPoint(renderer.bounds.center);
            // For a 2 by 1.5 sprite with type 2, the radius is 2 × 0.6 × 0.5 = 0.6.
            flakeColliders[size].radius = Mathf.Max(renderer.sprite.bounds.size.x,
                renderer.sprite.bounds.size.y) * sizeFactors[type] * 0.5f;
            fulgi[size].transform.localScale = Vector3.zero;
        }
        yield return ScaleFlakes(true);
        yield return SpeakRequest();
    }

    void FlakeClicked(GameObject target, MouseEventType type)
    {
        // Ignores non-click events, clicks while input is off, and clicks after the game has
        // ended.
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        int index = System.Array.IndexOf(flakeObjects, target);
        // A target that is not one of the three flakes, or a flake already rejected this round, is
        // ignored.
        if (index < 0 || rejectedAnswers[index]) return;
        SetInput(false);
        ShowClickEffect(index);
        // A round may contain more than one flake whose size equals Target; any of them counts as
        // correct.
        if (rounds[roundIndex].Sizes[index] == rounds[roundIndex].Target)
            StartCoroutine(GoodAnswer(index));
        else
        {
            rejectedAnswers[index] = true;
            StartCoroutine(BadAnswer(index));
        }
    }

    void ReplayClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        SetInput(false);
        // Only a visual press on the button; the replay itself is handled by SpeakRequest, which
        // turns input back on.
        Sequence pulse = DOTween.Sequence().SetTarget(this);
        pulse.Append(relistenButton.transform.DOScale(replayScale * 0.9f, 0.08f));
        pulse.Append(relistenButton.transform.DOScale(replayScale, 0.18f).SetEase(Ease.OutBack));
        StartCoroutine(SpeakRequest());
    }

    IEnumerator SpeakRequest()
    {
        int target = rounds[roundIndex].Target;
        Debug.Log("cerinta: Alege fulgul " + sizeNames[target]);
        if (requests[target] != null)
        {
            // Kept so OnDisable can stop a request that is still playing.
            playingRequest = requests[target].Play();
            yield return new WaitForSeconds(requests[target].Length);
            playingRequest = null;
        }
        else
        {
            yield return new WaitForSeconds(0.8f);
        }
        SetInput(true);
    }

    IEnumerator ScaleFlakes(bool show)
    {
        Sequence scale = DOTween.Sequence().SetTarget(this);
        // Starts are staggered by 0.06 seconds, so all three flakes finish after 0.12 + 0.26 =
        // 0.38 seconds.
        for (int size = 0; size < 3; size++)
            scale.Insert(size * 0.06f, fulgi[size].transform
                .DOScale(show ? flakeScales[size] : Vector3.zero, 0.26f)
                .SetEase(show ? Ease.OutBack : Ease.InBack));
        while (scale.IsActive() && !scale.IsComplete()) yield return null;
    }

    IEnumerator GoodAnswer(int index)
    {
        if (goodFXClip != null) goodFXClip.Play();
        SpawnStars(fulgi[index].transform.position);
        yield return ScaleFlakes(false);
        // Lower pull durations are raised to 0.4 seconds.
        float duration = Mathf.Max(0.4f, pullDuration);
        PlayPair("Perla_avanseaza", "Aricel_trage", duration);
        Vector3 from = perlaPosition;
        // Each correct answer moves Perla a further 1/rounds.Length of the way from start to end.
        // With six rounds, the second correct answer lands her at 2/6 of the distance.
        Vector3 destination = Vector3.Lerp(perlaStart, perlaEnd, (roundIndex + 1f) / rounds.Length);
        Tween travel = DOVirtual.Float(0f, 1f, duration, progress =>
            perlaPosition = Vector3.Lerp(from, destination, progress))
            .SetEase(Ease.InOutSine).SetTarget(this);
        while (travel.IsActive() && !travel.IsComplete()) yield return null;
        // Snaps exactly onto the destination in case the tween stopped short.
        perlaPosition = destination;
        roundIndex++;
        PlayIdle();
        // roundIndex has already been incremented, so equality means the final round was just
        // answered.
        if (roundIndex == rounds.Length)
        {
            PlayAnimation(perlaAnimator, "Perla_happy", 1f);
            SpawnStars(perlaPosition + Vector3.down * 1.7f);
            yield return new WaitForSeconds(ClipLength(perlaAnimator, "Perla_happy") + 0.6f);
            die(1);
        }
        else
        {
            while (clickEffectTween != null && clickEffectTween.IsActive() && !clickEffectTween.IsComplete()) yield return null;
            yield return DoStart();
        }
    }

    IEnumerator BadAnswer(int index)
    {
        if (badFXClip != null) badFXClip.Play();
        // No further input is possible after this call if it returns zero or less, because input
        // is not re-enabled on that path.
        int lives = lifeHUD.decreaseLifes();
        PlayPair("Perla_gresit", "Aricel_gresit", 1f);
        Sequence wrongFlake = DOTween.Sequence().SetTarget(this);
        wrongFlake.Append(fulgi[index].transform.DOScale(flakeScales[index] * 0.87f, 0.08f));
        wrongFlake.Append(fulgi[index].transform.DOScale(flakeScales[index], 0.18f).SetEase(Ease.OutBack));
        CreateIceCracks();
        Tween shake = DOVirtual.Float(0f, 1f, 1f, progress =>
        {
            // Sin(progress × 16π) gives eight full oscillations over one second, with an amplitude
            // of 0.12 that falls linearly to zero.
            ropeShake = Mathf.Sin(progress * Mathf.PI * 16f) * 0.12f * (1f - progress);
        }).SetEase(Ease.Linear).SetTarget(this);
        while (shake.IsActive() && !shake.IsComplete()) yield return null;
        // Clears any remainder left in the shake offset so the rope sits straight again.
        ropeShake = 0f;
        if (lives <= 0)
        {
            die(0);
            yield break;
        }
        PlayIdle();
        SetInput(true);
    }

    void SetInput(bool active)
    {
        canClick = active && !gameIsDead;
        for (int size = 0; size < 3; size++)
            if (flakeEvents[size] != null)
                flakeEvents[size].canProces = canClick && !rejectedAnswers[size];
        if (replayEvent != null) replayEvent.canProces = canClick;
    }

    void PlayIdle()
    {
        PlayAnimation(perlaAnimator, "Perla_idle", 1f);
        PlayAnimation(ariciAnimator, "Aricel_idle", 1f);
    }

    void PlayPair(string perla, string arici, float duration)
    {
        // Speed scales the clip to fit the requested duration. A 2.2-second clip with duration 1.1
        // plays at speed 2.
        PlayAnimation(perlaAnimator, perla, ClipLength(perlaAnimator, perla) / duration);
        PlayAnimation(ariciAnimator, arici, ClipLength(ariciAnimator, arici) / duration);
    }

    static void PlayAnimation(Animator animator, string state, float speed)
    {
        animator.speed = speed;
        // Restarts the state from time zero on layer 0, and Update(0) applies the first frame at
        // once.
        animator.Play(state, 0, 0f);
        animator.Update(0f);
    }

    static float ClipLength(Animator animator, string state)
    {
        foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            if (clip.name == state) return clip.length;
        // Falls back to 1 when no clip has that name, so the speed becomes 1 / duration.
        return 1f;
    }

    /// <summary>
    /// Runs after the Animators have written this frame's poses. It overwrites the characters' root
    /// transforms with the cached values, then stretches the rope between the two anchors.
    /// </summary>
    void LateUpdate()
    {
        if (!initialized) return;
        perlaAnimator.transform.SetPositionAndRotation(perlaPosition, perlaRotation);
        perlaAnimator.transform.localScale = perlaScale;
        ariciAnimator.transform.SetPositionAndRotation(ariciPosition, ariciRotation);
        ariciAnimator.transform.localScale = ariciScale;
        Vector3 grip = perlaRopeAnchor.TransformPoint(perlaRopeGripOffset);
        Vector3 hook = ariciRopeAnchor.position;
        Vector3 difference = hook - grip;
        Transform ropeTransform = ropeSprite.transform;
        // Rotates the rope to point from the grip to the hook.
        ropeTransform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg);
        // Stretches the sprite's width to the anchor distance, divided by the parent's scale. A
        // distance of 4 with a 2-unit sprite and a parent scale of 0.5 gives an x scale of 4.
        ropeTransform.localScale = new Vector3(difference.magnitude / ropeSprite.sprite.bounds.size.x /
            Mathf.Abs(ropeTransform.parent.lossyScale.x), 1.0f, 1.0f);
        // Centres the sprite's bounds on the midpoint, lifted by the shake offset. Subtracting the
        // transformed bounds centre corrects for a sprite pivot that is not centred.
        ropeTransform.position = ((grip + hook) * 0.5f + Vector3.up * ropeShake) -
            ropeTransform.TransformVector(ropeSprite.sprite.bounds.center);
    }

    Vector3 FeetPosition()
    {
        // Places the feet 4.9 times Perla's vertical scale below her position; the ice cracks
        // appear there.
        return perlaPosition + Vector3.down * (4.9f * Mathf.Abs(perlaScale.y));
    }

    void ShowClickEffect(int index)
    {
        // Kills an unfinished pulse so that two sequences never drive efect at once.
        if (clickEffectTween != null && clickEffectTween.IsActive()) clickEffectTween.Kill();
        efect.transform.position = fulgi[index].transform.position;
        efect.transform.localScale = Vector3.zero;
        efect.transform.localRotation = effectRotation;
        efect.SetActive(true);
        Sequence pulse = DOTween.Sequence().SetTarget(this);
        clickEffectTween = pulse;
        // Uses the same test as FlakeClicked to choose the long pulse for a correct answer.
        if (rounds[roundIndex].Sizes[index] == rounds[roundIndex].Target)
        {
            // The scale steps take 0.12 + 4 × 0.24 + 0.05 = 1.13 seconds, with a one-second spin
            // inserted at 0.12. The final shrink makes about 1.28 seconds in all.
            pulse.Append(efect.transform.DOScale(effectScale, 0.12f).SetEase(Ease.OutBack));
            pulse.Append(efect.transform.DOScale(effectScale * 1.12f, 0.24f).SetEase(Ease.InOutSine));
            pulse.Append(efect.transform.DOScale(effectScale * 0.93f, 0.24f).SetEase(Ease.InOutSine));
            pulse.Append(efect.transform.DOScale(effectScale * 1.10f, 0.24f).SetEase(Ease.InOutSine));
            pulse.Append(efect.transform.DOScale(effectScale, 0.24f).SetEase(Ease.InOutSine));
            pulse.AppendInterval(0.05f);
            pulse.Insert(0.12f, efect.transform.DOLocalRotate(effectRotation.eulerAngles + Vector3.forward *
                360f, 1f, RotateMode.FastBeyond360).SetEase(Ease.Linear));
            pulse.Append(efect.transform.DOScale(Vector3.zero, 0.15f).SetEase(Ease.InSine));
        }
        else
        {
            // The short version grows the effect, holds it briefly and shrinks it, taking 0.42
            // seconds in total.
            pulse.Append(efect.transform.DOScale(effectScale, 0.12f).SetEase(Ease.OutBack));
            pulse.AppendInterval(0.15f);
            pulse.Append(efect.transform.DOScale(Vector3.zero, 0.15f).SetEase(Ease.InSine));
        }
        // Only runs when the sequence completes, so a pulse killed early leaves efect active until
        // the next ShowClickEffect call.
        pulse.OnComplete(() => efect.SetActive(false));
    }

    void SpawnStars(Vector3 position)
    {
        if (goodEffectPrefab != null) Instantiate(goodEffectPrefab, position, Quaternion.identity);
    }

    void CacheIceSorting()
    {
        SpriteRenderer lowest = null;
        // Looks for the renderer that draws lowest among Perla's sprites, first by sorting layer
        // order, then by sorting order within the same layer, skipping renderers with no sprite.
        foreach (SpriteRenderer renderer in perlaAnimator.GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (renderer.sprite == null) continue;
            if (lowest == null
                || SortingLayer.GetLayerValueFromID(renderer.sortingLayerID) < SortingLayer.GetLayerValueFromID(lowest.sortingLayerID)
                || (renderer.sortingLayerID == lowest.sortingLayerID && renderer.sortingOrder < lowest.sortingOrder))
                lowest = renderer;
        }
        iceSortingLayerID = lowest != null ? lowest.sortingLayerID : ropeSprite.sortingLayerID;
        // One order below that renderer, so the cracks draw beneath Perla. The rope's sorting is
        // used when Perla has no sprites.
        iceSortingOrder = (lowest != null ? lowest.sortingOrder : ropeSprite.sortingOrder) - 1;
    }

    void CreateIceCracks()
    {
        GameObject root = new GameObject("Crapaturi gheata");
        // Parented under this object with its local transform kept, then moved to Perla's feet in
        // world space.
        root.transform.SetParent(transform, false);
        root.transform.position = FeetPosition();
        for (int branch = 0; branch < 5; branch++)
        {
            GameObject cracked = new GameObject("Crapatura");
            cracked.transform.SetParent(root.transform, false);
            LineRenderer line = cracked.AddComponent<LineRenderer>();
            line.sharedMaterial = ropeSprite.sharedMaterial;
            line.sortingLayerID = iceSortingLayerID;
            line.sortingOrder = iceSortingOrder;
            line.useWorldSpace = false;
            line.widthMultiplier = 0.035f;
            line.positionCount = 4;
            // Five branches spaced 72 degrees apart, each jittered by up to 15 degrees.
            float angle = (branch * 72f + Random.Range(-15f, 15f)) * Mathf.Deg2Rad;
            // Squashing y by 0.35 flattens the cracks so they look like they lie on the ice.
            Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle) * 0.35f, 0f);
            // Each branch is a four-point polyline with a small upward kink, ending at a random
            // length between 0.9 and 1.3.
            line.SetPositions(new[] { Vector3.zero, direction * 0.30f,
                direction * 0.65f + Vector3.up * 0.08f, direction * Random.Range(0.9f, 1.3f) });
            line.startColor = line.endColor = new Color(0.16f, 0.42f, 0.58f, 0.9f);
        }
        root.transform.localScale = Vector3.zero;
        // Targeted at this object so OnDisable's DOTween.Kill stops the grow-in as well.
        root.transform.DOScale(Vector3.one, 0.18f).SetEase(Ease.OutCubic).SetTarget(this);
    }

    bool ValidateSetup()
    {
        // Checks everything Start and LateUpdate read without null checks, including the rope's
        // parent, which is needed for lossyScale.
        bool valid = lifeHUD != null && perlaAnimator != null && ariciAnimator != null
            && perlaAnimator.runtimeAnimatorController != null
            && ariciAnimator.runtimeAnimatorController != null
            && relistenButton != null && relistenButton != efect && efect != null
            && gameCamera != null && ropeSprite != null && ropeSprite.sprite != null
            && ropeSprite.transform.parent != null
            && perlaRopeAnchor != null && ariciRopeAnchor != null
            && ture == 6
            && fulgi != null && fulgi.Length == 3 && fulgiTypes != null && fulgiTypes.Length == 3;
        if (valid)
            for (int size = 0; size < 3; size++)
            {
                // Each flake needs exactly three size children and three matching type sequences;
                // the loop stops at the first failure.
                valid &= ValidSequence(fulgi[size], 3) && fulgiTypes[size] != null
                    && fulgiTypes[size].elements != null
                    && fulgiTypes[size].Length == 3;
                if (!valid) break;
                valid &= fulgi[size].GetComponent<CircleCollider2D>() != null;
                for (int type = 0; type < 3; type++)
                {
                    ObjectSequence current = fulgiTypes[size][type];
                    // Each type sequence must be the corresponding child of its flake and hold
                    // eight children.
                    valid &= ValidSequence(current, 8) && current.gameObject == fulgi[size].children[type];
                    if (!valid) break;
                    foreach (GameObject child in current.children)
                    {
                        SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();
                        // Every pattern child needs a sprite, because DoStart reads its bounds to
                        // size the collider.
                        valid &= renderer != null && renderer.sprite != null;
                    }
                }
            }
        if (!valid)
            Debug.LogError("Cap5Game2: verifica referintele SCRIPT si secventele celor 3 fulgi (3 marimi x 8 modele).", this);
        return valid;
    }

    static bool ValidSequence(ObjectSequence sequence, int count)
    {
        // Requires exactly count children, none of them null.
        return sequence != null && sequence.children != null && sequence.children.Length == count
            && System.Array.TrueForAll(sequence.children, child => child != null);
    }

    void OnDisable()
    {
        SetInput(false);
        StopAllCoroutines();
        // Kills every tween targeted at this object without completing it, so OnComplete callbacks
        // such as hiding efect do not run.
        DOTween.Kill(this, false);
        if (playingRequest != null) playingRequest.Stop();
        playingRequest = null;
    }

    void OnDestroy()
    {
        // Removes the handlers added in Start, so the event components stop calling into a
        // destroyed object.
        for (int size = 0; size < 3; size++)
            if (flakeEvents[size] != null) flakeEvents[size].MouseEvent -= FlakeClicked;
        if (replayEvent != null) replayEvent.MouseEvent -= ReplayClicked;
    }
}
