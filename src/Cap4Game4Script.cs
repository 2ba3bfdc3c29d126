/*
 * Runs a shelf-assembly round game. Each round shows one shelf's sketch with empty slots, lights
 * one slot with a pulsing light, and scrolls candidate pieces along a belt. A click on the belt
 * piece that Cap4Game4Rules.Matches accepts flies a copy into the slot, and a wrong click costs a
 * life. Start validates the inspector setup, caches shelf and belt state and swaps in the belt
 * shader material. DoStart and RevealShelf then build each round, and Update moves the belt while
 * beltRunning is set. The canClick flag blocks input while coroutines animate, the game ends with
 * die(1) after ture rounds or die(0) when lives run out, and OnDestroy puts the scene objects
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class Cap4Game4Script : MainGameScript
{
    /// <summary>
    /// decreaseLifes returns the remaining count, and WrongPiece ends the game with die(0) once
    /// that count reaches zero or less.
    /// </summary>
    public LifeHUD lifeHUD;
    public AudioClip goodFX, badFX, clickFX;
    public ParticleSystemCleaner goodEffectPrefab;
    /// <summary>
    /// Instantiated once per belt choice. Its ObjectSequence holds one child per shelf, and each
    /// child holds an ObjectSequence of piece variants in the same order as cuburiRaft, as
    /// ValidateSetup checks.
    /// </summary>
    public GameObject reloadButton, cubBandaPrefab;
    /// <summary>
    /// Exactly four entries, enforced by ValidateSetup; DoStart activates only the entry at
    /// roundIndex.
    /// </summary>
    public GameObject[] rafturi;
    public GameObject banda;
    /// <summary>
    /// Every wheel is turned each frame in Update at a speed derived from its own sprite radius.
    /// </summary>
    public Transform[] rotiBanda;
    /// <summary>
    /// Holds four children, one per shelf, and the child at roundIndex is the one shown.
    /// </summary>
    public ObjectSequence schitaDeRaft;
    public Transform suportSchema;

    [Header("Piese si lumini, in aceeasi ordine pentru fiecare raft")]
    public MultiDimensionalGameObjectArray[] cuburiRaft;
    public MultiDimensionalGameObjectArray[] luminiRaft;

    /// <summary>
    /// Number of rounds played, from 1 to 4; round r uses shelf r.
    /// </summary>
    public int ture = 3;

    [Header("Animatie")]
    [SerializeField, Min(0.1f)] float beltSpeed = 2.8f;
    [SerializeField, Range(0.3f, 1f)] float beltPieceScale = 0.8f;
    /// <summary>
    /// Fraction of the belt sprite's height, from the bottom, where belt pieces rest.
    /// </summary>
    [SerializeField, Range(0f, 1f)] float beltSurfaceHeight = 0.75f;
    /// <summary>
    /// Stripe period in texture pixels, converted to UV and world units in InitializeBeltSurface.
    /// </summary>
    [SerializeField, Min(1f)] float beltStripePeriodPixels = 79.5f;
    [SerializeField, Min(0.1f)] float flightDuration = 0.65f;
    [SerializeField, Min(0f)] float flightHeight = 0.8f;
    [SerializeField, Min(0.1f)] float lightPulseDuration = 0.45f;
    [SerializeField, Min(0.5f)] float completedShelfDelay = 1.6f;
    /// <summary>
    /// Distance above their rest positions at which the support, sketch and shelf wait before
    /// sliding in.
    /// </summary>
    [SerializeField, Min(1f)] float shelfSlideOffset = 12f;
    [SerializeField, Min(0.1f)] float shelfEnterDuration = 0.65f;
    [SerializeField, Min(0.1f)] float shelfExitDuration = 0.45f;
    public ParticleSystem spuffEffectPrefab;
    public Shader beltSurfaceShader, outlineShader;

    /// <summary>
    /// Cleared whenever a coroutine or animation is running and set again at its end, so every
    /// click handler ignores input in between.
    /// </summary>
    bool canClick;
    SoundManager sManager;
    SoundClip goodFXClip, badFXClip, clickFXClip;
    /// <summary>
    /// Indexed [shelf][piece], parallel to cuburiRaft and luminiRaft.
    /// </summary>
    ShelfPiece[][] shelfPieces;
    SpriteRenderer[] shelfSprites;
    /// <summary>
    /// Captured once in CacheShelves; DoStart and OnDestroy restore from them.
    /// </summary>
    Vector3[] shelfScales, shelfPositions;
    /// <summary>
    /// Start-up wheel rotations, put back in OnDestroy.
    /// </summary>
    Quaternion[] wheelRotations;
    /// <summary>
    /// Degrees per second for each wheel.
    /// </summary>
    float[] wheelSpeeds;
    Animator beltAnimator;
    bool beltAnimatorWasEnabled;
    /// <summary>
    /// Parent of every object spawned at run time, so OnDestroy can remove them all at once.
    /// </summary>
    Transform runtimeRoot;
    GameObject flyingPiece;
    MouseEventSystem reloadEvents;
    Vector3 reloadScale, sketchScale, sketchPosition, supportPosition;
    bool supportInitialized;
    /// <summary>
    /// Holds the latest DOTween sequence; each new animation overwrites it, and OnDestroy kills
    /// only this one.
    /// </summary>
    Sequence movement;
    Tween lightPulse;
    /// <summary>
    /// Belt pieces in slot order. ReplaceChoice swaps entries in place, so a slot's index stays
    /// stable.
    /// </summary>
    readonly List<BeltChoice> choices = new List<BeltChoice>();
    readonly List<ParticleSystem> effects = new List<ParticleSystem>();
    readonly System.Random random = new System.Random();
    /// <summary>
    /// selectedPiece is -1 when no slot is lit; placedCount counts the filled slots of the current
    /// shelf.
    /// </summary>
    int roundIndex, placedCount, selectedPiece = -1;
    bool beltRunning;
    /// <summary>
    /// loopLeft and loopRight bound the horizontal range inside which choices wrap; beltTop is the
    /// y of the belt surface.
    /// </summary>
    float loopLeft, loopRight, beltTop;
    SpriteRenderer beltSprite;
    Material originalBeltMaterial, beltMaterial, outlineMaterial;
    /// <summary>
    /// beltPhase is the scroll offset as a fraction of one stripe period, kept in 0 to 1.
    /// </summary>
    float beltStripeWorldPeriod, beltPhase;
    /// <summary>
    /// Shader property ids are cached once so the per-frame SetFloat avoids a string lookup.
    /// </summary>
    static readonly int BeltPhaseId = Shader.PropertyToID("_BeltPhase");
    static readonly int BeltUVRectId = Shader.PropertyToID("_BeltUVRect");
    static readonly int BeltStripeDataId = Shader.PropertyToID("_BeltStripeData");

    /// <summary>
    /// Run-time record for one shelf slot, built in CacheShelves.
    /// </summary>
    sealed class ShelfPiece
    {
        public SpriteRenderer Sprite, LightSprite;
        public Collider2D Collider;
        public MouseEventSystem Events;
        public GameObject Light;
        public Color LightColor;
        public Material OriginalLightMaterial;
        /// <summary>
        /// True once the slot holds its piece; placed slots cannot be selected again this round.
        /// </summary>
        public bool Placed;
    }

    /// <summary>
    /// Run-time record for one piece travelling on the belt.
    /// </summary>
    sealed class BeltChoice
    {
        public GameObject Root;
        public SpriteRenderer Sprite;
        public MouseEventSystem Events;
        public Vector3 Scale;
        /// <summary>
        /// PieceIndex picks the variant shown. When NextPieceIndex is 0 or more, the choice is
        /// rebuilt as that piece the next time it wraps past loopRight.
        /// </summary>
        public int PieceIndex, NextPieceIndex = -1;
        /// <summary>
        /// Target world position for the centre of the sprite's bounds.
        /// </summary>
        public float X, Y;
        /// <summary>
        /// Set after a wrong click so the piece ignores clicks until ResetChoiceInput clears it.
        /// </summary>
        public bool Rejected;
    }

    void Start()
    {
        // A failed check disables the component, so Update does nothing and no round starts.
        if (!ValidateSetup())
        {
            enabled = false;
            return;
        }

        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");
        clickFXClip = sManager.addSound(clickFX, "SFX");

        // Created before any spawning, since belt pieces, flying copies and effects are all
        // parented to it.
        runtimeRoot = new GameObject("Cap4Game4 runtime").transform;
        runtimeRoot.SetParent(transform, false);

        sketchScale = schitaDeRaft.transform.localScale;
        sketchPosition = schitaDeRaft.transform.position;
        supportPosition = suportSchema.position;
        schitaDeRaft.startRandom = false;

        reloadScale = reloadButton.transform.localScale;
        // hasDoubleClick is turned off here, as on every clickable object, before the handler is
        // attached.
        reloadEvents = reloadButton.GetOrAddComponent<MouseEventSystem>();
        reloadEvents.hasDoubleClick = false;
        reloadEvents.MouseEvent += ReloadButtonClicked;

        CacheShelves();
        supportInitialized = true;
        // CacheShelves runs first and supportInitialized is set after it, so OnDestroy restores
        // shelf positions only once they have been captured.
        InitializeBeltSurface();
        // The animator is switched off because Update drives the belt through the shader phase;
        // its earlier enabled state is kept for OnDestroy.
        beltAnimator = banda.GetComponent<Animator>();
        if (beltAnimator != null)
        {
            beltAnimatorWasEnabled = beltAnimator.enabled;
            beltAnimator.enabled = false;
        }

        wheelRotations = new Quaternion[rotiBanda.Length];
        wheelSpeeds = new float[rotiBanda.Length];
        for (int i = 0; i < rotiBanda.Length; i++)
        {
            wheelRotations[i] = rotiBanda[i].localRotation;
            // The radius is taken as half the height of the wheel's sprite bounds in world space.
            float radius = rotiBanda[i].GetComponent<SpriteRenderer>().bounds.extents.y;
            float direction = i == 1 || i == 2 || i == 4 ? -1f : 1f;
            // Belt speed divided by the radius gives radians per second, then degrees. Example:
            // beltSpeed 2.8 and radius 0.5 give 5.6 rad/s, about 320.9 degrees per second. The 0.1
            // floor keeps a tiny sprite from producing huge speeds, and wheels 1, 2 and 4 turn the
            // other way.
            wheelSpeeds[i] = direction * beltSpeed / Mathf.Max(0.1f, radius) * Mathf.Rad2Deg;
        }

        DoStart();
    }

    /// <summary>
    /// Puts a new material from beltSurfaceShader on the belt sprite, copying the old material's
    /// properties first. The original material is kept so OnDestroy can put it back.
    /// </summary>
    void InitializeBeltSurface()
    {
        beltSprite = banda.GetComponent<SpriteRenderer>();
        originalBeltMaterial = beltSprite.sharedMaterial;
        beltMaterial = new Material(beltSurfaceShader);
        beltMaterial.CopyPropertiesFromMaterial(originalBeltMaterial);

        Sprite sprite = beltSprite.sprite;
        Rect textureRect = sprite.textureRect;
        // The sprite's rectangle inside its texture, normalized to UV. Example: a 512x128 rect at
        // (256, 0) in a 1024x512 texture gives (0.25, 0, 0.5, 0.25).
        beltMaterial.SetVector(BeltUVRectId, new Vector4(
            textureRect.x / sprite.texture.width,
            textureRect.y / sprite.texture.height,
            textureRect.width / sprite.texture.width,
            textureRect.height / sprite.texture.height));
        // The second component is the stripe period as a fraction of the sprite width; for
        // example, 79.5 pixels on a 795-pixel-wide rect gives 0.1.
        beltMaterial.SetVector(BeltStripeDataId, new Vector4(0.45f, beltStripePeriodPixels / textureRect.width, 0.55f, 0.95f));

        Vector3 scale = beltSprite.transform.lossyScale;
        // Converts the period to world units. Example: 79.5 pixels at 100 pixels per unit with x
        // scale 2 gives 1.59 units; Update divides the distance travelled by this value.
        beltStripeWorldPeriod = beltStripePeriodPixels / sprite.pixelsPerUnit * Mathf.Abs(scale.x);
        beltMaterial.SetFloat(BeltPhaseId, 0f);
        beltSprite.sharedMaterial = beltMaterial;
    }

    /// <summary>
    /// Builds the ShelfPiece records, captures each shelf's sprite, scale and position for later
    /// restores, and subscribes every slot to ShelfPieceClicked.
    /// </summary>
    void CacheShelves()
    {
        outlineMaterial = new Material(outlineShader);
        shelfPieces = new ShelfPiece[rafturi.Length][];
        shelfSprites = new SpriteRenderer[rafturi.Length];
        shelfScales = new Vector3[rafturi.Length];
        shelfPositions = new Vector3[rafturi.Length];

        for (int shelfIndex = 0; shelfIndex < rafturi.Length; shelfIndex++)
        {
            shelfSprites[shelfIndex] = rafturi[shelfIndex].GetComponent<SpriteRenderer>();
            shelfScales[shelfIndex] = rafturi[shelfIndex].transform.localScale;
            shelfPositions[shelfIndex] = rafturi[shelfIndex].transform.position;
            shelfPieces[shelfIndex] = new ShelfPiece[cuburiRaft[shelfIndex].Length];

            for (int pieceIndex = 0; pieceIndex < shelfPieces[shelfIndex].Length; pieceIndex++)
            {
                GameObject shelfPiece = cuburiRaft[shelfIndex][pieceIndex];
                SpriteRenderer light = luminiRaft[shelfIndex][pieceIndex].GetComponent<SpriteRenderer>();
                Material originalLightMaterial = light.sharedMaterial;

                // On shelves 1 and 2 the light copies its piece's rotation and scale, is moved so
                // both sprite-bounds centres line up, and switches to the outline material. The
                // other shelves keep their lights as placed.
                if (shelfIndex == 1 || shelfIndex == 2)
                {
                    SpriteRenderer shape = shelfPiece.GetComponent<SpriteRenderer>();
                    light.transform.localRotation = shelfPiece.transform.localRotation;
                    light.transform.localScale = shelfPiece.transform.localScale;
                    // Sprite bounds are in local space, so both centres are moved into world space
                    // before they are compared.
                    Vector3 shapeCenter = shape.transform.TransformPoint(shape.sprite.bounds.center);
                    Vector3 lightCenter = light.transform.TransformPoint(light.sprite.bounds.center);
                    light.transform.position += shapeCenter - lightCenter;
                    light.sharedMaterial = outlineMaterial;
                }

                MouseEventSystem events = shelfPiece.GetOrAddComponent<MouseEventSystem>();
                events.hasDoubleClick = false;
                events.MouseEvent += ShelfPieceClicked;
                shelfPieces[shelfIndex][pieceIndex] = new ShelfPiece
                {
                    Sprite = shelfPiece.GetComponent<SpriteRenderer>(),
                    Collider = shelfPiece.GetComponent<Collider2D>(),
                    Events = events,
                    Light = luminiRaft[shelfIndex][pieceIndex],
                    LightSprite = light,
                    LightColor = light.color,
                    OriginalLightMaterial = originalLightMaterial
                };
            }
        }
    }

    void Update()
    {
        // gameIsDead comes from the base class and freezes the belt after die.
        if (!beltRunning || gameIsDead) return;

        float distance = beltSpeed * Time.deltaTime;
        // The phase moves by the distance travelled divided by the stripe period. Example: speed
        // 2.8 and a 0.02 s frame give 0.056 units, which on a 1.59 period adds about 0.035.
        beltPhase = Mathf.Repeat(beltPhase + distance / beltStripeWorldPeriod, 1f);
        beltMaterial.SetFloat(BeltPhaseId, beltPhase);

        for (int i = 0; i < choices.Count; i++)
        {
            BeltChoice choice = choices[i];
            float nextX = choice.X + distance;
            // The unwrapped nextX is checked against loopRight to detect the wrap. A pending swap
            // happens only while input is open; otherwise it waits for a later wrap.
            choice.X = Cap4Game4Rules.Wrap(nextX, loopLeft, loopRight);
            if (nextX > loopRight && choice.NextPieceIndex >= 0 && canClick)
            {
                ReplaceChoice(i, choice.NextPieceIndex, choice.X);
                // The entry is read again because ReplaceChoice puts a new object in this slot.
                choice = choices[i];
            }
            // A hidden choice, such as one whose copy is flying to the shelf, keeps advancing X
            // but is not moved.
            if (choice.Root.activeSelf) PositionChoice(choice);
        }

        for (int i = 0; i < rotiBanda.Length; i++)
            rotiBanda[i].Rotate(0, 0, -wheelSpeeds[i] * Time.deltaTime, Space.Self);
    }

    /// <summary>
    /// Clears the current round's progress and replays the same shelf; lives are not changed.
    /// </summary>
    void ReloadButtonClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        sManager.Play(clickFXClip);
        // Killing the old tweens and resetting the scale stops repeated clicks from stacking
        // punches and shrinking the button.
        reloadButton.transform.DOKill();
        reloadButton.transform.localScale = reloadScale;
        reloadButton.transform.DOPunchScale(reloadScale * -0.1f, 0.25f, 2, 0.5f);
        canClick = false;
        beltRunning = false;
        StartCoroutine(RestartShelf());
    }

    /// <summary>
    /// Hides the light and effects, slides the current shelf away, then rebuilds it with the same
    /// roundIndex.
    /// </summary>
    IEnumerator RestartShelf()
    {
        StopLight();
        ClearEffects();
        yield return SlideSupport(false);
        DoStart();
    }

    /// <summary>
    /// Resets all state for the shelf at roundIndex; Start, RestartShelf and FinishShelf all use
    /// it. Input stays off until RevealShelf ends.
    /// </summary>
    void DoStart()
    {
        canClick = false;
        beltRunning = false;
        StopLight();
        ClearChoices();
        ClearEffects();
        placedCount = 0;

        for (int shelfIndex = 0; shelfIndex < rafturi.Length; shelfIndex++)
        {
            // The finished-shelf sprite and the piece sprites are hidden until earned, and only
            // the current shelf's slots take clicks.
            shelfSprites[shelfIndex].enabled = false;
            rafturi[shelfIndex].transform.localScale = shelfScales[shelfIndex];
            // The shelf starts shelfSlideOffset above its rest spot so SlideSupport(true) can drop
            // it in.
            rafturi[shelfIndex].transform.position = shelfPositions[shelfIndex] + Vector3.up * shelfSlideOffset;
            foreach (ShelfPiece piece in shelfPieces[shelfIndex])
            {
                piece.Placed = false;
                piece.Sprite.enabled = false;
                piece.Sprite.gameObject.SetActive(true);
                piece.Collider.enabled = shelfIndex == roundIndex;
                piece.Events.canProces = shelfIndex == roundIndex;
                piece.LightSprite.color = piece.LightColor;
                piece.Light.SetActive(false);
            }
            rafturi[shelfIndex].SetActive(shelfIndex == roundIndex);
        }

        schitaDeRaft.setCurrentChildIndex(roundIndex);
        schitaDeRaft.transform.localScale = sketchScale;
        schitaDeRaft.transform.position = sketchPosition + Vector3.up * shelfSlideOffset;
        schitaDeRaft.gameObject.SetActive(true);
        suportSchema.position = supportPosition + Vector3.up * shelfSlideOffset;
        suportSchema.gameObject.SetActive(true);

        Bounds beltBounds = beltSprite.bounds;
        float widestPieceWidth = 0f;
        // This holds the widest full piece width at belt scale; the loop extent below halves it.
        foreach (ShelfPiece piece in shelfPieces[roundIndex])
            widestPieceWidth = Mathf.Max(widestPieceWidth, piece.Sprite.sprite.bounds.size.x * beltPieceScale);
        // The loop is wider than the belt sprite by half a piece plus 0.5, so pieces wrap
        // off-screen. With many pieces it grows so at most four pieces, each with 0.5 of gap, fit
        // side by side. Example: a widest width of 1 and six pieces give 4 * 1.5 * 0.5 = 3 as the
        // lower bound.
        float loopExtent = Mathf.Max(
            beltBounds.extents.x + widestPieceWidth * 0.5f + 0.5f,
            Mathf.Min(4, shelfPieces[roundIndex].Length) * (widestPieceWidth + 0.5f) * 0.5f);
        loopLeft = beltBounds.center.x - loopExtent;
        loopRight = beltBounds.center.x + loopExtent;
        // beltTop sits at beltSurfaceHeight between the bottom and top of the belt bounds, so 0.75
        // puts it three quarters of the way up.
        beltTop = Mathf.Lerp(beltBounds.min.y, beltBounds.max.y, beltSurfaceHeight);
        selectedPiece = -1;
        // The rest of the setup runs as a coroutine, so callers return before the shelf appears.
        StartCoroutine(RevealShelf());
    }

    IEnumerator RevealShelf()
    {
        yield return SlideSupport(true);
        // Choices were cleared in DoStart, so NextEmptyPiece picks from all unplaced slots. The
        // selection must exist before BuildChoices, which passes it to the rules.
        SetSelection(NextEmptyPiece());
        BuildChoices();
        // The belt starts before the pop-in, so pieces are already moving while they grow.
        beltRunning = true;
        yield return ShowChoices();
        canClick = !gameIsDead;
    }

    /// <summary>
    /// Moves the support, sketch and current shelf together, either down to rest when entering or
    /// up by shelfSlideOffset when leaving, and waits for the whole sequence.
    /// </summary>
    IEnumerator SlideSupport(bool entering)
    {
        Vector3 shift = entering ? Vector3.zero : Vector3.up * shelfSlideOffset;
        float duration = entering ? shelfEnterDuration : shelfExitDuration;
        Ease ease = entering ? Ease.OutCubic : Ease.InCubic;
        movement = DOTween.Sequence();
        movement.Append(suportSchema.DOMove(supportPosition + shift, duration).SetEase(ease));
        movement.Join(schitaDeRaft.transform.DOMove(sketchPosition + shift, duration).SetEase(ease));
        movement.Join(rafturi[roundIndex].transform.DOMove(shelfPositions[roundIndex] + shift, duration).SetEase(ease));
        yield return movement.WaitForCompletion();
    }

    /// <summary>
    /// Slots already placed or already selected are ignored; only the current shelf is searched.
    /// </summary>
    void ShelfPieceClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        ShelfPiece[] pieces = shelfPieces[roundIndex];
        for (int i = 0; i < pieces.Length; i++)
        {
            if (pieces[i].Sprite.gameObject != target || pieces[i].Placed || i == selectedPiece) continue;
            canClick = false;
            sManager.Play(clickFXClip);
            ChangeSelection(i);
            return;
        }
    }

    /// <summary>
    /// After ResetChoiceInput drops earlier marks, a belt piece for the new slot is needed if none
    /// is visible. One showing an already placed piece is marked to swap on its next wrap, or
    /// choices[0] if none is placed.
    /// </summary>
    void ChangeSelection(int index)
    {
        SetSelection(index);
        ResetChoiceInput();
        if (!choices.Exists(choice => choice.PieceIndex == index))
        {
            BeltChoice dropped = choices.Find(choice => shelfPieces[roundIndex][choice.PieceIndex].Placed) ?? choices[0];
            dropped.NextPieceIndex = index;
        }
        canClick = !gameIsDead;
    }

    /// <summary>
    /// Prefers unplaced pieces that are visible on the belt, so the lit slot can be matched at
    /// once; a piece shown twice is twice as likely. Callers reach it only while some slot is still
    /// empty.
    /// </summary>
    int NextEmptyPiece()
    {
        List<int> validIndices = new List<int>();
        ShelfPiece[] pieces = shelfPieces[roundIndex];

        foreach (BeltChoice choice in choices)
        {
            if (choice.Root.activeSelf && !pieces[choice.PieceIndex].Placed)
                validIndices.Add(choice.PieceIndex);
        }

        if (validIndices.Count == 0)
        {
            for (int i = 0; i < pieces.Length; i++)
            {
                if (!pieces[i].Placed) validIndices.Add(i);
            }
        }

        return validIndices[random.Next(validIndices.Count)];
    }

    /// <summary>
    /// Shows the slot's light and fades its alpha back and forth forever between full and a
    /// quarter. Example: alpha 1 pulses down to 0.25 and back up.
    /// </summary>
    void SetSelection(int index)
    {
        StopLight();
        selectedPiece = index;
        ShelfPiece piece = shelfPieces[roundIndex][index];
        piece.LightSprite.enabled = true;
        piece.Light.SetActive(true);
        lightPulse = piece.LightSprite.DOFade(piece.LightColor.a * 0.25f, lightPulseDuration)
            .SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    /// <summary>
    /// Kills the pulse, restores the light's colour, hides it and clears selectedPiece. The null
    /// check lets OnDestroy call it even after a failed setup.
    /// </summary>
    void StopLight()
    {
        lightPulse?.Kill();
        lightPulse = null;
        if (selectedPiece < 0 || shelfPieces == null) return;
        ShelfPiece piece = shelfPieces[roundIndex][selectedPiece];
        if (piece.LightSprite != null) piece.LightSprite.color = piece.LightColor;
        if (piece.Light != null) piece.Light.SetActive(false);
        selectedPiece = -1;
    }

    /// <summary>
    /// The rules pick the piece indices. Choices are then spaced evenly around the loop, starting
    /// at loopLeft and stepping left. Example: a 12-unit loop and 4 choices give offsets of 0, -3,
    /// -6 and -9, which Update passes through Cap4Game4Rules.Wrap. Each starts at zero scale for
    /// ShowChoices.
    /// </summary>
    void BuildChoices()
    {
        ClearChoices();
        int[] choiceIndices = Cap4Game4Rules.BuildChoices(shelfPieces[roundIndex].Length, selectedPiece, random);
        for (int i = 0; i < choiceIndices.Length; i++)
        {
            float spacing = (loopRight - loopLeft) / choiceIndices.Length;
            BeltChoice choice = CreateChoice(choiceIndices[i], loopLeft - i * spacing);
            choices.Add(choice);
            choice.Root.transform.localScale = Vector3.zero;
        }
    }

    /// <summary>
    /// Picks the variant through two ObjectSequence levels, first the shelf and then the piece. It
    /// draws the sprite on the shelf piece's sorting layer at order 10.
    /// </summary>
    BeltChoice CreateChoice(int pieceIndex, float x)
    {
        GameObject root = Instantiate(cubBandaPrefab, runtimeRoot);
        root.name = "Piesa pe banda " + (pieceIndex + 1);
        root.SetActive(true);
        ObjectSequence shelfVariants = root.GetComponent<ObjectSequence>();
        shelfVariants.startRandom = false;
        shelfVariants.setCurrentChildIndex(roundIndex);
        ObjectSequence pieceSequence = shelfVariants.CurrentChild.GetComponent<ObjectSequence>();
        pieceSequence.startRandom = false;
        pieceSequence.setCurrentChildIndex(pieceIndex);
        SpriteRenderer sprite = pieceSequence.CurrentChild.GetComponent<SpriteRenderer>();
        sprite.enabled = true;
        sprite.sortingLayerID = shelfPieces[roundIndex][pieceIndex].Sprite.sortingLayerID;
        sprite.sortingOrder = 10;
        // The scale is set before Y is computed, so the scaled half-height places the sprite's
        // bottom on beltTop.
        root.transform.localScale = Vector3.one * beltPieceScale;
        MouseEventSystem events = sprite.gameObject.GetOrAddComponent<MouseEventSystem>();
        events.hasDoubleClick = false;
        events.MouseEvent += BeltPieceClicked;
        BeltChoice choice = new BeltChoice
        {
            Root = root,
            Sprite = sprite,
            Events = events,
            PieceIndex = pieceIndex,
            Scale = root.transform.localScale,
            X = x,
            Y = beltTop + sprite.bounds.extents.y
        };
        PositionChoice(choice);
        return choice;
    }

    /// <summary>
    /// Replaces the slot's object while keeping its list index, which Update and PlacePiece depend
    /// on.
    /// </summary>
    void ReplaceChoice(int index, int pieceIndex, float x)
    {
        DestroyChoice(choices[index]);
        choices[index] = CreateChoice(pieceIndex, x);
    }

    /// <summary>
    /// Clears wrong-click marks and pending swaps whenever the selected slot changes.
    /// </summary>
    void ResetChoiceInput()
    {
        foreach (BeltChoice choice in choices)
        {
            choice.Rejected = false;
            choice.NextPieceIndex = -1;
            choice.Events.canProces = true;
        }
    }

    /// <summary>
    /// Moves the root by the gap between the sprite's bounds centre and the target, so the child's
    /// offset inside the prefab does not matter.
    /// </summary>
    void PositionChoice(BeltChoice choice)
    {
        Vector3 center = choice.Sprite.bounds.center;
        choice.Root.transform.position += new Vector3(choice.X - center.x, choice.Y - center.y, 0f);
    }

    IEnumerator ShowChoices()
    {
        movement = DOTween.Sequence();
        foreach (BeltChoice choice in choices)
            movement.Join(choice.Root.transform.DOScale(choice.Scale, 0.25f).SetEase(Ease.OutBack));
        yield return movement.WaitForCompletion();
    }

    /// <summary>
    /// Rejected pieces are skipped; Cap4Game4Rules.Matches decides between placing and a penalty.
    /// </summary>
    void BeltPieceClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        foreach (BeltChoice choice in choices)
        {
            if (choice.Sprite.gameObject != target || choice.Rejected) continue;
            canClick = false;
            if (Cap4Game4Rules.Matches(roundIndex, selectedPiece, choice.PieceIndex))
                StartCoroutine(PlacePiece(choice));
            else
                StartCoroutine(WrongPiece(choice));
            return;
        }
    }

    /// <summary>
    /// Blocks clicks on this piece until the next selection change, takes a life, then after the
    /// punch either ends the game or reopens input.
    /// </summary>
    IEnumerator WrongPiece(BeltChoice choice)
    {
        choice.Rejected = true;
        choice.Events.canProces = false;
        sManager.Play(badFXClip);
        int lives = lifeHUD.decreaseLifes();
        movement = DOTween.Sequence();
        movement.Append(choice.Root.transform.DOPunchScale(choice.Scale * -0.12f, 0.3f, 3, 0.5f));
        yield return movement.WaitForCompletion();
        if (lives <= 0)
        {
            beltRunning = false;
            StopLight();
            die(0);
        }
        else canClick = !gameIsDead;
    }

    /// <summary>
    /// pieceIndex is read before StopLight, which resets selectedPiece to -1.
    /// </summary>
    IEnumerator PlacePiece(BeltChoice choice)
    {
        int pieceIndex = selectedPiece;
        ShelfPiece destination = shelfPieces[roundIndex][pieceIndex];
        StopLight();
        sManager.Play(goodFXClip);

        // A separate copy flies to the slot so the belt choice can be hidden while it stays in its
        // list slot.
        flyingPiece = new GameObject("Lemn spre raft");
        flyingPiece.transform.SetParent(runtimeRoot, false);
        SpriteRenderer renderer = flyingPiece.AddComponent<SpriteRenderer>();
        renderer.sprite = choice.Sprite.sprite;
        renderer.sharedMaterial = choice.Sprite.sharedMaterial;
        renderer.sortingLayerID = destination.Sprite.sortingLayerID;
        // The flying copy draws 30 orders above the slot so it stays on top of the shelf.
        renderer.sortingOrder = destination.Sprite.sortingOrder + 30;
        renderer.color = choice.Sprite.color;
        renderer.flipX = choice.Sprite.flipX;
        renderer.flipY = choice.Sprite.flipY;
        flyingPiece.transform.position = choice.Sprite.transform.position;
        flyingPiece.transform.rotation = choice.Sprite.transform.rotation;
        flyingPiece.transform.localScale = choice.Sprite.transform.lossyScale;
        choice.Root.SetActive(false);

        movement = DOTween.Sequence();
        // A single jump of flightHeight, with scale and rotation tweened to the slot's values over
        // the same duration.
        movement.Append(flyingPiece.transform.DOJump(destination.Sprite.transform.position, flightHeight, 1, flightDuration).SetEase(Ease.InOutQuad));
        movement.Join(flyingPiece.transform.DOScale(destination.Sprite.transform.lossyScale, flightDuration));
        movement.Join(flyingPiece.transform.DORotateQuaternion(destination.Sprite.transform.rotation, flightDuration));
        yield return movement.WaitForCompletion();
        Destroy(flyingPiece);
        flyingPiece = null;

        // The slot is marked placed and shown only after landing, and its clicks are turned off.
        destination.Placed = true;
        destination.Sprite.enabled = true;
        destination.Collider.enabled = false;
        destination.Events.canProces = false;
        placedCount++;
        ParticleSystemCleaner effect = Instantiate(goodEffectPrefab, destination.Sprite.bounds.center,
            Quaternion.identity, runtimeRoot);
        // The effect is tracked so ClearEffects can remove it on restart or at the end of the
        // shelf.
        effects.Add(effect.attachedParticleSystem);
        yield return new WaitForSeconds(0.25f);

        // A full shelf ends the round here and skips picking a new selection.
        if (placedCount == shelfPieces[roundIndex].Length)
        {
            yield return FinishShelf();
            yield break;
        }

        // The flown choice is hidden, so NextEmptyPiece ignores it. The rules then get every other
        // visible index to choose its replacement.
        SetSelection(NextEmptyPiece());
        ResetChoiceInput();
        int droppedChoiceIndex = choices.IndexOf(choice);
        List<int> visibleIndices = new List<int>();
        foreach (BeltChoice visibleChoice in choices)
        {
            if (visibleChoice != choice) visibleIndices.Add(visibleChoice.PieceIndex);
        }
        int replacement = Cap4Game4Rules.ReplacementPiece(shelfPieces[roundIndex].Length, selectedPiece,
            visibleIndices.ToArray(), random);
        // The replacement enters the same list slot at a position the rules work out from the old
        // X and the loop bounds.
        float replacementX = Cap4Game4Rules.ReplacementEntry(choice.X, loopLeft, loopRight);
        ReplaceChoice(droppedChoiceIndex, replacement, replacementX);
        canClick = !gameIsDead;
    }

    /// <summary>
    /// Clears the belt, hides the sketch and the separate pieces, and shows the whole shelf sprite
    /// with puffs and a 4% punch. After a pause it slides out, then either wins with die(1) or
    /// starts the next round.
    /// </summary>
    IEnumerator FinishShelf()
    {
        beltRunning = false;
        ClearChoices();
        schitaDeRaft.CurrentChild.SetActive(false);
        foreach (ShelfPiece piece in shelfPieces[roundIndex])
            piece.Sprite.enabled = false;

        SpriteRenderer shelf = shelfSprites[roundIndex];
        shelf.enabled = true;
        SpawnSpuff(shelf);
        movement = DOTween.Sequence();
        movement.Append(rafturi[roundIndex].transform.DOPunchScale(shelfScales[roundIndex] * 0.04f, 0.4f, 3, 0.5f));
        yield return movement.WaitForCompletion();
        yield return new WaitForSeconds(completedShelfDelay);
        ClearEffects();
        yield return SlideSupport(false);

        if (roundIndex + 1 >= ture)
        {
            die(1);
            yield break;
        }

        roundIndex++;
        DoStart();
    }

    /// <summary>
    /// Spawns three bursts across the shelf at -0.65, 0 and 0.65 of its half-width; with extents.x
    /// of 2, that is -1.3, 0 and +1.3 from the centre.
    /// </summary>
    void SpawnSpuff(SpriteRenderer shelf)
    {
        Bounds bounds = shelf.bounds;
        float[] offsets = { -0.65f, 0f, 0.65f };
        for (int i = 0; i < offsets.Length; i++)
        {
            Vector3 position = bounds.center + Vector3.right * bounds.extents.x * offsets[i];
            ParticleSystem effect = Instantiate(spuffEffectPrefab, position,
                spuffEffectPrefab.transform.rotation, runtimeRoot);
            // The system is stopped and cleared first because Unity does not allow main.duration
            // to change while it is playing.
            effect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ParticleSystem.MainModule main = effect.main;
            main.loop = false;
            main.duration = 0.3f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.7f);
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            ParticleSystem.EmissionModule emission = effect.emission;
            emission.rateOverTime = 0;
            // Continuous emission is turned off, so each puff is one burst of 12 particles at time
            // zero.
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 12) });
            ParticleSystemRenderer rendering = effect.GetComponent<ParticleSystemRenderer>();
            rendering.sortingLayerID = shelf.sortingLayerID;
            rendering.sortingOrder = shelf.sortingOrder + 40;
            effects.Add(effect);
            effect.Play(true);
        }
    }

    /// <summary>
    /// Destroyed entries compare equal to null in Unity and are skipped.
    /// </summary>
    void ClearEffects()
    {
        foreach (ParticleSystem effect in effects)
        {
            if (effect != null) Destroy(effect.gameObject);
        }
        effects.Clear();
    }

    void ClearChoices()
    {
        foreach (BeltChoice choice in choices) DestroyChoice(choice);
        choices.Clear();
    }

    /// <summary>
    /// Unsubscribes first. The root is deactivated so it disappears and stops taking clicks right
    /// away, since Destroy only happens at the end of the frame.
    /// </summary>
    void DestroyChoice(BeltChoice choice)
    {
        if (choice.Events != null) choice.Events.MouseEvent -= BeltPieceClicked;
        if (choice.Root == null) return;
        choice.Root.SetActive(false);
        Destroy(choice.Root);
    }

    /// <summary>
    /// Requires four shelves with 3, 4, 5 and 6 slots and matching lights, a belt prefab with the
    /// same variant counts whose sprites match the shelf pieces index by index, slots and lights
    /// parented under their shelf, ture from 1 to 4, and valid timing values.
    /// </summary>
    bool ValidateSetup()
    {
        if (lifeHUD == null || goodFX == null || badFX == null || clickFX == null
            || goodEffectPrefab == null || reloadButton == null || reloadButton.GetComponent<Collider2D>() == null
            || banda == null || banda.GetComponent<SpriteRenderer>() == null || banda.GetComponent<SpriteRenderer>().sprite == null
            || beltSurfaceShader == null || outlineShader == null || cubBandaPrefab == null || schitaDeRaft == null
            || suportSchema == null || spuffEffectPrefab == null || spuffEffectPrefab.GetComponent<ParticleSystemRenderer>() == null
            || rafturi == null || rafturi.Length != 4
            || cuburiRaft == null || cuburiRaft.Length != 4
            || luminiRaft == null || luminiRaft.Length != 4
            || schitaDeRaft.children == null || schitaDeRaft.children.Length != 4
            || rotiBanda == null || rotiBanda.Length == 0 || ture < 1 || ture > 4 || beltSpeed <= 0f
            || beltPieceScale <= 0f || flightDuration <= 0f || lightPulseDuration <= 0f
            || completedShelfDelay < 0.5f || beltStripePeriodPixels < 1f
            || beltSurfaceHeight < 0f || beltSurfaceHeight > 1f
            || shelfSlideOffset < 1f || shelfEnterDuration <= 0f || shelfExitDuration <= 0f)
        {
            return SetupError();
        }
        ObjectSequence beltSequence = cubBandaPrefab.GetComponent<ObjectSequence>();
        if (beltSequence == null || beltSequence.children == null || beltSequence.children.Length != 4) return SetupError();
        for (int shelfIndex = 0; shelfIndex < 4; shelfIndex++)
        {
            if (rafturi[shelfIndex] == null || rafturi[shelfIndex].GetComponent<SpriteRenderer>() == null
                || rafturi[shelfIndex].GetComponent<SpriteRenderer>().sprite == null
                || schitaDeRaft.children[shelfIndex] == null || cuburiRaft[shelfIndex] == null
                || cuburiRaft[shelfIndex].elements == null
                || cuburiRaft[shelfIndex].Length != shelfIndex + 3
                || luminiRaft[shelfIndex] == null || luminiRaft[shelfIndex].elements == null
                || luminiRaft[shelfIndex].Length != shelfIndex + 3
                || beltSequence.children[shelfIndex] == null)
                return SetupError();

            ObjectSequence beltVariants = beltSequence.children[shelfIndex].GetComponent<ObjectSequence>();
            if (beltVariants == null || beltVariants.children == null || beltVariants.children.Length != shelfIndex + 3)
                return SetupError();
            for (int pieceIndex = 0; pieceIndex < shelfIndex + 3; pieceIndex++)
            {
                GameObject shelfPiece = cuburiRaft[shelfIndex][pieceIndex];
                GameObject lightPiece = luminiRaft[shelfIndex][pieceIndex];
                GameObject beltPiece = beltVariants.children[pieceIndex];
                if (shelfPiece == null || lightPiece == null || beltPiece == null
                    || !shelfPiece.transform.IsChildOf(rafturi[shelfIndex].transform)
                    || !lightPiece.transform.IsChildOf(rafturi[shelfIndex].transform)
                    || shelfPiece.GetComponent<SpriteRenderer>() == null
                    || shelfPiece.GetComponent<Collider2D>() == null
                    || lightPiece.GetComponent<SpriteRenderer>() == null
                    || beltPiece.GetComponent<SpriteRenderer>() == null
                    || beltPiece.GetComponent<Collider2D>() == null
                    || shelfPiece.GetComponent<SpriteRenderer>().sprite == null
                    || shelfPiece.GetComponent<SpriteRenderer>().sprite != beltPiece.GetComponent<SpriteRenderer>().sprite)
                    return SetupError();
            }
        }
        foreach (Transform wheel in rotiBanda)
        {
            if (wheel == null || wheel.GetComponent<SpriteRenderer>() == null) return SetupError();
        }
        return true;
    }

    /// <summary>
    /// Logs one combined message and returns false, so each check can return its result directly.
    /// </summary>
    bool SetupError()
    {
        Debug.LogError("Cap4Game4: verifica referintele SCRIPT, cele 4 rafturi cu 3/4/5/6 cuburi si lumini, ordinea variantelor din cubBandaPrefab, schitaDeRaft, suportSchema, banda, beltSurfaceShader, outlineShader, rotile si efectul spuff.", this);
        return false;
    }

    /// <summary>
    /// Stops input, coroutines and the current sequence before removing spawned objects. It then
    /// puts back materials, wheel rotations, the animator state and positions. Each step checks for
    /// null so teardown works after a partial or failed setup.
    /// </summary>
    void OnDestroy()
    {
        canClick = false;
        beltRunning = false;
        StopAllCoroutines();
        movement?.Kill();
        StopLight();
        ClearChoices();
        ClearEffects();
        if (reloadEvents != null) reloadEvents.MouseEvent -= ReloadButtonClicked;
        if (reloadButton != null) reloadButton.transform.DOKill();
        if (shelfPieces != null)
        {
            foreach (ShelfPiece[] shelf in shelfPieces)
            {
                foreach (ShelfPiece piece in shelf)
                {
                    if (piece.Events != null) piece.Events.MouseEvent -= ShelfPieceClicked;
                    // The original light materials return before outlineMaterial is destroyed, so
                    // no light keeps a destroyed material.
                    if (piece.LightSprite != null) piece.LightSprite.sharedMaterial = piece.OriginalLightMaterial;
                }
            }
        }
        if (outlineMaterial != null) Destroy(outlineMaterial);
        if (wheelRotations != null)
        {
            for (int i = 0; i < rotiBanda.Length; i++)
                if (rotiBanda[i] != null) rotiBanda[i].localRotation = wheelRotations[i];
        }
        if (beltAnimator != null) beltAnimator.enabled = beltAnimatorWasEnabled;
        // The original belt material is restored only if the replacement was created, then the
        // replacement is destroyed.
        if (beltSprite != null && beltMaterial != null) beltSprite.sharedMaterial = originalBeltMaterial;
        if (beltMaterial != null) Destroy(beltMaterial);
        if (supportInitialized)
        {
            if (suportSchema != null) suportSchema.position = supportPosition;
            if (schitaDeRaft != null)
            {
                schitaDeRaft.transform.position = sketchPosition;
                schitaDeRaft.transform.localScale = sketchScale;
            }
            for (int i = 0; i < rafturi.Length; i++)
            {
                if (rafturi[i] == null) continue;
                rafturi[i].transform.position = shelfPositions[i];
                rafturi[i].transform.localScale = shelfScales[i];
            }
        }
        if (runtimeRoot != null) Destroy(runtimeRoot.gameObject);
    }
}
