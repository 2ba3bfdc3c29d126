/*
 * Runs a lane-based sledding minigame in which stars, three-star bundles and obstacles scroll down
 * five slanted lanes toward a character near the bottom of an orthographic view. Start validates
 * the inspector references, derives the lane centres from four separator sprites, and builds the
 * sled tracks, side scenery, separator tiles, combo visuals and two arrow buttons; DoStart then
 * turns on play and input. Each Update scrolls every moving part by the same distance, spawns rows
 * above the view and runs swept collision tests. Collected stars fly to a progress bar, and the
 * score only rises when a star arrives there, while obstacles shrink the bar. LateUpdate re-poses
 * the character after animation and lays tracks, and FinishGame ends the round through die(1) or
 * die(0).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EduUtils.Events;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

public class Cap5Game4Script : MainGameScript
{
    /// <summary>
    /// Every clip is optional: Start registers only the non-null ones, and each place that plays a
    /// clip checks it for null first.
    /// </summary>
    public AudioClip goodFX;
    public AudioClip badFX;
    public AudioClip goodThreeStarsFX;
    public AudioClip slideFX;
    /// <summary>
    /// Optional; it is spawned at PlayerHead on every pickup and once more on a winning finish, and
    /// both places check it for null.
    /// </summary>
    public ParticleSystemCleaner goodEffectPrefab;
    public GameObject progressBarFill;
    public GameObject progressBarStars;
    /// <summary>
    /// FormerlySerializedAs lets values saved under the earlier field name load into this field.
    /// </summary>
    [FormerlySerializedAs("progressBarStarsChild")]
    public Transform progressBarSmallStar;
    /// <summary>
    /// Each element is assigned to the left or right path in SetupSidePaths by comparing its x with
    /// the midpoint between the two path starts, and each must carry a SpriteRenderer.
    /// </summary>
    public GameObject[] sideElements;
    [Tooltip("Inceputurile traseelor laterale: stanga, dreapta.")]
    public Transform[] sidePathStarts;
    [Tooltip("Capetele traseelor laterale: stanga, dreapta.")]
    public Transform[] sidePathEnds;
    [Tooltip("Directiile desenate in cele 4 sprite-uri, in ordinea backgroundLines.")]
    public Vector2[] separatorDirections = { new Vector2(0.48725f, -1f), new Vector2(-0.47159f, -1f), new Vector2(-0.16330f, -1f), new Vector2(0.16874f, -1f) };
    public ObjectSequence badEelementsPrefab;
    /// <summary>
    /// Its transform is the character itself, and LateUpdate overwrites its position, rotation and
    /// scale every frame from values cached in Start and from playerPosition.
    /// </summary>
    public Animator ariciAnimator;
    public GameObject ariciLeft;
    public GameObject ariciRight;
    public Animator comboStarsAnimator;
    /// <summary>
    /// Single stars are worth 1 point and bundles 3; ValidateSetup requires the bundle prefab to
    /// hold exactly three sprites.
    /// </summary>
    public GameObject steaPrefab;
    public GameObject treiStelePrefab;
    public GameObject background;
    /// <summary>
    /// There must be exactly four, each a child of background, in the same order as
    /// separatorDirections.
    /// </summary>
    public GameObject[] backgroundLines;
    public Camera gameCamera;
    public GameObject arrowButtonPrefab;
    [Tooltip("Urmele saniei: drept, viraj stanga, viraj dreapta.")]
    public SpriteRenderer[] sledTrackSources;
    [Min(0.08f)]
    public float sledTrackSpacing = 0.30f;

    [Header("Parcurgere")]
    [Min(0.5f)]
    public float scrollSpeed = 3.20f;
    [Min(0.5f)]
    public float maximumSpeed = 5.2f;
    [Min(0.15f)]
    public float laneChangeDuration = 0.26f;
    [Min(4f)]
    public float rowSpacing = 5.8f;
    [Min(3)]
    public int starsToFinish = 60;
    [Min(0.8f)]
    public float starTrainSpacing = 0.95f;
    [Range(0.1f, 1f)]
    public float distantItemScale = 0.35f;
    [Tooltip("Procent din bara pierdut la un obstacol (0.05 = 5%).")]
    [Range(0.01f, 1f)]
    public float obstacleProgressLoss = 0.05f;

    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, goodThreeStarsFXClip, slideFXClip;
    private AudibleSound slideSound;
    /// <summary>
    /// These are the stars and obstacles still on the road; an item leaves the list when it is hit
    /// or when it falls more than 1 unit below the view.
    /// </summary>
    private readonly List<TrackItem> items = new List<TrackItem>();
    private TrackTemplate[] trackTemplates;
    /// <summary>
    /// Each created track renderer is in exactly one of these two collections. So when the pool is
    /// empty, sledTracks.Count equals the number ever created, and SpawnSledTrack caps that at 128.
    /// </summary>
    private readonly List<SpriteRenderer> sledTracks = new List<SpriteRenderer>();
    private readonly Queue<SpriteRenderer> freeSledTracks = new Queue<SpriteRenderer>();
    private bool[] isTrackSprite;
    /// <summary>
    /// previousTrackPosition is the last stamping point as recorded, trackMovement is the scroll
    /// distance since then, and trackDistance is how far the path has run past the last stamp, kept
    /// below the spacing.
    /// </summary>
    private Vector3 previousTrackPosition;
    private float trackDistance;
    private float trackMovement;
    private bool trackStarted;
    /// <summary>
    /// This makes sure each lane change places only one turn stamp; ChangeLane clears it.
    /// </summary>
    private bool turnTrackEmitted;
    private SpriteRenderer[] characterSprites;
    private readonly GameObject[] arrows = new GameObject[2];
    private readonly MouseEventSystem[] arrowEvents = new MouseEventSystem[2];
    private readonly Tween[] arrowTweens = new Tween[2];
    private readonly Vector3[] arrowScales = new Vector3[2];
    private Vector3[] sideStarts;
    private Vector3[] sideEnds;
    private Vector2[] sideMinOffsets, sideMaxOffsets;
    /// <summary>
    /// These are the background sprite's bounds clipped to the view, and they are used as the road
    /// edges for side scenery.
    /// </summary>
    private float sceneryRoadLeft;
    private float sceneryRoadRight;
    private float sceneryRoadBottom;
    private float[] sideProgress;
    private int[] sidePathIndex;
    /// <summary>
    /// These arrays run parallel to characterSprites: the sprite's own forceRenderingOff value, and
    /// its pose group (-1 for ariciLeft, 1 for ariciRight, 0 otherwise).
    /// </summary>
    private bool[] originalForceOff;
    private int[] spriteGroups;
    private SpriteRenderer fillSprite;
    /// <summary>
    /// lanes holds each lane's centre x at player height; laneDirections holds the x change per
    /// unit of descent, always with y = -1.
    /// </summary>
    private float[] lanes;
    private Vector3[] laneDirections;
    private readonly List<ScrollingLine> lineTiles = new List<ScrollingLine>();
    private System.Random random;
    private Cap5Game4Rules.Score score;
    private int lane;
    /// <summary>
    /// -1 or 1 while a lane tween runs and 0 otherwise; it selects both the character pose and the
    /// track template.
    /// </summary>
    private int turnDirection;
    private int rowIndex;
    /// <summary>
    /// This starts at the middle lane and is replaced by each row's StarLane, so BuildRow always
    /// knows where the previous star train ran.
    /// </summary>
    private int safeLane = 2;
    /// <summary>
    /// The first row spawns after 2 units have scrolled.
    /// </summary>
    private float distanceToRow = 2f;
    private bool initialized, playing, ending;
    /// <summary>
    /// playerPosition is the logical character position, whose x is moved by the lane tween;
    /// fillHome and markerHome are the bar's resting local positions.
    /// </summary>
    private Vector3 playerPosition, playerScale, fillScale, markerHome, fillHome;
    private Vector3 smallStarOffset;
    private Quaternion playerRotation;
    /// <summary>
    /// This is the collision centre from the previous frame, which the swept test in Update needs.
    /// </summary>
    private Vector2 previousPlayer;
    private float viewTop, viewBottom, viewLeft, viewRight;
    /// <summary>
    /// These countdowns, in seconds, are lowered in Update and floored at zero.
    /// </summary>
    private float reactionRemaining, invulnerability, brakeRemaining;
    private float displayProgress;
    private float fillWidth;
    private string currentAnimation;
    private Tween laneTween, fillTween;
    private Coroutine comboRoutine;
    private Mesh comboRayMesh;
    private MeshRenderer comboRayRenderer;
    private Material comboRayMaterial;
    private Color[] comboRayColors;
    private Tween comboRayTween;
    private SpriteRenderer comboDarkScreen;
    private Sprite comboScreenSprite;
    private Coroutine progressSpinRoutine;
    /// <summary>
    /// Each star arrival queues one marker spin; SpinProgressStars works through them one at a
    /// time.
    /// </summary>
    private int pendingProgressSpins;
    void Start()
    {
        // When validation fails, initialized stays false, so Update and LateUpdate do nothing for
        // the whole session.
        if (!ValidateSetup()) return;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = goodFX != null ? sManager.addSound(goodFX, "SFX") : null;
        badFXClip = badFX != null ? sManager.addSound(badFX, "SFX") : null;
        goodThreeStarsFXClip = goodThreeStarsFX != null
            ? sManager.addSound(goodThreeStarsFX, "SFX")
            : null;
        slideFXClip = slideFX != null ? sManager.addSound(slideFX, "SFX") : null;
        // All row layouts and obstacle picks come from this generator, which is seeded from
        // Unity's random so each session differs.
        random = new System.Random(UnityEngine.Random.Range(0, int.MaxValue));
        score = new Cap5Game4Rules.Score(starsToFinish);
        playerPosition = ariciAnimator.transform.position;
        playerScale = ariciAnimator.transform.localScale;
        playerRotation = ariciAnimator.transform.rotation;
        // This keeps the animator updating whether or not its renderers are visible.
        ariciAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        // With the orthographic camera that ValidateSetup requires, these two points give the
        // world edges of the screen at z = 0.
        Vector3 bl = gameCamera.ViewportToWorldPoint(new Vector3(0f, 0f, Mathf.Abs(gameCamera.transform.position.z)));
        Vector3 tr = gameCamera.ViewportToWorldPoint(new Vector3(1f, 1f, Mathf.Abs(gameCamera.transform.position.z)));
        viewLeft = bl.x;
        viewRight = tr.x;
        viewBottom = bl.y;
        viewTop = tr.y;
        float[] separatorX = new float[4], separatorY = new float[4], separatorSlopes = new float[4];
        // For each separator, this records a world point and its slope as the x change per unit of
        // descent. For example, a world direction of (0.5, -1) gives a slope of 0.5.
        for (int i = 0; i < 4; i++)
        {
            Transform ti = backgroundLines[i].transform;
            separatorX[i] = ti.position.x;
            separatorY[i] = ti.position.y;
            Vector3 d = ti.TransformVector(separatorDirections[i]);
            separatorSlopes[i] = d.x / -d.y;
        }
        float playerY = PlayerCenter().y;
        Bounds roadBounds = background.GetComponent<SpriteRenderer>().bounds;
        // The road used for lanes is the overlap of the view and the background sprite.
        float left = Mathf.Max(viewLeft, roadBounds.min.x);
        float right = Mathf.Min(viewRight, roadBounds.max.x);
        float bottom = Mathf.Max(viewBottom, roadBounds.min.y);
        sceneryRoadLeft = left;
        sceneryRoadRight = right;
        sceneryRoadBottom = bottom;
        lanes = Cap5Game4Rules.LaneCentersAtHeight(
            separatorX, separatorY, separatorSlopes, playerY,
            left, right, bottom);
        // Sampling the lanes again one unit lower gives each lane's drift per unit of descent. For
        // example, a centre of 1.0 at player height and 1.3 one unit lower gives a direction of
        // (0.3, -1, 0).
        float[] nextLanes = Cap5Game4Rules.LaneCentersAtHeight(
            separatorX, separatorY, separatorSlopes, playerY - 1f,
            left, right, bottom);
        laneDirections = new Vector3[5];
        for (int i = 0; i < 5; i++)
            laneDirections[i] = new Vector3(nextLanes[i] - lanes[i], -1f, 0f);
        // The character starts in lane 2, the middle of five.
        lane = 2;
        playerPosition.x = lanes[lane];
        // This seeds the swept test so that the first frame sees no player motion.
        previousPlayer = PlayerCenter();
        CacheCharacterSprites();
        SetupSledTracks();
        // SetupSidePaths must run after lanes, laneDirections and the scenery road bounds are set,
        // because SideElementPosition reads all of them.
        SetupSidePaths();
        SetupSeparators();
        fillSprite = progressBarFill.GetComponent<SpriteRenderer>();
        fillScale = progressBarFill.transform.localScale;
        fillHome = progressBarFill.transform.localPosition;
        markerHome = progressBarStars.transform.localPosition;
        // The small star keeps this offset from the main marker while the marker slides along the
        // bar.
        smallStarOffset = progressBarSmallStar.localPosition - markerHome;
        fillWidth = fillSprite.sprite.bounds.size.x;
        displayProgress = score.Count / starsToFinish;
        UpdateProgressVisual();
        comboStarsAnimator.gameObject.SetActive(false);
        CreateComboRays();
        CreateArrows();
        initialized = true;

        // The remaining setup is timed, so it runs as a coroutine.
        StartCoroutine(DoStart());
    }

    private IEnumerator DoStart()
    {
        // For 0.6 seconds the character idles with input off; after that the slide loop starts at
        // 35% volume and playing lets Update begin scrolling.
        SetInput(false);
        PlayArici("arici_idle");
        yield return new WaitForSeconds(0.6f);

        if (slideFXClip != null)
        {
            slideFXClip.RelativeVolume = 0.35f;
            slideSound = slideFXClip.Play();
            if (slideSound != null) slideSound.loop = true;
        }
        playing = true;
        SetInput(true);
    }

    private void CacheCharacterSprites()
    {
        // Inactive children are included so that the ariciLeft and ariciRight sprites are found
        // even though their roots are switched off just below.
        characterSprites = ariciAnimator.GetComponentsInChildren<SpriteRenderer>(true);
        originalForceOff = new bool[characterSprites.Length];
        spriteGroups = new int[characterSprites.Length];
        isTrackSprite = new bool[characterSprites.Length];
        for (int i = 0; i < characterSprites.Length; i++)
        {
            originalForceOff[i] = characterSprites[i].forceRenderingOff;
            // Track source sprites are flagged here so LateUpdate never draws them on the
            // character.
            isTrackSprite[i] = Array.IndexOf(sledTrackSources, characterSprites[i]) >= 0;
            Transform t = characterSprites[i].transform;
            spriteGroups[i] = t.IsChildOf(ariciLeft.transform)
                ? -1
                : t.IsChildOf(ariciRight.transform)
                    ? 1
                    : 0;
        }
        ariciLeft.SetActive(false);
        ariciRight.SetActive(false);
    }

    private void SetupSledTracks()
    {
        // Each template stores the source's offset and rotation relative to the character, so a
        // stamp can later be placed from whatever pose the character has.
        trackTemplates = new TrackTemplate[sledTrackSources.Length];
        for (int i = 0; i < sledTrackSources.Length; i++)
        {
            SpriteRenderer source = sledTrackSources[i];
            trackTemplates[i] = new TrackTemplate
            {
                Source = source,
                LocalPosition = ariciAnimator.transform.InverseTransformPoint(source.transform.position),
                LocalRotation = Quaternion.Inverse(ariciAnimator.transform.rotation) * source.transform.rotation,
                Scale = source.transform.lossyScale,
            };
        }
    }

    private void MoveSledTracks(float movement)
    {
        // trackMovement adds up the scroll so EmitSledTracks can tell how far the last stamping
        // point has moved down.
        trackMovement += movement;
        // The loop runs backwards so that RemoveAt does not skip the next entry; a track goes back
        // to the pool once its top is more than 0.1 below the view.
        for (int i = sledTracks.Count - 1; i >= 0; i--)
        {
            SpriteRenderer track = sledTracks[i];
            track.transform.position += Vector3.down * movement;
            if (track.bounds.max.y >= viewBottom - 0.1f)
                continue;
            sledTracks.RemoveAt(i);
            track.gameObject.SetActive(false);
            freeSledTracks.Enqueue(track);
        }
    }

    private void EmitSledTracks()
    {
        // turnDirection -1 maps to template 1, 1 maps to template 2, and 0 maps to template 0.
        int templateIndex = turnDirection == -1 ? 1 : (turnDirection == 1 ? 2 : 0);
        TrackTemplate template = trackTemplates[templateIndex];
        Vector3 position = ariciAnimator.transform.TransformPoint(template.LocalPosition);
        // During a turn, only one turn stamp is placed, and the spacing state is reset so that
        // straight stamps restart from the turn's end point.
        if (turnDirection != 0)
        {
            if (!turnTrackEmitted)
                SpawnSledTrack(position, template);
            turnTrackEmitted = true;
            trackStarted = true;
            previousTrackPosition = position;
            trackDistance = trackMovement = 0f;
            return;
        }
        turnTrackEmitted = false;
        // After ClearSledTracks, the first straight frame stamps at once and begins a new trail.
        if (!trackStarted)
        {
            SpawnSledTrack(position, template);
            trackStarted = true;
            previousTrackPosition = position;
            trackMovement = 0f;
            return;
        }
        // The last stamping point has scrolled down by trackMovement, and stamps are spaced along
        // the segment from there to the current point.
        Vector3 previous = previousTrackPosition + Vector3.down * trackMovement;
        float segment = Vector3.Distance(previous, position);
        float spacing = Mathf.Max(0.08f, sledTrackSpacing);
        // Example: with spacing 0.3, trackDistance 0.1 and segment 0.5, stamps fall at 0.2 and
        // 0.5, and trackDistance becomes Repeat(0.6, 0.3) = 0.
        float distance = spacing - trackDistance;
        // The minimum segment length prevents a division by zero in the Lerp when nothing has
        // moved.
        while (distance <= segment && segment > 0.0001f)
        {
            SpawnSledTrack(Vector3.Lerp(previous, position, distance / segment), template);
            distance += spacing;
        }
        trackDistance = Mathf.Repeat(trackDistance + segment, spacing);
        previousTrackPosition = position;
        trackMovement = 0f;
    }

    /// <summary>
    /// ChangeLane calls this, so the old straight trail is never joined to stamps from the new
    /// lane.
    /// </summary>
    private void ClearSledTracks()
    {
        foreach (SpriteRenderer track in sledTracks)
        {
            track.gameObject.SetActive(false);
            freeSledTracks.Enqueue(track);
        }
        sledTracks.Clear();
        trackStarted = false;
        trackDistance = trackMovement = 0f;
    }

    private void SpawnSledTrack(Vector3 position, TrackTemplate template)
    {
        SpriteRenderer track;
        // A renderer is reused from the pool if there is one; otherwise a new one is made only
        // while fewer than 128 exist, and the stamp is skipped at the cap.
        if (freeSledTracks.Count > 0)
        {
            track = freeSledTracks.Dequeue();
        }
        else
        {
            if (sledTracks.Count >= 128) return;
            GameObject copy = new GameObject("Urma sanie");
            copy.transform.SetParent(transform, false);
            track = copy.AddComponent<SpriteRenderer>();
        }
        // All visual settings are copied each time because a pooled renderer may last have shown a
        // different template.
        track.sprite = template.Source.sprite;
        track.sharedMaterial = template.Source.sharedMaterial;
        track.color = template.Source.color;
        track.flipX = template.Source.flipX;
        track.flipY = template.Source.flipY;
        track.sortingLayerID = template.Source.sortingLayerID;
        track.sortingOrder = template.Source.sortingOrder;
        track.transform.SetPositionAndRotation(
            position, ariciAnimator.transform.rotation * template.LocalRotation);
        track.transform.localScale = template.Scale;
        track.gameObject.SetActive(true);
        sledTracks.Add(track);
    }

    private void SetupSidePaths()
    {
        sideStarts = new[] { sidePathStarts[0].position, sidePathStarts[1].position };
        sideEnds = new[] { sidePathEnds[0].position, sidePathEnds[1].position };
        sideProgress = new float[sideElements.Length];
        sidePathIndex = new int[sideElements.Length];
        sideMinOffsets = new Vector2[sideElements.Length];
        sideMaxOffsets = new Vector2[sideElements.Length];
        // counts holds the element total per path, and next hands out even spacing on that path.
        int[] counts = { 0, 0 };
        int[] next = { 1, 1 };
        float boundary = (sideStarts[0].x + sideStarts[1].x) * 0.5f;
        for (int i = 0; i < sideElements.Length; i++)
        {
            int path = sideElements[i].transform.position.x < boundary ? 0 : 1;
            sidePathIndex[i] = path;
            // These are the sprite's bounds corners relative to its pivot, used to keep the
            // visible sprite clear of the road edge.
            Bounds visual = sideElements[i].GetComponent<SpriteRenderer>().bounds;
            sideMinOffsets[i] = visual.min - sideElements[i].transform.position;
            sideMaxOffsets[i] = visual.max - sideElements[i].transform.position;
            counts[path]++;
        }
        for (int i = 0; i < sideElements.Length; i++)
        {
            int p = sidePathIndex[i];
            // The element that is the path start gets progress 0, and the others get 1/n, 2/n and
            // so on in array order. Example: with three left elements, one of them the start, the
            // progress values are 0, 1/3 and 2/3.
            sideProgress[i] = sideElements[i].transform == sidePathStarts[p]
                ? 0f : (float)next[p]++ / counts[p];
            sideElements[i].transform.position = SideElementPosition(i);
        }
    }

    private void MoveSideElements(float movement)
    {
        for (int i = 0; i < sideElements.Length; i++)
        {
            int p = sidePathIndex[i];
            float height = sideStarts[p].y - sideEnds[p].y;
            // Progress is a fraction of the path height, so this moves the element down by exactly
            // movement, and Repeat wraps it back to the start. Example: with height 10 and
            // movement 0.05, progress rises by 0.005.
            sideProgress[i] = Mathf.Repeat(sideProgress[i] + movement / height, 1f);
            sideElements[i].transform.position = SideElementPosition(i);
        }
    }

    private Vector3 SideElementPosition(int index)
    {
        int path = sidePathIndex[index];
        Vector3 position = Vector3.Lerp(sideStarts[path], sideEnds[path], sideProgress[index]);
        // The outermost lane's slant, lane 0 for the left path and lane 4 for the right, gives the
        // road edge's slope.
        float direction = laneDirections[path == 0 ? 0 : 4].x;
        float roadX = path == 0 ? sceneryRoadLeft : sceneryRoadRight;
        // This gives the road edge's x at the sprite's bottom and top.
        float bottomEdge = Cap5Game4Rules.LaneX(roadX, direction, sceneryRoadBottom,
            position.y + sideMinOffsets[index].y);
        float topEdge = Cap5Game4Rules.LaneX(roadX, direction, sceneryRoadBottom,
            position.y + sideMaxOffsets[index].y);
        // The left path measures from the sprite's right edge with clearance 1.15, and the right
        // path from its left edge with clearance 0.15.
        float offset = path == 0 ? sideMaxOffsets[index].x : sideMinOffsets[index].x;
        float clearance = path == 0 ? 1.15f : 0.15f;
        position.x = Cap5Game4Rules.SideElementX(
            position.x, offset, bottomEdge, topEdge, path == 0, clearance);
        return position;
    }

    private void SetupSeparators()
    {
        for (int i = 0; i < backgroundLines.Length; i++)
        {
            GameObject prefab = backgroundLines[i];
            // The height is trimmed by 0.02 so that neighbouring tiles overlap slightly.
            float height = prefab.GetComponent<SpriteRenderer>().bounds.size.y - 0.02f;
            Vector3 home = prefab.transform.position;
            Vector3 direction = prefab.transform.TransformVector(separatorDirections[i]);
            // Normalising to y = -1 means each tile moves down by exactly the scroll distance
            // while sliding along its own slant.
            direction /= -direction.y;
            lineTiles.Add(new ScrollingLine
            {
                Root = prefab.transform, Height = height, Direction = direction
            });
            // Two copies are placed one tile height up and down the line, giving three tiles for
            // each separator.
            for (int side = -1; side <= 1; side += 2)
            {
                Transform copy = Instantiate(prefab, background.transform).transform;
                copy.position = home + direction * (side * height);
                lineTiles.Add(new ScrollingLine
                {
                    Root = copy, Height = height, Direction = direction
                });
            }
        }
    }

    private void MoveSeparators(float movement)
    {
        foreach (ScrollingLine line in lineTiles)
        {
            line.Root.position += line.Direction * movement;
            // A tile whose top falls below the view jumps back three tile heights along its line,
            // above the other two. Example: with height 4, a tile centred at viewBottom - 2.1
            // moves 12 units back along the line.
            while (line.Root.position.y + line.Height * 0.5f < viewBottom)
                line.Root.position -= line.Direction * (line.Height * 3f);
        }
    }

    private void CreateArrows()
    {
        for (int i = 0; i < 2; i++)
        {
            arrows[i] = Instantiate(arrowButtonPrefab, transform);
            // Arrow 0 is the left button and arrow 1 the right; both sit 1.25 in from their side
            // and 1.15 above the bottom.
            arrows[i].transform.position = new Vector3(
                i == 0 ? viewLeft + 1.25f : viewRight - 1.25f, viewBottom + 1.15f, 0f);
            arrows[i].transform.rotation = Quaternion.Euler(0f, 0f, i == 0 ? 90f : -90f);
            arrows[i].transform.localScale = Vector3.one * 0.85f;
            arrowScales[i] = arrows[i].transform.localScale;
            SpriteRenderer arrowRenderer = arrows[i].GetComponent<SpriteRenderer>();
            arrowRenderer.sortingLayerID = fillSprite.sortingLayerID;
            arrowRenderer.sortingOrder = 30;
            // The collider matches the sprite bounds so that clicks anywhere on the arrow
            // register.
            BoxCollider2D collider = arrows[i].GetOrAddComponent<BoxCollider2D>();
            collider.size = arrowRenderer.sprite.bounds.size;
            collider.offset = arrowRenderer.sprite.bounds.center;
            arrowEvents[i] = arrows[i].GetOrAddComponent<MouseEventSystem>();
            arrowEvents[i].hasDoubleClick = false;
            arrowEvents[i].MouseEvent += ArrowClicked;
        }
    }

    private void ArrowClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick || gameIsDead) return;
        // The arrow's index in arrows picks the direction, -1 for index 0 and 1 for index 1.
        int index = Array.IndexOf(arrows, target);
        if (index < 0) return;
        // A running tap bounce is killed so that rapid taps restart the squash from the stored
        // scale.
        if (arrowTweens[index] != null && arrowTweens[index].IsActive()) arrowTweens[index].Kill();
        Sequence tap = DOTween.Sequence().SetTarget(this);
        arrowTweens[index] = tap;
        tap.Append(arrows[index].transform.DOScale(arrowScales[index] * 0.9f, 0.07f));
        tap.Append(arrows[index].transform.DOScale(arrowScales[index], 0.15f).SetEase(Ease.OutBack));
        ChangeLane(index == 0 ? -1 : 1);
    }

    private void ChangeLane(int direction)
    {
        // Input is ignored while a lane tween runs, so each tween covers exactly one lane.
        if (!canClick || ending || gameIsDead || laneTween != null && laneTween.IsActive()) return;
        int next = Cap5Game4Rules.NextLane(lane, direction);
        // A result equal to the current lane means the move is refused, and nothing changes.
        if (next == lane) return;
        ClearSledTracks();
        lane = next;
        turnDirection = direction;
        turnTrackEmitted = false;
        // The tween drives only playerPosition.x. turnDirection stays set until it completes,
        // which keeps the turn pose and turn track active for its full length.
        laneTween = DOVirtual.Float(playerPosition.x, lanes[lane], laneChangeDuration,
                x => playerPosition.x = x)
                .SetEase(Ease.InOutSine).SetTarget(this)
                .OnComplete(() => turnDirection = 0);
    }

    void Update()
    {
        if (!initialized || !playing || ending || gameIsDead) return;
        // Keyboard input goes through ChangeLane, so canClick gates it the same way as the arrows.
        if (Input.GetKeyDown(KeyCode.LeftArrow)) ChangeLane(-1);
        if (Input.GetKeyDown(KeyCode.RightArrow)) ChangeLane(1);

        float dt = Time.deltaTime;
        invulnerability = Mathf.Max(0f, invulnerability - dt);
        brakeRemaining = Mathf.Max(0f, brakeRemaining - dt);
        reactionRemaining = Mathf.Max(0f, reactionRemaining - dt);
        // The idle animation comes back once a happy or hit reaction has run its length.
        if (reactionRemaining <= 0f && currentAnimation != "arici_idle")
            PlayArici("arici_idle");
        // The brake fraction starts at 1 right after a hit (1.1 / 1.10) and falls to 0, and
        // everything moves by this one distance this frame.
        float movement = Cap5Game4Rules.Speed(
            scrollSpeed, maximumSpeed, score.Count, starsToFinish,
            brakeRemaining / 1.10f) * dt;
        MoveSledTracks(movement);
        MoveSideElements(movement);
        MoveSeparators(movement);
        distanceToRow -= movement;
        // When the countdown passes zero, a row spawns at viewTop + 2, shifted by the overshoot
        // and raised by this frame's movement because the item loop below moves it too. Example:
        // viewTop 5, distanceToRow -0.1 and movement 0.08 give y = 6.98, which becomes 6.9 after
        // the move.
        while (distanceToRow <= 0f)
        {
            float extent = SpawnRow(viewTop + 2f + distanceToRow + movement);
            // Example: a three-star train gives an extent of 1.9, so the gap is max(5.8, 1.9 + 5.2
            // × 0.86) = 6.372 with the default values.
            distanceToRow += Mathf.Max(rowSpacing, extent + maximumSpeed *
                (laneChangeDuration + 0.6f));
        }

        Vector2 center = PlayerCenter();
        for (int i = items.Count - 1; i >= 0; i--)
        {
            TrackItem item = items[i];
            // Each item moves along its own lane direction, so it drops by exactly movement and
            // drifts sideways with the lane.
            Vector2 current = (Vector2)item.Root.transform.position +
                item.CenterOffset + (Vector2)item.Direction * movement;
            ApplyItemPerspective(item, current);
            // SweptHit receives the player-to-item separation from last frame and the current one,
            // plus combined half extents from fixed player sizes of 0.62 and 0.36.
            Vector2 delta = previousPlayer - item.PreviousCenter;
            Vector2 pathToCurrent = center - current;
            bool hit = Cap5Game4Rules.SweptHit(
                delta.x, delta.y, pathToCurrent.x, pathToCurrent.y,
                0.62f + item.HalfSize.x, 0.36f + item.HalfSize.y);
            // PreviousCenter is updated even on a miss, so the next frame's test starts from here.
            item.PreviousCenter = current;
            if (hit)
            {
                items.RemoveAt(i);
                // An obstacle is removed even during invulnerability; it just costs nothing then.
                if (item.Obstacle)
                {
                    Destroy(item.Root);
                    if (invulnerability <= 0f) HitObstacle();
                }
                else Collect(item);
                // When a hit empties the bar, FinishGame has already set ending before its first
                // yield, so the rest of the items are left alone.
                if (ending) break;
            }
            else if (current.y + item.HalfSize.y < viewBottom - 1.0f)
            {
                // The item is dropped once its top is more than 1 unit below the view.
                items.RemoveAt(i);
                Destroy(item.Root);
            }
        }
        previousPlayer = center;
    }

    private Vector2 PlayerCenter()
    {
        // This point is the collision centre and the reference height for lane positions and
        // perspective.
        return (Vector2)playerPosition + Vector2.up * 0.35f;
    }

    private Vector2 PlayerHead()
    {
        return (Vector2)playerPosition + Vector2.up * 1.50f;
    }

    private float SpawnRow(float y)
    {
        // BuildRow gets the previous star lane and a running row index, and the row's star lane
        // becomes the next safeLane.
        Cap5Game4Rules.Row row = Cap5Game4Rules.BuildRow(random, safeLane, rowIndex++);
        safeLane = row.StarLane;
        // Star trains stack upward from y at starTrainSpacing; every star in the main train is a
        // bundle when row.Bundle is set.
        for (int i = 0; i < row.StarCount; i++)
            SpawnItem(row.StarLane, y + i * starTrainSpacing, false, row.Bundle);
        for (int i = 0; i < row.ExtraStarCount; i++)
            SpawnItem(row.ExtraStarLane, y + i * starTrainSpacing, false, false);
        foreach (int obstacle in row.ObstacleLanes) SpawnItem(obstacle, y, true, false);
        // This returns the train's length. Example: three stars give 2 × 0.95 = 1.9, and the
        // caller's Max with rowSpacing covers rows without stars.
        return (Mathf.Max(row.StarCount, row.ExtraStarCount) - 1) * starTrainSpacing;
    }

    private void SpawnItem(int itemLane, float y, bool obstacle, bool bundle)
    {
        GameObject root;
        SpriteRenderer[] sprites;
        if (obstacle)
        {
            ObjectSequence sequence = Instantiate(badEelementsPrefab, transform);
            sequence.startRandom = false;
            // Each obstacle shows a random child of the sequence, and only that child's sprites
            // are measured.
            sequence.setCurrentChildIndex(random.Next(sequence.children.Length));
            root = sequence.gameObject;
            sprites = sequence.CurrentChild.GetComponentsInChildren<SpriteRenderer>();
        }
        else
        {
            root = Instantiate(bundle ? treiStelePrefab : steaPrefab, transform);
            foreach (Animator animator in root.GetComponentsInChildren<Animator>(true))
                animator.enabled = false;
            if (!bundle) root.transform.localScale = Vector3.one;
            sprites = root.GetComponentsInChildren<SpriteRenderer>();
        }
        // Collision is done by SweptHit in Update, so prefab colliders are switched off.
        foreach (Collider2D collider in root.GetComponentsInChildren<Collider2D>(true))
            collider.enabled = false;
        root.transform.rotation = Quaternion.identity;
        Bounds bounds = VisualBounds(sprites);
        // Bundles keep their prefab scale. Single stars are scaled to a width of 0.65, and
        // obstacles are fitted within 1.65 by 2 but never enlarged. Example: a 3.3 × 1.5 obstacle
        // gets min(1, 0.5, 1.33) = 0.5.
        if (!bundle)
        {
            float targetWidth = obstacle ? 1.65f : 0.65f;
            float fitFactor = obstacle
                ? Mathf.Min(1f, targetWidth / bounds.size.x, 2f / bounds.size.y)
                : targetWidth / bounds.size.x;
            root.transform.localScale *= fitFactor;
        }
        // The bounds are measured again after scaling.
        bounds = VisualBounds(sprites);
        // The item's x lies on its lane's slanted line at height y, measured from the lane centre
        // at player height.
        float x = Cap5Game4Rules.LaneX(lanes[itemLane], laneDirections[itemLane].x,
            PlayerCenter().y, y);
        Vector3 target = new Vector3(x, y, 0f);
        // The offset from the root to the visual centre is kept so that the visual centre, not the
        // pivot, can be placed on the lane.
        Vector2 centerOffset = bounds.center - root.transform.position;
        root.transform.position += target - bounds.center;
        // Hitbox-ul este doar centrul vizual, nu latimea completa a semnului ilustrat.
        TrackItem item = new TrackItem
        {
            Root = root,
            Obstacle = obstacle,
            Bundle = bundle,
            BaseHalfSize = new Vector2(bounds.extents.x * 0.80f, bounds.extents.y * 0.75f),
            BaseCenterOffset = centerOffset,
            BaseScale = root.transform.localScale,
            PreviousCenter = target,
            Direction = laneDirections[itemLane]
        };
        // Perspective is applied at once, so the item is sized correctly on its first frame.
        ApplyItemPerspective(item, target);
        items.Add(item);
    }

    private void ApplyItemPerspective(TrackItem item, Vector2 center)
    {
        // All Base values are stored at scale 1 and scaled together here, and then the root is
        // moved so the scaled visual centre lands on center while z is kept.
        float scale = Cap5Game4Rules.PerspectiveScale(
            center.y, viewTop, PlayerCenter().y, distantItemScale);
        item.Root.transform.localScale = item.BaseScale * scale;
        item.HalfSize = item.BaseHalfSize * scale;
        item.CenterOffset = item.BaseCenterOffset * scale;
        item.Root.transform.position = new Vector3(
            center.x - item.CenterOffset.x,
            center.y - item.CenterOffset.y,
            item.Root.transform.position.z);
    }

    private static Bounds VisualBounds(SpriteRenderer[] sprites)
    {
        // This needs at least one sprite; ValidateSetup checks that every star and obstacle prefab
        // has sprites.
        Bounds bounds = sprites[0].bounds;
        for (int i = 1; i < sprites.Length; i++) bounds.Encapsulate(sprites[i].bounds);
        return bounds;
    }

    private void Collect(TrackItem item)
    {
        int points = item.Bundle ? 3 : 1;
        // Pickup reports whether this was a three-star bundle, which triggers the combo. The bar
        // itself advances only in FlyToProgress once the star arrives.
        bool threeStars = score.Pickup(points);
        // The single-star sound plays only for non-bundle items.
        if (!item.Bundle && goodFXClip != null) goodFXClip.Play();
        if (threeStars)
        {
            if (goodThreeStarsFXClip != null) goodThreeStarsFXClip.Play();
            // A running combo is stopped and restarted; ShowCombo kills its own leftover tween
            // first.
            if (comboRoutine != null) StopCoroutine(comboRoutine);
            comboRoutine = StartCoroutine(ShowCombo());
        }
        // The happy reaction is skipped while invulnerable, so it does not cut off the hit
        // animation.
        if (invulnerability <= 0f)
        {
            PlayArici("arici_happy");
            reactionRemaining = ClipLength(ariciAnimator, "arici_happy");
        }
        if (goodEffectPrefab != null)
            Instantiate(goodEffectPrefab, PlayerHead(), Quaternion.identity);
        // Moving the star onto the bar's sorting layer lets it draw over the road while it flies
        // to the bar.
        foreach (SpriteRenderer sprite in item.Root.GetComponentsInChildren<SpriteRenderer>())
        {
            sprite.sortingLayerID = fillSprite.sortingLayerID;
            sprite.sortingOrder = 10;
        }
        StartCoroutine(FlyToProgress(item.Root, item.CenterOffset, points));
    }

    private IEnumerator FlyToProgress(GameObject star, Vector2 centerOffset, int points)
    {
        // The flight takes 0.6 seconds. The star lerps toward the marker's current position each
        // frame, rises along a sine arc peaking 0.7 up at the midpoint, and shrinks to 35% with
        // its centre offset scaled to match.
        Vector3 from = star.transform.position + (Vector3)centerOffset;
        Vector3 scale = star.transform.localScale;
        Tween flight = DOVirtual.Float(0f, 1f, 0.6f, progress =>
        {
            star.transform.position = Vector3.Lerp(
                from, progressBarStars.transform.position, progress) +
                Vector3.up * (Mathf.Sin(progress * Mathf.PI) * 0.7f) -
                (Vector3)centerOffset * Mathf.Lerp(1f, 0.35f, progress);
            star.transform.localScale = Vector3.Lerp(scale, scale * 0.35f, progress);
        }).SetEase(Ease.InOutSine).SetTarget(this);
        while (flight.IsActive() && !flight.IsComplete()) yield return null;
        Destroy(star);
        // A star still flying when the round ends is destroyed without counting.
        if (ending || gameIsDead) yield break;
        // The score and bar change only here, when a star arrives, and each arrival queues one
        // marker spin.
        score.Arrive(points);
        AnimateProgress();
        pendingProgressSpins++;
        if (progressSpinRoutine == null)
            progressSpinRoutine = StartCoroutine(SpinProgressStars());
        // The !ending check lets only the first completing arrival start FinishGame(true).
        if (score.Complete && !ending) StartCoroutine(FinishGame(true));
    }

    private IEnumerator SpinProgressStars()
    {
        // One coroutine works through the queue, so arrivals during a spin add more 0.3-second
        // full turns of the marker and small star rather than overlapping.
        while (pendingProgressSpins > 0)
        {
            pendingProgressSpins--;
            Sequence spin = DOTween.Sequence().SetTarget(this);
            spin.Append(progressBarStars.transform.DOLocalRotate(
                progressBarStars.transform.localEulerAngles - Vector3.forward * 360f,
                0.30f, RotateMode.FastBeyond360).SetEase(Ease.OutSine));
            spin.Join(progressBarSmallStar.DOLocalRotate(
                progressBarSmallStar.localEulerAngles - Vector3.forward * 360f,
                0.30f, RotateMode.FastBeyond360).SetEase(Ease.OutSine));
            while (spin.IsActive() && !spin.IsComplete()) yield return null;
        }
        progressSpinRoutine = null;
    }

    private void AnimateProgress()
    {
        // The new tween starts from the value currently shown, so a hit or arrival in
        // mid-animation does not make the bar jump.
        if (fillTween != null && fillTween.IsActive()) fillTween.Kill();
        fillTween = DOVirtual.Float(displayProgress, score.Count / starsToFinish, 0.30f, value =>
        {
            displayProgress = value;
            UpdateProgressVisual();
        }).SetEase(Ease.OutSine).SetTarget(this);
    }

    private void UpdateProgressVisual()
    {
        progressBarFill.transform.localScale = new Vector3(
            displayProgress, fillScale.y, fillScale.z);
        progressBarFill.transform.localPosition = fillHome;
        // The marker sits fillWidth × progress to the right of fillHome. Example: a width of 4 at
        // progress 0.25 puts it 1 unit right.
        progressBarStars.transform.localPosition = new Vector3(
            fillHome.x + fillWidth * displayProgress, markerHome.y, markerHome.z);
        progressBarSmallStar.localPosition = progressBarStars.transform.localPosition + smallStarOffset;
    }

    private IEnumerator ShowCombo()
    {
        // First the screen darkens to 0.32 over 0.15 seconds while the COMBO clip plays.
        if (comboRayTween != null && comboRayTween.IsActive()) comboRayTween.Kill();
        comboRayRenderer.gameObject.SetActive(false);
        comboDarkScreen.color = new Color(0f, 0f, 0f, 0f);
        comboDarkScreen.gameObject.SetActive(true);
        comboRayTween = comboDarkScreen.DOFade(0.32f, 0.15f).SetTarget(this);
        comboStarsAnimator.gameObject.SetActive(true);
        // The speed is set so that the whole clip plays in 1.10 seconds. Example: a 2.2-second
        // clip gets speed 2.
        comboStarsAnimator.speed = ClipLength(comboStarsAnimator, "COMBO") / 1.10f;
        comboStarsAnimator.Play("COMBO", 0, 0f);
        // Update(0) applies the first frame of the clip right away.
        comboStarsAnimator.Update(0f);
        yield return new WaitForSeconds(1.078f);
        // After 1.078 seconds, the clip is held on its 98% pose.
        comboStarsAnimator.Play("COMBO", 0, 0.98f);
        comboStarsAnimator.speed = 0f;
        comboStarsAnimator.Update(0f);
        if (comboRayTween != null && comboRayTween.IsActive()) comboRayTween.Kill();
        comboRayRenderer.transform.position = comboStarsAnimator.transform.position;
        comboRayRenderer.transform.localRotation = Quaternion.identity;
        comboRayRenderer.transform.localScale = Vector3.one * 0.85f;
        SetComboRayAlpha(0f);
        comboRayRenderer.gameObject.SetActive(true);
        Sequence rays = DOTween.Sequence().SetTarget(this);
        // The rays fade in over 0.15 s, hold for 0.65 s and fade out over 0.3 s, while the whole
        // group turns 28° and grows to 1.05 over 1.1 s; the dark screen fades out from 0.8 s.
        rays.Append(DOVirtual.Float(0f, 0.6f, 0.15f, SetComboRayAlpha));
        rays.AppendInterval(0.65f);
        rays.Append(DOVirtual.Float(0.6f, 0f, 0.3f, SetComboRayAlpha));
        rays.Insert(0f, comboRayRenderer.transform.DOLocalRotate(
            new Vector3(0f, 0f, -28f), 1.1f, RotateMode.Fast)
            .SetEase(Ease.Linear));
        rays.Insert(0f, comboRayRenderer.transform.DOScale(1.05f, 1.1f).SetEase(Ease.OutSine));
        rays.Insert(0.8f, comboDarkScreen.DOFade(0f, 0.3f));
        comboRayTween = rays;
        yield return new WaitForSeconds(1.1f);
        // After 1.1 seconds every combo visual is hidden and the routine clears its handle.
        comboStarsAnimator.gameObject.SetActive(false);
        if (comboRayTween != null && comboRayTween.IsActive()) comboRayTween.Kill();
        comboRayTween = null;
        comboRayRenderer.gameObject.SetActive(false);
        comboDarkScreen.gameObject.SetActive(false);
        comboRoutine = null;
    }

    private void CreateComboRays()
    {
        SpriteRenderer[] sparkles = comboStarsAnimator.GetComponentsInChildren<SpriteRenderer>(true);
        SpriteRenderer reference = sparkles[0];
        // The lowest sortingOrder among the combo sprites becomes the reference, so the dark
        // screen (-2) and the rays (-1) draw behind every sparkle.
        foreach (SpriteRenderer sprite in sparkles)
            if (sprite.sortingOrder < reference.sortingOrder) reference = sprite;
        // A one-texel white sprite at 1 pixel per unit means localScale equals the world size.
        comboScreenSprite = Sprite.Create(
            Texture2D.whiteTexture, new Rect(0f, 0f, 1f, 1f),
            new Vector2(0.5f, 0.5f), 1f);
        GameObject darkScreen = new GameObject("Ecran intunecat combo");
        darkScreen.transform.SetParent(transform, false);
        darkScreen.transform.position = new Vector3(
            (viewLeft + viewRight) * 0.5f, (viewBottom + viewTop) * 0.5f,
            comboStarsAnimator.transform.position.z);
        // The dark screen covers the view plus 1 unit on each side.
        darkScreen.transform.localScale = new Vector3(
            viewRight - viewLeft + 2f, viewTop - viewBottom + 2f, 1f);
        comboDarkScreen = darkScreen.AddComponent<SpriteRenderer>();
        comboDarkScreen.sprite = comboScreenSprite;
        comboDarkScreen.color = new Color(0f, 0f, 0f, 0f);
        comboDarkScreen.sortingLayerID = reference.sortingLayerID;
        comboDarkScreen.sortingOrder = reference.sortingOrder - 2;
        darkScreen.SetActive(false);

        GameObject rays = new GameObject("God rays combo");
        rays.transform.SetParent(transform, false);
        comboRayMesh = new Mesh { name = "Raze radiale combo" };
        // Each of the 12 rays has its own three vertices: centre, left tip and right tip, for 36
        // in total.
        Vector3[] vertices = new Vector3[36];
        int[] triangles = new int[36];
        comboRayColors = new Color[36];
        for (int ray = 0; ray < 12; ray++)
        {
            float angle = ray * Mathf.PI * 2f / 12f;
            // Rays alternate between wide and long, and narrow and short. Example: ray 0 points
            // along +x with a half-angle of 0.12 radians and a length of 5.2.
            float halfWidth = ray % 2 == 0 ? 0.12f : 0.085f;
            float length = ray % 2 == 0 ? 5.2f : 4.3f;
            vertices[ray * 3] = Vector3.zero;
            vertices[ray * 3 + 1] = new Vector3(
                Mathf.Cos(angle - halfWidth), Mathf.Sin(angle - halfWidth), 0f) * length;
            vertices[ray * 3 + 2] = new Vector3(
                Mathf.Cos(angle + halfWidth), Mathf.Sin(angle + halfWidth), 0f) * length;
            for (int vertex = 0; vertex < 3; vertex++) triangles[ray * 3 + vertex] = ray * 3 + vertex;
        }
        comboRayMesh.vertices = vertices;
        comboRayMesh.triangles = triangles;
        comboRayMesh.uv = new Vector2[36];
        comboRayMesh.RecalculateBounds();
        rays.AddComponent<MeshFilter>().sharedMesh = comboRayMesh;
        comboRayRenderer = rays.AddComponent<MeshRenderer>();
        // A copy of the reference material with a white texture is used, so the vertex colours
        // from SetComboRayAlpha supply the tint.
        comboRayMaterial = new Material(reference.sharedMaterial);
        comboRayMaterial.mainTexture = Texture2D.whiteTexture;
        comboRayRenderer.sharedMaterial = comboRayMaterial;
        comboRayRenderer.sortingLayerID = reference.sortingLayerID;
        comboRayRenderer.sortingOrder = reference.sortingOrder - 1;
        SetComboRayAlpha(0f);
        rays.SetActive(false);
    }

    private void SetComboRayAlpha(float alpha)
    {
        for (int i = 0; i < comboRayColors.Length; i++)
        {
            // Only every third vertex, the ray's centre, gets the alpha; the tips get 0, so each
            // ray fades toward its end.
            comboRayColors[i] = new Color(1f, 0.9f, 0.55f, i % 3 == 0 ? alpha : 0f);
        }
        // The array is assigned to the mesh again on every call so the new colours take effect.
        comboRayMesh.colors = comboRayColors;
    }

    private void HitObstacle()
    {
        if (invulnerability > 0f || ending || gameIsDead) return;
        // Invulnerability (1.3 s) outlasts the brake (1.1 s), and LateUpdate shows the neutral
        // pose for that whole time.
        invulnerability = 1.3f;
        brakeRemaining = 1.1f;
        // Hit reports whether the loss emptied the bar, which ends the round as a loss.
        bool emptied = score.Hit(obstacleProgressLoss);
        AnimateProgress();
        if (badFXClip != null) badFXClip.Play();
        PlayArici("Arici_lovire");
        // The reaction lasts the hit clip's length, after which Update returns the character to
        // idle.
        reactionRemaining = ClipLength(ariciAnimator, "Arici_lovire");
        if (emptied && !ending) StartCoroutine(FinishGame(false));
    }

    private void PlayArici(string animation)
    {
        currentAnimation = animation;
        // The clip restarts from its first frame, and Update(0) applies that pose at once.
        ariciAnimator.speed = 1f;
        ariciAnimator.Play(animation, 0, 0f);
        ariciAnimator.Update(0f);
    }

    private static float ClipLength(Animator animator, string animation)
    {
        foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            if (clip.name == animation) return clip.length;
        // A clip that cannot be found counts as 1 second.
        return 1f;
    }

    void LateUpdate()
    {
        if (!initialized) return;
        // This runs after animation, so the cached pose overrides any transform changes from
        // clips.
        ariciAnimator.transform.SetPositionAndRotation(playerPosition, playerRotation);
        ariciAnimator.transform.localScale = playerScale;
        // Only sprites whose group matches are drawn. Track sources and sprites that were off from
        // the start stay hidden, and invulnerability forces the neutral group.
        int group = invulnerability > 0f ? 0 : turnDirection;
        ariciLeft.SetActive(group == -1);
        ariciRight.SetActive(group == 1);
        for (int i = 0; i < characterSprites.Length; i++)
            characterSprites[i].forceRenderingOff = originalForceOff[i] ||
                isTrackSprite[i] || spriteGroups[i] != group;
        // Tracks are stamped from the final pose of this frame.
        if (playing && !ending) EmitSledTracks();
    }

    private IEnumerator FinishGame(bool good)
    {
        // ending is set before anything else so that Update, ChangeLane and the star flights stop
        // reacting at once.
        ending = true;
        playing = false;
        SetInput(false);
        if (laneTween != null && laneTween.IsActive()) laneTween.Kill();
        turnDirection = 0;
        if (slideSound != null) slideSound.Stop();
        slideSound = null;
        // A win waits until the fill tween and queued spins finish, so the full bar is shown
        // before the 1.2-second pause.
        if (good)
        {
            PlayArici("arici_happy");
            if (goodEffectPrefab != null)
                Instantiate(goodEffectPrefab, PlayerHead(), Quaternion.identity);
            while (fillTween != null && fillTween.IsActive() && !fillTween.IsComplete()) yield return null;
            while (progressSpinRoutine != null) yield return null;
        }
        // A loss waits for the length of the hit clip instead.
        yield return new WaitForSeconds(good ? 1.2f : ClipLength(ariciAnimator, "Arici_lovire"));
        die(good ? 1 : 0);
    }

    private void SetInput(bool ready)
    {
        // Input can never be turned back on once the round is ending or the game is dead.
        canClick = ready && !ending && !gameIsDead;
        foreach (MouseEventSystem arrow in arrowEvents)
            if (arrow != null) arrow.canProces = canClick;
    }

    private bool ValidateSetup()
    {
        // The checks below mirror the Min and Range limits in code, since those attributes only
        // constrain inspector editing.
        bool ok = ariciAnimator != null && ariciAnimator.runtimeAnimatorController != null &&
            ariciLeft != null && ariciRight != null && comboStarsAnimator != null &&
            comboStarsAnimator.runtimeAnimatorController != null && steaPrefab != null &&
            treiStelePrefab != null &&
            background != null && background.GetComponent<SpriteRenderer>() != null &&
            backgroundLines != null && backgroundLines.Length == 4 &&
            sideElements != null && sideElements.Length > 0 &&
            separatorDirections != null && separatorDirections.Length == 4 &&
            sidePathStarts != null && sidePathStarts.Length == 2 &&
            sidePathEnds != null && sidePathEnds.Length == 2 &&
            sledTrackSources != null && sledTrackSources.Length == 3 && sledTrackSpacing >= 0.08f &&
            progressBarFill != null &&
            progressBarFill.GetComponent<SpriteRenderer>() != null &&
            progressBarStars != null && progressBarStars.transform.parent == progressBarFill.transform.parent &&
            progressBarSmallStar != null && progressBarSmallStar != progressBarStars.transform &&
            progressBarSmallStar.parent == progressBarStars.transform.parent &&
            badEelementsPrefab != null && badEelementsPrefab.children != null &&
            badEelementsPrefab.children.Length > 0 &&
            gameCamera != null && gameCamera.orthographic &&
            arrowButtonPrefab != null && arrowButtonPrefab.GetComponent<SpriteRenderer>() != null &&
            scrollSpeed > 0f && maximumSpeed >= scrollSpeed && laneChangeDuration >= 0.15f &&
            rowSpacing >= 4f && starsToFinish >= 3;
        ok &= starTrainSpacing >= 0.8f;
        ok &= distantItemScale >= 0.1f && distantItemScale <= 1f;
        ok &= obstacleProgressLoss >= 0.01f && obstacleProgressLoss <= 1f;
        // The per-element checks run only after the first stage passes, because they index arrays
        // and read references that the first stage guarantees.
        if (ok)
        {
            foreach (GameObject line in backgroundLines)
                ok &= line != null && line.transform.parent == background.transform;
            // Start and SetupSeparators divide by -y, so every direction must point down.
            foreach (Vector2 direction in separatorDirections)
                ok &= direction.y < -0.001f;
            foreach (GameObject side in sideElements)
                ok &= side != null && side.GetComponent<SpriteRenderer>() != null;
            for (int i = 0; i < 2; i++)
                ok &= sidePathStarts[i] != null && sidePathEnds[i] != null &&
                    sidePathStarts[i].position.y > sidePathEnds[i].position.y + 0.1f;
            foreach (SpriteRenderer source in sledTrackSources)
                ok &= source != null && source.sprite != null && source.transform.IsChildOf(ariciAnimator.transform);
            foreach (GameObject child in badEelementsPrefab.children)
                ok &= child != null && child.GetComponent<SpriteRenderer>() != null;
            ok &= steaPrefab.GetComponent<SpriteRenderer>() != null &&
                treiStelePrefab.GetComponentsInChildren<SpriteRenderer>().Length == 3;
            foreach (string animation in new[] {
                "arici_idle",
                "arici_happy",
                "Arici_lovire" })
                ok &= HasAnimationClip(ariciAnimator, animation);
            ok &= HasAnimationClip(comboStarsAnimator, "COMBO");
        }
        if (!ok) Debug.LogError("Cap5Game4: verifica referintele SCRIPT (4 delimitari, arici, stele, obstacole, bara, camera si sageata).", this);
        return ok;
    }

    private static bool HasAnimationClip(Animator animator, string clipName)
    {
        foreach (AnimationClip clip in animator.runtimeAnimatorController.animationClips)
            if (clip != null && clip.name == clipName) return true;
        return false;
    }

    void OnDisable()
    {
        // Every tween here was created with SetTarget(this), so DOTween.Kill(this) stops all of
        // them.
        SetInput(false);
        // With initialized false, Update and LateUpdate stop running.
        playing = initialized = false;
        StopAllCoroutines();
        DOTween.Kill(this);
        comboRayTween = null;
        if (comboRayRenderer != null) comboRayRenderer.gameObject.SetActive(false);
        if (comboDarkScreen != null) comboDarkScreen.gameObject.SetActive(false);
        progressSpinRoutine = null;
        pendingProgressSpins = 0;
        if (slideSound != null) slideSound.Stop();
        slideSound = null;
        if (comboStarsAnimator != null) comboStarsAnimator.gameObject.SetActive(false);
        // Each character sprite's forceRenderingOff is restored to the value cached when the
        // sprites were collected.
        if (characterSprites != null)
            for (int i = 0; i < characterSprites.Length; i++)
                if (characterSprites[i] != null) characterSprites[i].forceRenderingOff = originalForceOff[i];
    }

    void OnDestroy()
    {
        // The mesh, material and sprite were created at runtime, so they are destroyed here along
        // with the arrow subscriptions.
        if (comboRayMesh != null) Destroy(comboRayMesh);
        if (comboRayMaterial != null) Destroy(comboRayMaterial);
        if (comboScreenSprite != null) Destroy(comboScreenSprite);
        foreach (MouseEventSystem arrow in arrowEvents)
            if (arrow != null) arrow.MouseEvent -= ArrowClicked;
    }

    /// <summary>
    /// The Base values are stored at perspective scale 1. HalfSize and CenterOffset are the current
    /// scaled values, and Direction is the motion per unit scrolled.
    /// </summary>
    private sealed class TrackItem
    {
        public GameObject Root;
        public bool Obstacle;
        public bool Bundle;
        public Vector2 HalfSize;
        public Vector2 PreviousCenter;
        public Vector2 CenterOffset;
        public Vector2 BaseHalfSize;
        public Vector2 BaseCenterOffset;
        public Vector3 BaseScale;
        public Vector3 Direction;
    }

    private sealed class TrackTemplate
    {
        public SpriteRenderer Source;
        public Vector3 LocalPosition;
        public Vector3 Scale;
        public Quaternion LocalRotation;
    }

    /// <summary>
    /// Root is one separator tile. Height is its trimmed tile height, and Direction is normalised
    /// so y = -1.
    /// </summary>
    private sealed class ScrollingLine
    {
        public Transform Root;
        public float Height;
        public Vector3 Direction;
    }
}
