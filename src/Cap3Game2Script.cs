/*
 * Runs a four-section trail puzzle for several rounds. Start validates the scene references,
 * builds 19 sign/track pairs (17 on land, 2 in the river) and starts the first round. Each round
 * picks which signs are correct, plans track and camera positions so every section fits the frame,
 * and places trees off the route. For each section the player toggles signs and presses OK: a
 * wrong answer costs a life, and a right one walks the veveritaAnimator character to every correct
 * track, leaving footprints. LateUpdate handles footprint contacts and the camera that follows the
 * character; a white overlay hides the layout change between rounds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils;
using EduUtils.Events;
using EduUtils.Sound;
using EduUtils.Visual;
using EduUtils.Interface;
using EduUtils.GameUtil;

public class Cap3Game2Script : MainGameScript
{
    /// <summary>
    /// Lives counter; VerifySection ends the game through die(0) once decreaseLifes returns zero or
    /// less.
    /// </summary>
    public LifeHUD lifeHUD;
    public AudioClip goodFX;
    public AudioClip badFX;
    public AudioClip snowStepFX;
    public AudioClip jumpFX;
    public AudioClip pickupFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public ParticleSystemCleaner heartsEffectPrefab;
    public Animator veveritaAnimator;
    public SpriteRenderer leftFoot;
    public SpriteRenderer rightFoot;
    /// <summary>
    /// Footprint template: its scene position is taken as the character's ground origin
    /// (groundStart), and it is then hidden and cloned by LeaveFootstep.
    /// </summary>
    public GameObject umbraVeveritaPrefab;
    public ObjectSequence[] urmeDeAnimale;
    public GameObject singleTreePrefab;
    public GameObject multipleTreesPrefab;
    public ObjectSequence[] semneDeAnimale;
    public ObjectSequence[] urmeRau;
    /// <summary>
    /// Must have a sprite; SetupTrackShadows makes one copy per track variant, or reuses it when it
    /// already sits under that variant.
    /// </summary>
    public SpriteRenderer trackShadowTemplate;
    public GameObject okButton;
    [Header("Camera - referinte din scena")]
    public Transform sceneCamera;
    public Transform closeButtonTransform;
    public SpriteRenderer endBackground;

    /// <summary>
    /// Local upward offset that UpdateSignHighlight adds to both symbol groups of a hovered or
    /// selected sign.
    /// </summary>
    [SerializeField, Min(0f)] private float signHoverLift = 0.18f;
    [Header("Limite sigure pe uscat - coordonate X din scena")]
    [SerializeField] private Vector2 riverLandX = new Vector2(13.6f, 25.4f);

    [Header("Deplasare")]
    [SerializeField, Min(0.1f)] private float walkSpeed = 3.8f;
    [SerializeField, Min(0.1f)] private float walkAnimationSpeed = 3f;
    /// <summary>
    /// A foot counts as down when its sprite bottom is at most this far above groundPosition.y,
    /// plus 0.04 once it is already down.
    /// </summary>
    [SerializeField, Min(0f)] private float footContactHeight = 0.08f;
    [SerializeField, Min(0f)] private float jumpHeight = 2.4f;
    /// <summary>
    /// Requested right limit for the camera X; CameraRightLimit can lower it to keep the frame
    /// inside endBackground.
    /// </summary>
    [SerializeField] private float cameraEndX = 38.26f;
    [SerializeField, Min(0f)] private float cameraEdgePadding = 0.08f;
    /// <summary>
    /// ValidateSetup accepts only 1 to 4, because each round reads trackOrder, which has 4 entries.
    /// </summary>
    public int RoundCount = 2;
    /// <summary>
    /// Index of the sign under the pointer, or -1 for none.
    /// </summary>
    private int hoveredSign = -1;

    /// <summary>
    /// First sign index of each section: 0-6, 7-8, 9-13, 14-16; the last entry, 17, is also where
    /// the river tracks begin.
    /// </summary>
    private static readonly int[] SectionStarts = { 0, 7, 9, 14, 17 };
    /// <summary>
    /// Camera X offsets from the start position, one per section, used as the first guess in
    /// TryPlanRoundLayout.
    /// </summary>
    private static readonly float[] SectionCameraOffsets = { 0f, 12.8f, 27.8f, 38.26f };
    /// <summary>
    /// Child indices of the 13-entry symbol group that wrong signs may show; there are 11 of them,
    /// and one round needs 8.
    /// </summary>
    private static readonly int[] WrongSymbols = { 0,2,3,4,5,6,7,9,10,11,12 };

    /// <summary>
    /// Clip lengths keyed by clip name; waits and the jump speed look these up by state name, so
    /// each state needs an equally named clip.
    /// </summary>
    private readonly Dictionary<string, float> clipDurations = new Dictionary<string, float>();
    private readonly List<GameObject> scenery = new List<GameObject>();
    private readonly List<GameObject> footsteps = new List<GameObject>();
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, snowStepFXClip, jumpFXClip, pickupFXClip;
    /// <summary>
    /// Both arrays are indexed 0-18: 0-16 are the land pairs and 17-18 the river tracks with their
    /// cloned signs.
    /// </summary>
    private ObjectSequence[] signs, tracks;
    /// <summary>
    /// Per sign: group 0 holds the letters (correct answer) and group 1 the symbols (wrong answer).
    /// </summary>
    private ObjectSequence[,] symbolGroups;
    private SequenceMouseEvent[] signEvents, trackEvents;
    private MouseEventSystem okEvent;
    private bool canClick, initialized, following, walking, landingFootstepPending;
    private bool leftFootDown, rightFootDown;
    private bool[] correct, selected;
    private Vector3[] initialSignPositions, initialTrackPositions, signScales, trackScales;
    private Tween[] selectionTweens;
    private Tween[] hoverTweens;
    /// <summary>
    /// One shadow per sign and per track variant (4); only the shadow of the current trackVariant
    /// is shown.
    /// </summary>
    private SpriteRenderer[,] trackShadows;
    /// <summary>
    /// Rest local positions of the two symbol groups; hover lift is measured from these.
    /// </summary>
    private Vector3[,] signVisualPositions;
    /// <summary>
    /// Parent created in Start that carries the character; its position is the offset of
    /// groundPosition from groundStart, plus any jump height.
    /// </summary>
    private Transform movementRoot;
    /// <summary>
    /// groundPosition is the character's logical point on the ground, with no jump height, used for
    /// travel, footprints and camera follow.
    /// </summary>
    private Vector3 cameraStart, groundStart, groundPosition, okScale;
    private Coroutine idleRoutine;
    /// <summary>
    /// riverCorrect picks the correct river track (0 for index 17, 1 for 18); lastIdle is -1 until
    /// the first idle clip and then alternates.
    /// </summary>
    private int round, lastIdle = -1, section, trackVariant, riverCorrect;
    /// <summary>
    /// Shuffled track variants, one per round, so no variant repeats within the four allowed
    /// rounds.
    /// </summary>
    private int[] trackOrder;
    private float lastStepSound;
    private Camera gameplayCamera;
    private GameObject transitionCanvas;
    private CanvasGroup transitionFade;
    /// <summary>
    /// Camera X planned for each of the four sections, filled by TryPlanRoundLayout.
    /// </summary>
    private float[] sectionCameraX;

    private void Start()
    {
        // A failed check has already logged an error; disabling the component also keeps
        // LateUpdate from running on missing references.
        if (!ValidateSetup())
        {
            enabled = false;
            return;
        }

        cameraStart = sceneCamera.position;
        gameplayCamera = sceneCamera.GetComponent<Camera>();
        groundStart = umbraVeveritaPrefab.transform.position;
        groundPosition = groundStart;
        umbraVeveritaPrefab.SetActive(false);
        okScale = okButton.transform.localScale;
        // Keeping world position while reparenting makes the close button move with the camera.
        closeButtonTransform.SetParent(sceneCamera, true);
        movementRoot = new GameObject("DeplasareVeverita").transform;
        movementRoot.SetParent(transform, false);
        movementRoot.position = Vector3.zero;
        // The character is reparented with its world position kept; moving movementRoot by
        // groundPosition - groundStart then moves it relative to where it was placed.
        veveritaAnimator.transform.SetParent(movementRoot, true);
        foreach (AnimationClip clip in veveritaAnimator.runtimeAnimatorController.animationClips) clipDurations[clip.name] = clip.length;

        SetupSigns();
        // Drawn once, so every round in this session shows a different track variant.
        trackOrder = ShuffledIndices(4);
        MouseEventProccessor.Instance.captureMouseMouveEvents = true;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");
        snowStepFXClip = sManager.addSound(snowStepFX, "SFX");
        snowStepFXClip.RelativeVolume = 0.35f;
        jumpFXClip = sManager.addSound(jumpFX, "SFX");
        pickupFXClip = sManager.addSound(pickupFX, "SFX");
        okEvent = okButton.GetOrAddComponent<MouseEventSystem>();
        okEvent.hasDoubleClick = false;
        okEvent.MouseEvent += OkButtonClicked;

        // Set before the first round so LateUpdate starts handling footprints and camera clamping.
        initialized = true;
        CreateRoundTransition();
        DoStart();
    }

    private void SetupSigns()
    {
        // 17 land signs plus 2 river ones, so 19 when validation passed.
        int count = semneDeAnimale.Length + 2;
        signs = new ObjectSequence[count]; tracks = new ObjectSequence[count]; symbolGroups = new ObjectSequence[count, 2]; signEvents = new SequenceMouseEvent[count]; trackEvents = new SequenceMouseEvent[count];
        signVisualPositions = new Vector3[count, 2];
        trackShadows = new SpriteRenderer[count, 4];
        initialSignPositions = new Vector3[count]; initialTrackPositions = new Vector3[count]; signScales = new Vector3[count]; trackScales = new Vector3[count]; correct = new bool[count]; selected = new bool[count]; selectionTweens = new Tween[count]; hoverTweens = new Tween[count];
        trackShadowTemplate.gameObject.SetActive(false);
        // Semnele de la rau pastreaza fata de urma lor pozitia relativa
        // a primului semn fata de prima urma.
        Vector3 fallbackOffset = semneDeAnimale[0].transform.position - urmeDeAnimale[0].transform.position;
        for (int i = 0; i < count; i++)
        {
            if (i < semneDeAnimale.Length) { signs[i] = semneDeAnimale[i]; tracks[i] = urmeDeAnimale[i]; }
            else { tracks[i] = urmeRau[i - semneDeAnimale.Length]; signs[i] = Instantiate(semneDeAnimale[0], tracks[i].transform.position + fallbackOffset, Quaternion.identity, transform); }
            signs[i].startRandom = false; tracks[i].startRandom = false;
            for (int g = 0; g < 2; g++)
            {
                // Requires at least two children on each sign; ValidateSetup checks exactly two
                // for land signs, and the clones copy the first one.
                symbolGroups[i,g] = signs[i].children[g].GetComponent<ObjectSequence>();
                symbolGroups[i,g].startRandom = false;
                signVisualPositions[i,g] = symbolGroups[i,g].transform.localPosition;
            }
            SetupTrackShadows(i);
            // These positions and scales are the baseline that each round, selection scale and
            // collect animation return to.
            initialSignPositions[i] = signs[i].transform.position; initialTrackPositions[i] = tracks[i].transform.position; signScales[i] = signs[i].transform.localScale; trackScales[i] = tracks[i].transform.localScale;
            // Sign and track both resolve to the same index, so clicking either one toggles the
            // same pair.
            signEvents[i] = signs[i].gameObject.GetOrAddComponent<SequenceMouseEvent>(); signEvents[i].hasDoubleClick = false; signEvents[i].MouseEvent += SemnDeAnimaleClicked;
            // Gives each track a clickable area of radius 0.7.
            tracks[i].gameObject.GetOrAddComponent<CircleCollider2D>().radius = 0.7f;
            trackEvents[i] = tracks[i].gameObject.GetOrAddComponent<SequenceMouseEvent>(); trackEvents[i].hasDoubleClick = false; trackEvents[i].MouseEvent += UrmaClicked;
        }
    }

    private void SetupTrackShadows(int index)
    {
        for (int variant = 0; variant < 4; variant++)
        {
            SpriteRenderer original = tracks[index].children[variant].GetComponent<SpriteRenderer>();
            // The template is reused in place if it already belongs to this variant; any other
            // variant gets a new copy.
            SpriteRenderer shadow = trackShadowTemplate.transform.parent == original.transform
                ? trackShadowTemplate
                : Instantiate(trackShadowTemplate, original.transform, false);
            shadow.sprite = original.sprite;
            shadow.flipX = original.flipX;
            shadow.flipY = original.flipY;
            shadow.sortingLayerID = original.sortingLayerID;
            // One sorting order below the original, so the shadow draws behind its track.
            shadow.sortingOrder = original.sortingOrder - 1;
            Color shadowColor = shadow.color;
            shadowColor.a = 0.5f;
            shadow.color = shadowColor;
            shadow.gameObject.SetActive(false);
            trackShadows[index,variant] = shadow;
        }
    }

    private void DoStart()
    {
        // When the layout cannot fit, the round is not shown and no clicks are enabled.
        if (!PrepareRound()) return;
        StartCoroutine(ShowSection());
    }

    private bool PrepareRound()
    {
        canClick = false;
        SetHoveredSign(-1);
        // The track variant for this round is chosen before the sign highlights are reset, because
        // UpdateSignHighlight shows the shadow of that variant.
        trackVariant = trackOrder[round]; following = false; StopIdle(); ClearObjects(scenery); ClearObjects(footsteps);
        movementRoot.position = Vector3.zero;
        groundPosition = groundStart;
        sceneCamera.position = cameraStart;
        section = 0; walking = false; landingFootstepPending = false; leftFootDown = rightFootDown = false;
        // 15 letters are shuffled; with the counts below a round uses 11 of them, each on only one
        // correct sign.
        int[] letterOrder = ShuffledIndices(15);
        int[] symbolOrder = (int[])WrongSymbols.Clone(); Shuffle(symbolOrder);
        int letterIndex = 0, symbolIndex = 0;
        // Portiunile de uscat au 50-70% semne corecte, iar sectiunea raului are
        // un singur semn corect pe mal si unul pe una dintre cele doua urme din rau.
        riverCorrect = UnityEngine.Random.Range(0,2);
        for (int part = 0; part < 4; part++)
        {
            // Section sizes are 7, 2, 5 and 3, and CorrectCount yields exactly 4, 2 and 3 correct
            // for sizes 7, 5 and 3 (for 7: ceil(3.5)=4, floor(4.9)=4); section 1 is fixed at 1.
            int count = SectionStarts[part+1] - SectionStarts[part];
            int correctCount = part == 1 ? 1 : CorrectCount(count);
            int[] normal = ShuffledIndices(count);
            // The first correctCount shuffled offsets are marked correct, so correct signs land at
            // random places within the section.
            for (int offset = 0; offset < count; offset++) correct[SectionStarts[part] + normal[offset]] = offset < correctCount;
        }
        // Exactly one of the two river tracks is correct.
        correct[17] = riverCorrect == 0; correct[18] = riverCorrect == 1;
        for (int i = 0; i < signs.Length; i++)
        {
            if (selectionTweens[i] != null) selectionTweens[i].Kill();
            selected[i] = false;
            ResetSignHighlight(i);
            // Urmele de pe uscat primesc in rundele urmatoare mici offset-uri aleatoare;
            // semnul se muta impreuna cu urma lui.
            Vector3 trackOffset = i < 17 && round > 0
                ? new Vector3(UnityEngine.Random.Range(-0.15f,0.15f),UnityEngine.Random.Range(-0.35f,0.35f),0f)
                : Vector3.zero;
            tracks[i].transform.position = initialTrackPositions[i] + trackOffset;
            signs[i].transform.position = initialSignPositions[i] + trackOffset;
            tracks[i].transform.localScale = trackScales[i]; signs[i].transform.localScale = signScales[i]; tracks[i].setCurrentChildIndex(trackVariant);
            // The sign shows its letter group when correct and its symbol group otherwise.
            int side = correct[i] ? 0 : 1; signs[i].setCurrentChildIndex(side);
            symbolGroups[i,side].setCurrentChildIndex(correct[i] ? letterOrder[letterIndex++] : symbolOrder[symbolIndex++]);
            signs[i].gameObject.SetActive(true); tracks[i].gameObject.SetActive(true);
        }
        // Trees are generated only after this, because ClearOfRoute tests the final track
        // positions.
        if (!PrecalculateRoundLayout()) return false;
        GenerateTrees();
        return true;
    }

    private bool PrecalculateRoundLayout()
    {
        // Pozitiile urmelor si ale camerelor sunt planificate inainte de generarea
        // copacilor, astfel incat copacii sa poata evita traseul final.
        float[] x = new float[tracks.Length];
        // Only x is planned; the y and z set by PrepareRound are kept.
        for (int i = 0; i < tracks.Length; i++) x[i] = tracks[i].transform.position.x;
        float halfWidth = gameplayCamera.orthographicSize * gameplayCamera.aspect;
        // A false result leaves no camera plan, and the caller abandons the round.
        if (!TryPlanRoundLayout(x, correct, groundStart.x, halfWidth, cameraStart.x, CameraRightLimit(cameraEndX, endBackground.bounds.max.x, halfWidth, cameraEdgePadding), riverLandX.x, riverLandX.y, out sectionCameraX))
        {
            Debug.LogError("Cap3Game2: cadrul este prea ingust pentru veverita, semne si pietrele fixe din rau. Verifica aspectul camerei si limitele riverLandX din SCRIPT.", this);
            return false;
        }
        for (int i = 0; i < tracks.Length; i++)
        {
            // Semnele se muta impreuna cu urmele, astfel incat raman suprapuse
            // la pozitia planificata.
            float delta = x[i] - tracks[i].transform.position.x;
            tracks[i].transform.position += Vector3.right * delta;
            signs[i].transform.position += Vector3.right * delta;
        }
        return true;
    }

    /// <summary>
    /// Plans in place: x receives new track X values, cameras gets one X per section, and false
    /// means some section cannot fit. The 1.1 margin keeps tracks off the frame edge; the 2.2
    /// margin keeps the character's starting point inside the frame.
    /// </summary>
    private static bool TryPlanRoundLayout(float[] x, bool[] correctFlags, float squirrelStart, float halfWidth, float cameraStartX, float cameraLimit, float dryLeftX, float dryRightX, out float[] cameras)
    {
        cameras = new float[4];
        // The frame must be wider than twice the 1.1 edge margin, the camera must be able to move
        // right, and the dry-land limits must be in order.
        if (halfWidth <= 1.1f || cameraLimit < cameraStartX || dryLeftX >= dryRightX) return false;
        // Sectiunile se planifica in ordine; fiecare camera porneste de la punctul
        // in care veverita a ajuns la finalul sectiunii anterioare.
        for (int part = 0; part < 4; part++)
        {
            float partCamera = Mathf.Clamp(cameraStartX + SectionCameraOffsets[part], cameraStartX, cameraLimit);
            // The section 1 camera is pushed right until both river tracks sit at least 1.1 inside
            // its right edge.
            if (part == 1) partCamera = Mathf.Max(partCamera, Mathf.Max(x[17], x[18]) + 1.1f - halfWidth);
            if (partCamera > cameraLimit + 0.0001f) return false;
            // The character starts each section where the previous one left it: its start point,
            // the correct river track after section 1, or the last correct sign of the previous
            // section.
            float start = part == 0 ? squirrelStart : part == 2 ? x[correctFlags[17] ? 17 : 18] : x[LastCorrectSign(correctFlags, part - 1)];
            if (part == 1 || part == 3)
            {
                int previous = LastCorrectSign(correctFlags, part - 1);
                float limit = partCamera - halfWidth + 2.2f;
                if (x[previous] < limit)
                {
                    // Daca ultimul semn corect al sectiunii anterioare iese din cadru,
                    // isi schimba pozitia cu cel mai apropiat semn de dupa el ramas vizibil.
                    int replacement = -1;
                    // Searches only the rest of the previous section, after the correct sign, for
                    // the nearest position that is still in frame.
                    for (int i = previous + 1; i < SectionStarts[part]; i++)
                        if (x[i] >= limit && (replacement < 0 || x[i] < x[replacement])) replacement = i;
                    if (replacement < 0) return false;
                    // Only x values are swapped; the correct flag stays with its index, so the
                    // correct sign moves to the visible position.
                    float exchanged = x[previous]; x[previous] = x[replacement]; x[replacement] = exchanged;
                }
                start = x[previous];
            }
            // The camera is pulled left so the start point stays at least 2.2 inside its left
            // edge; for example, start 20 and halfWidth 8 cap cameraX at 25.8.
            float cameraX = part == 0 ? partCamera : Mathf.Min(partCamera, start + halfWidth - 2.2f);
            if (cameraX < cameraStartX || (part > 0 && start > cameraX + halfWidth - 2.2f)) return false;
            cameras[part] = cameraX;
            float left = cameraX - halfWidth + 1.1f, right = cameraX + halfWidth - 1.1f;
            // Primele doua sectiuni raman pe uscatul din stanga raului,
            // ultimele doua pe uscatul din dreapta lui.
            if (part < 2) right = Mathf.Min(right, dryLeftX); else left = Mathf.Max(left, dryRightX);
            // At least 2 units of usable width are required for the section's tracks.
            if (right - left < 2f) return false;
            int from = SectionStarts[part], to = SectionStarts[part+1];
            float originalLeft = float.PositiveInfinity, originalRight = float.NegativeInfinity;
            for (int i = from; i < to; i++) { originalLeft = Mathf.Min(originalLeft,x[i]); originalRight = Mathf.Max(originalRight,x[i]); }
            float originalWidth = originalRight - originalLeft;
            // Tracks are only compressed, never spread wider than their current span.
            float width = Mathf.Min(originalWidth, right - left);
            float remappedLeft = Mathf.Clamp(originalLeft,left,right - width);
            // Se pastreaza ordinea si proportiile urmelor, comprimate in portiunea disponibila.
            for (int i = from; i < to; i++) x[i] = remappedLeft + (originalWidth > 0.0001f ? (x[i] - originalLeft) / originalWidth * width : 0f);
            // After planning, both river tracks must still fit inside the section 1 frame.
            if (part == 1) for (int i = 17; i < 19; i++) if (x[i] < cameraX - halfWidth + 1.1f || x[i] > cameraX + halfWidth - 1.1f) return false;
        }
        return true;
    }

    /// <summary>
    /// Scans the section backwards and returns the highest correct index, which is the last one the
    /// character walks to.
    /// </summary>
    private static int LastCorrectSign(bool[] correctFlags, int part)
    {
        for (int index = SectionStarts[part + 1] - 1; index >= SectionStarts[part]; index--)
            if (correctFlags[index]) return index;
        throw new InvalidOperationException("Each section must contain at least one correct normal sign.");
    }

    private void SemnDeAnimaleClicked(ObjectSequence target, MouseEventType type)
    {
        int index = Array.IndexOf(signs, target);
        HandleSignHover(index, type);
        // Hover is handled for every event type; only a mouse UP while clicks are enabled toggles
        // a selection.
        if (type != MouseEventType.UP || !canClick || gameIsDead) return;
        if (index >= 0 && InCurrentSection(index)) ToggleSelection(index);
    }

    private void UrmaClicked(ObjectSequence target, MouseEventType type)
    {
        int index = Array.IndexOf(tracks, target);
        HandleSignHover(index, type);
        if (type != MouseEventType.UP || !canClick || gameIsDead) return;
        if (index >= 0 && InCurrentSection(index)) ToggleSelection(index);
    }

    private void OkButtonClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.UP || !canClick || gameIsDead) return;
        bool any = false, solved = true;
        // solved requires every sign of the section to match its flag, so one missing correct sign
        // or one extra wrong sign fails the check.
        for (int i = 0; i < signs.Length; i++) if (InCurrentSection(i)) { any |= selected[i]; solved &= selected[i] == correct[i]; }
        // With nothing selected, the press is ignored and costs no life.
        if (!any) return;
        // Clicks are disabled until VerifySection re-enables them or moves on.
        canClick = false; SetHoveredSign(-1); StopIdle(); Pulse(okButton.transform, okScale);
        StartCoroutine(VerifySection(solved));
    }

    private bool InCurrentSection(int index)
    {
        // Urmele din rau (17 si 18) apartin doar sectiunii a doua.
        if (index >= 17) return section == 1;
        // For section 3 this reads SectionStarts[4] = 17, so land indices 14-16 belong to it.
        return index >= SectionStarts[section] && index < SectionStarts[section + 1];
    }

    private void HandleSignHover(int index, MouseEventType type)
    {
        if (index < 0) return;
        if (type == MouseEventType.EXIT)
        {
            // A leave event clears the hover only if this sign is the one currently hovered, so a
            // late exit does not cancel another sign's hover.
            if (hoveredSign == index) SetHoveredSign(-1);
        }
        else if (type == MouseEventType.ENTER || type == MouseEventType.OVER)
        {
            // Hovering is allowed only on signs of the current section while clicks are enabled;
            // anything else clears it.
            SetHoveredSign(canClick && !gameIsDead && InCurrentSection(index) ? index : -1);
        }
    }

    private void SetHoveredSign(int index)
    {
        // Returning early avoids restarting the lift tween on every OVER event for the same sign.
        if (hoveredSign == index) return;
        int previous = hoveredSign;
        hoveredSign = index;
        if (previous >= 0) UpdateSignHighlight(previous);
        if (hoveredSign >= 0) UpdateSignHighlight(hoveredSign);
    }

    private void UpdateSignHighlight(int index)
    {
        // A selected sign keeps its lift and shadow after the pointer leaves.
        bool highlight = selected[index] || hoveredSign == index;
        // The previous tween is killed so two lift tweens never fight over the same transforms.
        if (hoverTweens[index] != null) hoverTweens[index].Kill();
        trackShadows[index,trackVariant].gameObject.SetActive(highlight);
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        for (int part = 0; part < 2; part++)
        {
            Vector3 target = signVisualPositions[index,part] + (highlight ? Vector3.up * signHoverLift : Vector3.zero);
            sequence.Join(symbolGroups[index,part].transform.DOLocalMove(target,0.14f).SetEase(Ease.OutSine));
        }
        hoverTweens[index] = sequence;
    }

    private void ResetSignHighlight(int index)
    {
        if (hoverTweens[index] != null) hoverTweens[index].Kill();
        // All four variants are hidden because the round's trackVariant may have changed since a
        // shadow was shown.
        for (int variant = 0; variant < 4; variant++) trackShadows[index,variant].gameObject.SetActive(false);
        for (int part = 0; part < 2; part++) symbolGroups[index,part].transform.localPosition = signVisualPositions[index,part];
    }

    private void ToggleSelection(int index)
    {
        selected[index] = !selected[index];
        SetSelectionVisual(index);
    }

    private void SetSelectionVisual(int index)
    {
        UpdateSignHighlight(index);
        if (selectionTweens[index] != null) selectionTweens[index].Kill();
        // Selected pairs grow to 1.18 times their base scale; deselected ones return to it.
        float multiplier = selected[index] ? 1.18f : 1f;
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        sequence.Append(signs[index].transform.DOScale(signScales[index] * multiplier, 0.16f).SetEase(Ease.OutBack));
        sequence.Join(tracks[index].transform.DOScale(trackScales[index] * multiplier, 0.16f).SetEase(Ease.OutBack));
        selectionTweens[index] = sequence;
    }

    private IEnumerator ShowSection()
    {
        StartIdle();
        float cameraX = sectionCameraX[section];
        // Moves to the X planned for this section over 0.55 s before any sign appears.
        yield return sceneCamera.DOMoveX(cameraX, 0.55f).SetEase(Ease.InOutSine).SetTarget(this).WaitForCompletion();
        for (int i = 0; i < signs.Length; i++)
        {
            if (InCurrentSection(i))
            {
                signs[i].gameObject.SetActive(true);
                // Each sign of the section pops from 75% of its scale, 0.04 s after the previous
                // one.
                signs[i].transform.localScale = signScales[i] * 0.75f;
                signs[i].transform.DOScale(signScales[i], 0.2f).SetEase(Ease.OutBack).SetTarget(this);
                yield return new WaitForSeconds(0.04f);
            }
        }
        yield return new WaitForSeconds(0.2f);
        Debug.Log("cerinta: Traseul " + (round + 1) + ", portiunea " + (section + 1) + ". Alege doar urmele cu litere, apoi apasa bifa.", this);
        // Clicks open only after the reveal, and not once the game has ended.
        canClick = !gameIsDead;
    }

    private IEnumerator VerifySection(bool solved)
    {
        sManager.Play(solved ? goodFXClip : badFXClip);
        if (!solved)
        {
            // The game ends only when the returned life count reaches zero; otherwise the section
            // restarts with all selections cleared.
            int lives = lifeHUD.decreaseLifes();
            PlaySquirrel("alunita_sad");
            yield return new WaitForSeconds(clipDurations["alunita_sad"] + 0.06f);
            for (int i = 0; i < signs.Length; i++) if (InCurrentSection(i)) { selected[i] = false; SetSelectionVisual(i); }
            if (lives <= 0) die(0); else { StartIdle(); canClick = !gameIsDead; }
            yield break;
        }
        // Only correct pairs are left on screen while the character travels.
        yield return HideWrongTracks();
        string happy = UnityEngine.Random.value < 0.5f ? "veverita_happy" : "alunita_happy2";
        PlaySquirrel(happy);
        yield return new WaitForSeconds(clipDurations[happy] + 0.06f);
        // Lets LateUpdate move the camera after the character during travel.
        following = true;
        // Veverita merge pe rand la fiecare semn corect al sectiunii;
        // in sectiunea raului sare apoi pe urma corecta din rau.
        if (section == 2)
        {
            Vector3 startDestination = tracks[SectionStarts[section]].transform.position + Vector3.left * 0.8f;
            yield return Travel(startDestination, true);
        }
        // Correct signs are visited in index order, each one collected on arrival.
        foreach (int correctIndex in CorrectSignsInSection(correct, section))
        {
            yield return Travel(tracks[correctIndex].transform.position, false);
            yield return CollectSign(correctIndex);
        }
        if (section == 1)
        {
            // Section 1 ends with a jump onto the correct river track.
            int knownSign = 17 + riverCorrect;
            yield return Travel(tracks[knownSign].transform.position, true);
            yield return CollectSign(knownSign);
        }
        for (int i = 0; i < signs.Length; i++) if (InCurrentSection(i)) signs[i].gameObject.SetActive(false);
        section++;
        // The next section starts from the character's current position; ShowSection moves the
        // camera to the planned X.
        if (section < 4) { following = false; yield return ShowSection(); yield break; }
        following = false;
        PlaySquirrel("veverita_happy");
        yield return new WaitForSeconds(clipDurations["veverita_happy"] + 0.2f);
        Vector3 exit = groundPosition;
        // The character walks at least to 3 units past the right edge of the frame before the
        // round ends.
        exit.x = Mathf.Max(exit.x, ScreenEdgeX(true));
        yield return Travel(exit, false);
        round++;
        // die(1) after the last round; otherwise the next round starts behind the white overlay.
        if (round >= RoundCount) { die(1); }
        else yield return EnterNextRound();
    }

    private IEnumerator CollectSign(int index)
    {
        if (selectionTweens[index] != null) selectionTweens[index].Kill();
        selected[index] = false;
        UpdateSignHighlight(index);
        // Effect and sound play only for a correct sign; both calls in VerifySection pass correct
        // indices.
        if (correct[index])
        {
            sManager.Play(pickupFXClip);
            Instantiate(goodEffectPrefab, signs[index].transform.position, Quaternion.identity, transform);
        }
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        sequence.Append(signs[index].transform.DOScale(Vector3.zero, 0.12f).SetEase(Ease.InBack));
        sequence.Join(tracks[index].transform.DOScale(Vector3.zero, 0.12f).SetEase(Ease.InBack));
        yield return sequence.WaitForCompletion();
        // Deactivation follows the shrink so the objects vanish after the animation, not in the
        // middle of it.
        signs[index].gameObject.SetActive(false); tracks[index].gameObject.SetActive(false);
    }

    private IEnumerator HideWrongTracks()
    {
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        // All wrong pairs of the section shrink at the same time, as one sequence.
        for (int i = 0; i < signs.Length; i++) if (InCurrentSection(i) && !correct[i]) { if (selectionTweens[i] != null) selectionTweens[i].Kill(); sequence.Join(signs[i].transform.DOScale(Vector3.zero,0.18f).SetEase(Ease.InBack)); sequence.Join(tracks[i].transform.DOScale(Vector3.zero,0.18f).SetEase(Ease.InBack)); }
        yield return sequence.WaitForCompletion();
        for (int i = 0; i < signs.Length; i++) if (InCurrentSection(i) && !correct[i]) { signs[i].gameObject.SetActive(false); tracks[i].gameObject.SetActive(false); }
    }

    private IEnumerator Travel(Vector3 destination, bool jump)
    {
        Vector3 start = groundPosition;
        float distance = Vector3.Distance(start, destination);
        // Walking takes distance / walkSpeed with a 0.1 s floor, and jumps have a 0.85 s floor
        // before halving; a 1-unit jump lasts max(0.85, 0.26) * 0.5 = 0.425 s.
        float duration = Mathf.Max(jump ? 0.85f : 0.1f, distance / walkSpeed);
        if (jump) duration *= 0.5f;
        string state = jump ? "alunita_jump" : "alunita_walk";
        walking = !jump;
        // A jump sets the animator speed so the jump clip lasts exactly one jump; walking uses the
        // fixed walkAnimationSpeed.
        veveritaAnimator.speed = jump ? clipDurations[state] / duration : walkAnimationSpeed;
        // An ongoing walk clip is not restarted, so back-to-back walks keep the stride going.
        if (jump || !veveritaAnimator.GetCurrentAnimatorStateInfo(0).IsName("alunita_walk")) PlaySquirrel(state);
        if (jump) sManager.Play(jumpFXClip);
        float elapsed = 0f;
        while (elapsed < duration && !gameIsDead)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            groundPosition = Vector3.Lerp(start, destination, t);
            // The jump arc is sin(t*pi) * jumpHeight, so it peaks at 2.4 above ground at t = 0.5
            // and lands at t = 1.
            movementRoot.position = groundPosition - groundStart + (jump ? Vector3.up * (Mathf.Sin(t * Mathf.PI) * jumpHeight) : Vector3.zero);
            yield return null;
        }
        // Snaps to the exact destination; the loop can stop short when the game ends or when frame
        // time overshoots.
        groundPosition = destination;
        movementRoot.position = destination - groundStart;
        veveritaAnimator.speed = 1f;
        walking = false;
        // The next UpdateFootContacts drops prints for every foot that is down, then clears this
        // flag.
        if (jump) landingFootstepPending = true;
    }

    private void LeaveFootstep(Vector3 position)
    {
        GameObject footstep = Instantiate(umbraVeveritaPrefab, position, Quaternion.identity, transform);
        footstep.SetActive(true);
        SpriteRenderer shadow = footstep.GetComponent<SpriteRenderer>();
        // Footprints are sorted one below the sorting order of track 0's current variant, so they
        // draw under the tracks.
        SpriteRenderer track = tracks[0].CurrentChild.GetComponent<SpriteRenderer>();
        if (shadow != null && track != null) { shadow.sortingLayerID = track.sortingLayerID; shadow.sortingOrder = track.sortingOrder - 1; }
        footsteps.Add(footstep);
        // The step sound plays at most once every 0.2 s, even when both feet land together.
        if (Time.time - lastStepSound >= 0.2f) { sManager.Play(snowStepFXClip); lastStepSound = Time.time; }
    }

    private void LateUpdate()
    {
        if (!initialized) return;
        // Runs in LateUpdate so the foot sprites are read after the animator has posed them this
        // frame.
        UpdateFootContacts();
        if (following)
        {
            // Camera urmareste traseul, dar nu depaseste pozitia initiala sau fundalul.
            Vector3 desired = cameraStart;
            desired.x = ClampCameraX(groundPosition.x + 4f);
            // Exponential easing toward 4 units ahead of the character; at 60 fps it closes about
            // 8% of the gap per frame.
            sceneCamera.position = Vector3.Lerp(sceneCamera.position, desired, 1f - Mathf.Exp(-5f * Time.deltaTime));
        }
        // The clamp runs every frame, with or without following, so tweens and lerps never push
        // the frame past its limits.
        Vector3 clamped = sceneCamera.position;
        clamped.x = ClampCameraX(clamped.x);
        sceneCamera.position = clamped;
    }

    private float ClampCameraX(float x)
    {
        float halfWidth = gameplayCamera.orthographicSize * gameplayCamera.aspect;
        float maximumX = CameraRightLimit(cameraEndX, endBackground.bounds.max.x, halfWidth, cameraEdgePadding);
        // If the right limit falls left of the start, the camera stays at its start X.
        return Mathf.Clamp(x, cameraStart.x, Mathf.Max(cameraStart.x, maximumX));
    }

    private static float CameraRightLimit(float requestedEnd, float backgroundRight, float halfWidth, float padding)
    {
        // Cadrul nu depaseste capatul cerut sau marginea dreapta a ultimului fundal.
        return Mathf.Min(requestedEnd, backgroundRight - halfWidth - padding);
    }

    private void UpdateFootContacts()
    {
        bool leftDown = FootIsDown(leftFoot.bounds.min.y - groundPosition.y,leftFootDown,footContactHeight);
        bool rightDown = FootIsDown(rightFoot.bounds.min.y - groundPosition.y,rightFootDown,footContactHeight);
        // Prints are made only while the walk state is actually playing, not during a cross-fade
        // or an idle clip.
        bool walkingNow = walking && !gameIsDead && !veveritaAnimator.IsInTransition(0) && veveritaAnimator.GetCurrentAnimatorStateInfo(0).IsName("alunita_walk");
        if (FootTouchedDown(leftDown,leftFootDown,walkingNow,landingFootstepPending)) PlaceFootstep(leftFoot);
        if (FootTouchedDown(rightDown,rightFootDown,walkingNow,landingFootstepPending)) PlaceFootstep(rightFoot);
        // States are saved after the check so the next frame can spot an up-to-down change; the
        // landing flag lasts one frame.
        leftFootDown = leftDown; rightFootDown = rightDown; landingFootstepPending = false;
    }

    private void PlaceFootstep(SpriteRenderer foot)
    {
        Bounds bounds = foot.bounds;
        // The print goes under the middle of the foot sprite at its lowest point, using the ground
        // z.
        LeaveFootstep(new Vector3(bounds.center.x,bounds.min.y,groundPosition.z));
    }

    private static bool FootIsDown(float height,bool wasDown,float contactHeight)
    {
        // Un picior aflat deja pe sol primeste o toleranta mica, pentru a evita
        // palpairea contactului de la un cadru la altul.
        return height <= contactHeight + (wasDown ? 0.04f : 0f);
    }

    private static bool FootTouchedDown(bool downNow,bool wasDown,bool moving,bool landing)
    {
        // Urma se pune doar in mijlocul unui pas reusit sau la aterizare, nu la idle.
        return (moving || landing) && downNow && (!wasDown || landing);
    }

    private float ScreenEdgeX(bool right)
    {
        float halfWidth = gameplayCamera.orthographicSize * gameplayCamera.aspect;
        // Adds 3 units beyond the frame edge, so a character placed there starts fully out of
        // view.
        return sceneCamera.position.x + (right ? 1f : -1f) * (halfWidth + 3f);
    }

    private void CreateRoundTransition()
    {
        // Un overlay alb ascunde repozitionarea scenei intre runde.
        transitionCanvas = new GameObject("TranzitieZapada", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));
        transitionCanvas.transform.SetParent(transform, false);
        Canvas canvas = transitionCanvas.GetComponent<Canvas>();
        // Screen-space overlay at sorting order 9999, so it covers the scene.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 9999;
        transitionFade = transitionCanvas.GetComponent<CanvasGroup>();
        // It starts transparent and lets clicks pass, so it does not block input even while shown.
        transitionFade.alpha = 0f; transitionFade.blocksRaycasts = false; transitionFade.interactable = false;
        GameObject imageObject = new GameObject("AlbZapada", typeof(RectTransform), typeof(Image));
        imageObject.transform.SetParent(transitionCanvas.transform, false);
        Image image = imageObject.GetComponent<Image>();
        image.color = new Color(0.93f,0.97f,1f); image.raycastTarget = false;
        RectTransform rect = image.rectTransform;
        // Stretched to the full canvas with zero offsets.
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = Vector2.zero; rect.offsetMax = Vector2.zero;
        transitionCanvas.SetActive(false);
    }

    private IEnumerator EnterNextRound()
    {
        // Pozitiile sunt recalculate sub overlayul alb, apoi veverita intra
        // din marginea stanga a cadrului in timp ce overlayul dispare.
        transitionCanvas.SetActive(true);
        // The scene is rebuilt only once the overlay is fully opaque.
        yield return transitionFade.DOFade(1f,0.35f).SetEase(Ease.InOutSine).SetTarget(this).WaitForCompletion();
        // If layout fails, the overlay stays opaque and the round does not start.
        if (!PrepareRound()) yield break;
        groundPosition = groundStart; groundPosition.x = ScreenEdgeX(false);
        movementRoot.position = groundPosition - groundStart;
        // AutoKill is off so the tween still exists for WaitForCompletion after the walk, which
        // may outlast the fade; it is killed by hand afterward.
        Tween reveal = transitionFade.DOFade(0f,0.45f).SetEase(Ease.InOutSine).SetAutoKill(false).SetTarget(this);
        yield return Travel(groundStart, false);
        yield return reveal.WaitForCompletion(); reveal.Kill();
        transitionCanvas.SetActive(false);
        yield return ShowSection();
    }

    private void GenerateTrees()
    {
        // 18 trees: every third one uses the multi-tree prefab, and even-numbered ones go to the
        // upper band.
        for (int i = 0; i < 18; i++)
        {
            GameObject prefab = i % 3 == 0 ? multipleTreesPrefab : singleTreePrefab;
            GameObject tree = Instantiate(prefab, Vector3.zero, Quaternion.identity, transform);
            tree.transform.localScale = prefab.transform.localScale * UnityEngine.Random.Range(0.85f, 1.1f);
            SpriteRenderer[] renderers = tree.GetComponentsInChildren<SpriteRenderer>();
            bool accepted = false;
            // Up to 40 random spots are tried; a tree that never clears the route is destroyed
            // instead of kept.
            for (int attempt = 0; attempt < 40; attempt++)
            {
                bool upper = i % 2 == 0;
                tree.transform.position = new Vector3(UnityEngine.Random.Range(-8.5f,46f), upper ? UnityEngine.Random.Range(4.7f,7f) : UnityEngine.Random.Range(-7f,-5.7f), 0);
                // Bounds start at the pivot with zero size and grow to cover every child sprite.
                Bounds fullBounds = new Bounds(tree.transform.position,Vector3.zero);
                foreach (SpriteRenderer renderer in renderers) fullBounds.Encapsulate(renderer.bounds);
                if (ClearOfRoute(fullBounds)) { accepted = true; break; }
            }
            if (accepted) scenery.Add(tree); else Destroy(tree);
        }
    }

    private bool ClearOfRoute(Bounds bounds)
    {
        // Un copac este acceptat doar daca, impreuna cu o marja, nu atinge
        // drumul veveritei intre urme.
        bounds.Expand(new Vector3(2f, 2.4f, 0f));
        Vector3 previous = groundStart;
        // The route runs from groundStart through every land track in index order, wrong ones
        // included, since tracks are placed before answers matter.
        for (int i = 0; i < 17; i++)
        {
            Vector3 destination = tracks[i].transform.position;
            // Entering the right bank (track 9) can pass through either river track, so both
            // detours are tested as well as the direct line.
            if (i == 9) for (int chosen = 17; chosen < 19; chosen++)
                if (SegmentTouches(bounds, previous, tracks[chosen].transform.position) || SegmentTouches(bounds, tracks[chosen].transform.position, destination)) return false;
            if (SegmentTouches(bounds, previous, destination)) return false;
            previous = destination;
        }
        return true;
    }


    private static bool SegmentTouches(Bounds bounds, Vector3 start, Vector3 end)
    {
        // Points are sampled at most 0.3 apart, so a 1-unit segment gives 4 steps and 5 points; a
        // zero-length one tests its start point twice.
        int samples = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(start, end) / 0.3f));
        for (int i = 0; i <= samples; i++) if (bounds.Contains(Vector3.Lerp(start, end, (float)i / samples))) return true;
        return false;
    }

    private void StartIdle()
    {
        // Stopping first keeps only one idle loop running.
        StopIdle();
        idleRoutine = StartCoroutine(IdleAnimations());
    }

    private void StopIdle()
    {
        if (idleRoutine != null) StopCoroutine(idleRoutine);
        idleRoutine = null;
    }

    private IEnumerator IdleAnimations()
    {
        while (!gameIsDead)
        {
            // The first pick is random; after that idle and wait alternate, and lastIdle carries
            // over between calls.
            int next = lastIdle < 0 ? UnityEngine.Random.Range(0, 2) : 1 - lastIdle;
            lastIdle = next;
            string state = next == 0 ? "alunita_idle" : "alunita_wait";
            PlaySquirrel(state);
            yield return new WaitForSeconds(clipDurations[state]);
        }
    }

    private void PlaySquirrel(string state)
    {
        // These states restart at frame 0, and Update(0) applies the first pose in the same frame.
        if (state == "alunita_idle" || state == "alunita_wait" || state == "veverita_happy")
        {
            // Aceste animatii pornesc mereu de la primul cadru.
            veveritaAnimator.Play(state, 0, 0f);
            veveritaAnimator.Update(0f);
            return;
        }
        // Other states blend in over 0.06 s.
        veveritaAnimator.CrossFadeInFixedTime(state, 0.06f, 0, 0f);
        if (state == "alunita_happy2")
            Instantiate(heartsEffectPrefab, groundPosition + Vector3.up * 2.2f, heartsEffectPrefab.transform.rotation, transform);
    }

    private void Pulse(Transform target, Vector3 scale)
    {
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        // Shrinks to 90% over 0.07 s, then springs back over 0.14 s.
        sequence.Append(target.DOScale(scale * 0.9f, 0.07f));
        sequence.Append(target.DOScale(scale, 0.14f).SetEase(Ease.OutBack));
    }

    private static List<int> CorrectSignsInSection(bool[] correctFlags, int sectionIndex)
    {
        List<int> result = new List<int>();
        // Only land indices are covered; the last section stops at 17, before the river tracks.
        for (int i = SectionStarts[sectionIndex]; i < SectionStarts[sectionIndex + 1]; i++) if (correctFlags[i]) result.Add(i);
        return result;
    }

    private static int CorrectCount(int count)
    {
        // Returns a value between 50% (rounded up) and 70% (rounded down) of count, both ends
        // included; for 2 the range is just 1.
        int minimum = Mathf.CeilToInt(count * 0.5f), maximum = Mathf.FloorToInt(count * 0.7f);
        return UnityEngine.Random.Range(minimum, maximum + 1);
    }

    private static int[] ShuffledIndices(int count)
    {
        int[] result = new int[count]; for (int i = 0; i < count; i++) result[i] = i; Shuffle(result); return result;
    }

    private static void Shuffle(int[] values)
    {
        // Fisher-Yates shuffle: each position swaps with a random one at or before it.
        for (int i = values.Length - 1; i > 0; i--) { int j = UnityEngine.Random.Range(0,i + 1); int temp = values[i]; values[i] = values[j]; values[j] = temp; }
    }

    private bool ValidateSetup()
    {
        // Campuri obligatorii: 17 perechi urma/semn, 2 urme la rau, 4 variante
        // per urma, 15 litere si 13 simboluri pe fiecare semn.
        if (lifeHUD == null || goodFX == null || badFX == null || snowStepFX == null || jumpFX == null || pickupFX == null ||
            goodEffectPrefab == null || heartsEffectPrefab == null || RoundCount < 1 || RoundCount > 4 || veveritaAnimator == null || veveritaAnimator.runtimeAnimatorController == null ||
            leftFoot == null || rightFoot == null || leftFoot == rightFoot || leftFoot.sprite == null || rightFoot.sprite == null || umbraVeveritaPrefab == null || singleTreePrefab == null ||
            multipleTreesPrefab == null || sceneCamera == null || sceneCamera.GetComponent<Camera>() == null || endBackground == null || endBackground.sprite == null || trackShadowTemplate == null || trackShadowTemplate.sprite == null ||
            closeButtonTransform == null || okButton == null || urmeDeAnimale == null || urmeDeAnimale.Length != 17 ||
            semneDeAnimale == null || semneDeAnimale.Length != 17 || urmeRau == null || urmeRau.Length != 2) return SetupError();
        // Land tracks need 4 variants with sprites; land signs need 2 groups with 15 letters and
        // 13 symbols, plus a collider for clicks.
        for (int i = 0; i < 17; i++)
        {
            if (!ValidSequence(urmeDeAnimale[i], 4) || !ValidSequence(semneDeAnimale[i], 2) || semneDeAnimale[i].GetComponent<Collider2D>() == null) return SetupError();
            if (!ValidSequence(semneDeAnimale[i].children[0].GetComponent<ObjectSequence>(), 15) || !ValidSequence(semneDeAnimale[i].children[1].GetComponent<ObjectSequence>(), 13)) return SetupError();
            foreach (GameObject variant in urmeDeAnimale[i].children) if (variant.GetComponent<SpriteRenderer>() == null) return SetupError();
        }
        // River tracks need the same 4 sprite variants; their signs are clones of a land sign, so
        // they are not checked separately.
        foreach (ObjectSequence unsafeTrack in urmeRau)
        {
            if (!ValidSequence(unsafeTrack, 4)) return SetupError();
            foreach (GameObject variant in unsafeTrack.children) if (variant.GetComponent<SpriteRenderer>() == null) return SetupError();
        }
        // Every state that PlaySquirrel and Travel can request must exist on layer 0.
        string[] states = { "alunita_idle", "alunita_wait", "alunita_sad", "veverita_happy", "alunita_happy2", "alunita_walk", "alunita_jump" };
        foreach (string state in states) if (!veveritaAnimator.HasState(0, Animator.StringToHash(state))) return SetupError();
        return true;
    }

    private static bool ValidSequence(ObjectSequence sequence, int count)
    {
        // A sequence is valid only with exactly count children and none of them null.
        return sequence != null && sequence.children != null && sequence.children.Length == count && Array.TrueForAll(sequence.children, child => child != null);
    }

    private bool SetupError()
    {
        Debug.LogError("Cap3Game2: verifica referintele din SCRIPT: 17 perechi urme/semne, 2 urme la rau, Camera, Close, ultimul fundal, umbra urmei, Animator, cele doua picioare, prefaburi si sunete. Semnele trebuie sa aiba 15 litere si 13 distractori.", this);
        return false;
    }

    private static void ClearObjects(List<GameObject> objects)
    {
        foreach (GameObject obj in objects) if (obj != null) Destroy(obj);
        objects.Clear();
    }

    private void OnDestroy()
    {
        canClick = false;
        // Coroutines and every tween targeted at this object stop before the handlers are removed,
        // so no callback reaches destroyed objects.
        StopAllCoroutines();
        DOTween.Kill(this);
        if (signEvents != null) foreach (SequenceMouseEvent eventSystem in signEvents) if (eventSystem != null) eventSystem.MouseEvent -= SemnDeAnimaleClicked;
        if (trackEvents != null) foreach (SequenceMouseEvent eventSystem in trackEvents) if (eventSystem != null) eventSystem.MouseEvent -= UrmaClicked;
        if (okEvent != null) okEvent.MouseEvent -= OkButtonClicked;
        if (transitionCanvas != null) Destroy(transitionCanvas);
        // Trees and footprints are children of this object, but they are also destroyed here
        // explicitly.
        ClearObjects(scenery); ClearObjects(footsteps);
    }
}
