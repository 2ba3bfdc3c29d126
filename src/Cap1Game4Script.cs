/*
 * Runs a vertical scrolling dodge game: the player steers sideways on a road while a stacked
 * background and its obstacles scroll down until a set distance is covered. Start validates the
 * inspector references, measures the camera view, then builds the background, the obstacles and
 * the arrow buttons in that order, because each step reads bounds from the one before. Each Update
 * eases the run speed, reads keys and arrows, moves the player and the background, checks swept
 * collisions, and starts either a hit reaction or the finish. Flags `initialized`, `playing`,
 * `reacting` and `canClick` gate that loop. LateUpdate then writes the stored transform back over
 * whatever the animator produced.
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
using Random = UnityEngine.Random;

public class Cap1Game4Script : MainGameScript
{
    /// <summary>
    /// World units per second that the background moves down, before the run multiplier is applied.
    /// </summary>
    [Header("Parcurgere")] [Min(0.1f)] public float scrollSpeed = 2.5f;
    /// <summary>
    /// Horizontal world units per second; the result is clamped between roadLeft and roadRight.
    /// </summary>
    [Min(0.1f)] public float steeringSpeed = 6f;
    /// <summary>
    /// The sequence of background parts is laid out this many times, so 3 parts and 3 repeats give
    /// 9 stacked pieces.
    /// </summary>
    [Range(2, 10)] public int backgroundRepeats = 3;
    /// <summary>
    /// World overlap at each point where the part sequence restarts, capped at a quarter of that
    /// piece's height.
    /// </summary>
    [Min(0.1f)] public float backgroundBlendDistance = 1.8f;
    /// <summary>
    /// The kind equal to stonePrefab.children.Length draws from the upper 40% of this range and is
    /// then doubled; the other animal kind draws from the lower 40%.
    /// </summary>
    [Tooltip("Viteza suplimentară a animalelor față de fundal, minim/maxim.")]
    public Vector2 animalSpeedRange = new Vector2(0.25f, 0.65f);

    /// <summary>
    /// Target of travelSpeedMultiplier while running, approached at 0.4 per second.
    /// </summary>
    [Header("Alergare ocazionala")] [Range(1f, 1.5f)] public float runSpeedMultiplier = 1.15f;
    /// <summary>
    /// Seconds of walking between runs; this range also sets the first timer in DoStart.
    /// </summary>
    public Vector2 runPauseSeconds = new Vector2(6f, 10f);
    public Vector2 runDurationSeconds = new Vector2(2.5f, 4f);
    public LifeHUD lifeHUD;
    public AudioClip goodFX, badFX;
    public ParticleSystemCleaner goodEffectPrefab, poofEffectPrefab;
    public Animator perlaAnimator;
    public ObjectSequence stonePrefab;
    public GameObject iepurePrefab, ariciPrefab, background;
    public GameObject[] backgroundParts;
    public Shader backgroundBlendShader;
    public Camera gameCamera;
    public GameObject arrowButtonPrefab;
    public ParticleSystem finishSnowPrefab;
    public GameObject[] obstacleSamples;

    /// <summary>
    /// Runtime record per spawned obstacle; PreviousCenter holds last frame's collider center for
    /// the swept test, Hit stops a struck obstacle from counting again, and ExtraSpeed is 0 for
    /// stones.
    /// </summary>
    private sealed class Obstacle
    {
        public GameObject Root;
        public Collider2D Collider;
        public Vector2 PreviousCenter;
        public bool Hit;
        public float ExtraSpeed;
    }

    /// <summary>
    /// Walked backwards in Update so RemoveAt does not skip entries.
    /// </summary>
    private readonly List<Obstacle> obstacles = new List<Obstacle>();
    /// <summary>
    /// Materials created with new Material at each loop join, destroyed in OnDestroy.
    /// </summary>
    private readonly List<Material> backgroundBlendMaterials = new List<Material>();
    /// <summary>
    /// Index 0 is the left arrow (direction -1) and index 1 the right (+1) in all four arrays.
    /// </summary>
    private readonly GameObject[] arrows = new GameObject[2];
    private readonly MouseEventSystem[] arrowEvents = new MouseEventSystem[2];
    private readonly Tween[] arrowTweens = new Tween[2];
    private readonly Vector3[] arrowScales = new Vector3[2];
    private bool canClick, initialized, playing, reacting;
    private Collider2D playerCollider;
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip;
    private MouseEventProccessor mouseProcessor;
    private bool oldMouseCapture;
    private SpriteRenderer[] perlaSprites;
    private bool[] originalRenderingOff;
    /// <summary>
    /// playerPosition is the authoritative player pose; Update changes only its x, and it is
    /// written back to the transform every frame.
    /// </summary>
    private Vector3 playerPosition, playerScale, backgroundHome;
    private Quaternion playerRotation;
    private float roadLeft, roadRight, viewBottom, viewTop, viewLeft, viewRight;
    /// <summary>
    /// invulnerability counts down in LateUpdate; tapRemaining is a short window that keeps a
    /// tapped direction active after the arrow is released.
    /// </summary>
    private float distance, finishDistance, invulnerability, tapRemaining;
    private float travelSpeedMultiplier = 1f, hitTilt;
    /// <summary>
    /// Values are -1, 0 or 1.
    /// </summary>
    private int heldDirection, tapDirection;
    private bool running;
    private float runTimer;

    void Start()
    {
        // On failure `initialized` stays false, so Update and LateUpdate return immediately.
        if (!ValidateSetup()) return;

        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = goodFX != null ? sManager.addSound(goodFX, "SFX") : null;
        badFXClip = badFX != null ? sManager.addSound(badFX, "SFX") : null;
        playerCollider = perlaAnimator.GetComponent<Collider2D>();
        // Inactive children are included so blinking also covers sprites switched off at the
        // moment.
        perlaSprites = perlaAnimator.GetComponentsInChildren<SpriteRenderer>(true);
        // Remembers which sprites were already forced off so SetPerlaVisible never reveals them.
        originalRenderingOff = new bool[perlaSprites.Length];
        for (int i = 0; i < perlaSprites.Length; i++)
            originalRenderingOff[i] = perlaSprites[i].forceRenderingOff;
        // Cached once; because these are reapplied every frame, any change the animator makes to
        // position, rotation or scale is overwritten.
        playerPosition = perlaAnimator.transform.position;
        playerRotation = perlaAnimator.transform.rotation;
        playerScale = perlaAnimator.transform.localScale;
        backgroundHome = background.transform.position;
        // View bounds are measured once from the orthographic camera, so moving or resizing the
        // camera later would leave them stale.
        float cameraHalf = gameCamera.orthographicSize, cameraHalfWidth = cameraHalf * gameCamera.aspect;
        viewBottom = gameCamera.transform.position.y - cameraHalf;
        viewTop = gameCamera.transform.position.y + cameraHalf;
        viewLeft = gameCamera.transform.position.x - cameraHalfWidth;
        viewRight = gameCamera.transform.position.x + cameraHalfWidth;
        foreach (GameObject sample in obstacleSamples)
            sample.SetActive(false);

        // BuildForest needs the view bounds and sets the road and finishDistance, which
        // BuildObstacles then reads; CreateArrows needs the view and playerPosition.
        BuildForest();
        BuildObstacles();
        CreateArrows();
        mouseProcessor = MouseEventProccessor.Instance;
        oldMouseCapture = mouseProcessor.captureMouseMouveEvents;
        // The previous capture setting is restored in OnDisable.
        mouseProcessor.captureMouseMouveEvents = true;
        initialized = true;
        StartCoroutine(DoStart());
    }

    /// <summary>
    /// Keeps input off for 0.7 s of idle, then starts walking; the first runTimer uses the pause
    /// range, so the first toggle begins a run.
    /// </summary>
    IEnumerator DoStart()
    {
        SetInput(false);
        PlayPerla("Perla_idle");
        yield return new WaitForSeconds(0.7f);
        PlayPerla("Perla_walk");
        runTimer = Random.Range(runPauseSeconds.x, runPauseSeconds.y);
        playing = true;
        SetInput(true);
    }

    /// <summary>
    /// Sorts the parts bottom to top by their lowest edge, then moves each later piece so its
    /// bottom sits just under the top of the piece below. The road is centered on the lowest part,
    /// with a half-width of the smaller of 21% of that part's width and 28% of the view width; a
    /// part 10 wide and a view 12 wide give min(2.1, 3.36) = 2.1.
    /// </summary>
    void BuildForest()
    {
        SpriteRenderer[] sortedParts = new SpriteRenderer[backgroundParts.Length];
        for (int i = 0; i < sortedParts.Length; i++)
            sortedParts[i] = backgroundParts[i].GetComponent<SpriteRenderer>();
        System.Array.Sort(sortedParts,
            (a, b) => a.bounds.min.y.CompareTo(b.bounds.min.y));
        float nextTop = sortedParts[0].bounds.max.y, roadCenter = sortedParts[0].bounds.center.x;
        float roadHalf = Mathf.Min(sortedParts[0].bounds.size.x * 0.21f, (viewRight - viewLeft) * 0.28f);
        roadLeft = roadCenter - roadHalf;
        roadRight = roadCenter + roadHalf;
        // Clones are drawn above every original piece, and each clone above the previous one, so
        // the faded overlap of each join covers the piece under it.
        int baseSortingOrder = sortedParts[0].sortingOrder;
        foreach (SpriteRenderer part in sortedParts)
            baseSortingOrder = Mathf.Max(baseSortingOrder, part.sortingOrder);

        // Index 0 stays where it is as the base; with 3 parts and 3 repeats, indices 1 and 2 move
        // the originals and 3 to 8 are clones.
        for (int copyIndex = 1; copyIndex < sortedParts.Length * backgroundRepeats; copyIndex++)
        {
            SpriteRenderer copy = copyIndex < sortedParts.Length
                ? sortedParts[copyIndex]
                : Instantiate(sortedParts[copyIndex % sortedParts.Length], background.transform);
            copy.gameObject.SetActive(true);
            // True where the sequence restarts, that is where a copy of the lowest part goes above
            // the top part; ordinary joins overlap by only 0.01.
            bool loopJoin = copyIndex % sortedParts.Length == 0;
            float blendHeight = loopJoin
                ? Mathf.Min(backgroundBlendDistance, copy.bounds.size.y * 0.25f)
                : 0.01f;
            copy.transform.position += Vector3.up * (nextTop - copy.bounds.min.y - blendHeight);
            if (copyIndex >= sortedParts.Length)
                copy.sortingOrder = baseSortingOrder + copyIndex;
            if (loopJoin)
            {
                Material blendMaterial = new Material(backgroundBlendShader);
                // _FadeBottom is in the sprite's local units, so the world blend height is divided
                // by the world scale to match.
                blendMaterial.SetFloat("_FadeBottom", copy.sprite.bounds.min.y);
                blendMaterial.SetFloat("_FadeHeight",
                    blendHeight / Mathf.Abs(copy.transform.lossyScale.y));
                copy.sharedMaterial = blendMaterial;
                backgroundBlendMaterials.Add(blendMaterial);
            }
            nextTop = copy.bounds.max.y;
        }
        // Scroll distance at which the top of the last piece reaches the top of the view, since
        // the background moves down by exactly `distance`.
        finishDistance = nextTop - viewTop;
    }

    /// <summary>
    /// Asks Cap1Game4Rules.Build for rows of spawns and turns each into a stone variant or an
    /// animal on one of three lanes, parented to the background so it scrolls with it. One
    /// System.Random seeded from Unity's Random drives the layout, the tilts and the speeds.
    /// </summary>
    void BuildObstacles()
    {
        System.Random rng = new System.Random(Random.Range(0, int.MaxValue));
        float laneWidth = (roadRight - roadLeft) * 0.35f;
        // This is the row spacing given to the rules. It uses the running speed, the time to steer
        // one lane plus 0.8 s, and has a floor of 4. For example, 2.5 * 1.15 * (1.4 / 6 + 0.8)
        // ≈ 2.97, which becomes 4.
        float rowSpacing = Mathf.Max(4f,
            scrollSpeed * runSpeedMultiplier * (laneWidth / steeringSpeed + 0.8f));
        // Doubled because the extra speed of the kind at stonePrefab.children.Length is doubled
        // further down.
        float maximumAnimalSpeed = animalSpeedRange.y * 2f;
        // Spawning starts 3 units above the view, so nothing appears already on screen.
        float firstSpawnY = viewTop + 3f;
        // Row spacing plus how far a fastest animal moves on its own while the view height plus 4
        // units close at the combined speed; with scroll 2.5, fastest 1.3 and view height 10, that
        // is 1.3 × 14 / 3.8 ≈ 4.79, plus 4 ≈ 8.79.
        float initialAnimalClearance = rowSpacing +
            maximumAnimalSpeed * (viewTop - viewBottom + 4f) / (scrollSpeed + maximumAnimalSpeed);
        // The last allowed Y is 4 units below where the player's height meets the background once
        // the full finish distance has scrolled.
        foreach (var spawn in Cap1Game4Rules.Build(rng, firstSpawnY,
            finishDistance + playerPosition.y - 4f, rowSpacing,
            stonePrefab.children.Length, initialAnimalClearance))
        {
            GameObject obstacle;
            if (spawn.Kind < stonePrefab.children.Length)
            {
                ObjectSequence stone = Instantiate(stonePrefab, background.transform);
                // Turns off random selection so the chosen variant set by setCurrentChildIndex
                // stays.
                stone.startRandom = false;
                stone.setCurrentChildIndex(spawn.Kind);
                obstacle = stone.gameObject;
            }
            else
                obstacle = Instantiate(spawn.Kind == stonePrefab.children.Length
                    ? iepurePrefab : ariciPrefab, background.transform);
            obstacle.SetActive(true);
            bool isStone = spawn.Kind < stonePrefab.children.Length;
            // Lane 1 sits on the road center and each lane step shifts by laneWidth; stones get a
            // random tilt between -20 and 20 degrees, animals stay upright.
            obstacle.transform.SetPositionAndRotation(
                new Vector3(((roadLeft + roadRight) * 0.5f) + (spawn.Lane - 1) * laneWidth,
                    spawn.Y, playerPosition.z),
                Quaternion.Euler(0f, 0f, isStone ? (float)rng.NextDouble() * 40f - 20f : 0f));
            Collider2D collider = obstacle.GetComponent<Collider2D>();
            // Collider bounds lag transform changes until synced; the sync after scaling lets
            // PreviousCenter start from the final pose.
            Physics2D.SyncTransforms();
            float desiredWidth = laneWidth * 0.64f;
            // Only shrinks, to 64% of a lane: with a lane of 1.47 the limit is about 0.94, so a
            // collider 1.5 wide is scaled by about 0.63.
            if (collider.bounds.size.x > desiredWidth)
                obstacle.transform.localScale *= desiredWidth / collider.bounds.size.x;
            Physics2D.SyncTransforms();
            // Drawn for stones too, so every spawn takes the same number of values from the
            // generator. For example, with range 0.25–0.65 and position 0.8, the doubled kind gets
            // 0.57 × 2 = 1.14.
            float speedPosition = (float)rng.NextDouble();
            speedPosition = spawn.Kind == stonePrefab.children.Length
                ? 0.6f + speedPosition * 0.4f
                : speedPosition * 0.4f;
            float extraSpeed = isStone ? 0f :
                Mathf.Lerp(animalSpeedRange.x, animalSpeedRange.y, speedPosition);
            if (spawn.Kind == stonePrefab.children.Length) extraSpeed *= 2f;
            obstacles.Add(new Obstacle
            {
                Root = obstacle, Collider = collider, PreviousCenter = collider.bounds.center,
                ExtraSpeed = extraSpeed
            });
        }
    }

    /// <summary>
    /// Places the two arrows 1.4 units inside the left and right view edges and 1.3 above the
    /// bottom, on the hearts' sorting layer, with a box collider sized to the sprite. They are
    /// active only in a WebGL player, and SetInput keeps inactive arrows from processing events.
    /// </summary>
    void CreateArrows()
    {
        for (int index = 0; index < arrows.Length; index++)
        {
            arrows[index] = Instantiate(arrowButtonPrefab, transform);
            arrows[index].transform.position = new Vector3(
                index == 0 ? viewLeft + 1.4f : viewRight - 1.4f,
                viewBottom + 1.3f, playerPosition.z - 1f);
            arrows[index].transform.rotation = Quaternion.Euler(
                0f, 0f, index == 0 ? 90f : -90f);
            arrows[index].transform.localScale = Vector3.one * 0.8f;
            arrowScales[index] = arrows[index].transform.localScale;
            SpriteRenderer renderer = arrows[index].GetComponent<SpriteRenderer>();
            renderer.sortingLayerID = lifeHUD.hearts[0].sortingLayerID;
            renderer.sortingOrder = 20;
            BoxCollider2D collider = arrows[index].AddComponent<BoxCollider2D>();
            collider.size = renderer.sprite.bounds.size;
            collider.offset = renderer.sprite.bounds.center;
            arrowEvents[index] = arrows[index].GetOrAddComponent<MouseEventSystem>();
            arrowEvents[index].hasDoubleClick = false;
            arrowEvents[index].MouseEvent += ArrowInput;
            arrows[index].SetActive(Application.platform == RuntimePlatform.WebGLPlayer);
        }
    }

    /// <summary>
    /// Release and exit are handled before the canClick check, so a held direction is cleared even
    /// while input is disabled. DOWN also opens a 0.16 s tap window, so a very short press still
    /// steers even if UP comes before the next Update.
    /// </summary>
    void ArrowInput(GameObject target, MouseEventType type)
    {
        int index = System.Array.IndexOf(arrows, target);
        if (index < 0) return;
        int direction = index == 0 ? -1 : 1;
        if (type == MouseEventType.UP || type == MouseEventType.EXIT)
        {
            if (heldDirection == direction) heldDirection = 0;
            AnimateArrow(index, false);
            return;
        }
        if (!canClick || gameIsDead) return;
        if (type == MouseEventType.DOWN)
        {
            heldDirection = tapDirection = direction;
            tapRemaining = 0.16f;
            AnimateArrow(index, true);
        }
        else if (type == MouseEventType.PRESSED) heldDirection = direction;
    }

    void AnimateArrow(int index, bool pressed)
    {
        // Inactive arrows are never scaled.
        if (!arrows[index].activeInHierarchy) return;
        // Kills any running scale tween so press and release animations do not fight.
        if (arrowTweens[index] != null && arrowTweens[index].IsActive())
            arrowTweens[index].Kill();
        arrowTweens[index] = arrows[index].transform
            .DOScale(arrowScales[index] * (pressed ? 0.9f : 1f), 0.1f).SetTarget(this);
    }

    void Update()
    {
        // Scrolling and collisions freeze during a hit reaction, after the finish and after death.
        if (!initialized || !playing || reacting || gameIsDead) return;
        float delta = Time.deltaTime;
        UpdateRunning(delta);
        float travel = scrollSpeed * travelSpeedMultiplier;
        Vector2 previousPerlaCenter = playerCollider.bounds.center;
        // Clears a held arrow when no button or touch remains, in case the UP event was missed.
        if (!Input.GetMouseButton(0) && Input.touchCount == 0) heldDirection = 0;
        int direction = 0;
        if (canClick)
        {
            // Keyboard wins; pressing both keys gives 0, which falls through to the arrows.
            direction = (Input.GetKey(KeyCode.RightArrow) ? 1 : 0) -
                        (Input.GetKey(KeyCode.LeftArrow) ? 1 : 0);
            if (direction == 0)
                direction = heldDirection != 0 ? heldDirection :
                    tapRemaining > 0f ? tapDirection : 0;
        }
        // The tap window runs down every frame, even while input is off.
        tapRemaining = Mathf.Max(0f, tapRemaining - delta);
        playerPosition.x = Mathf.Clamp(
            playerPosition.x + direction * steeringSpeed * delta, roadLeft, roadRight);
        perlaAnimator.transform.SetPositionAndRotation(playerPosition, playerRotation);
        // Animation speed follows travel relative to 2.5, so running at 2.875 plays at 1.15; it is
        // clamped to 0.4–2.5.
        perlaAnimator.speed = Mathf.Clamp(travel / 2.5f, 0.4f, 2.5f);
        // Negative travel is ignored, and distance stops at finishDistance.
        distance = Mathf.Min(finishDistance, distance + Mathf.Max(0f, travel) * delta);
        background.transform.position = backgroundHome + Vector3.down * distance;
        MoveAnimals(delta);
        Physics2D.SyncTransforms();
        Bounds perla = playerCollider.bounds;
        // Player and obstacle offsets are compared before and after this frame's motion, using 80%
        // of the player's extents plus 85% of the obstacle's, so the hit box is smaller than the
        // sprites.
        for (int index = obstacles.Count - 1; index >= 0; index--)
        {
            Obstacle obstacle = obstacles[index];
            Bounds bounds = obstacle.Collider.bounds;
            Vector2 previous = previousPerlaCenter - obstacle.PreviousCenter;
            Vector2 now = perla.center - bounds.center;
            // Updated even for struck obstacles and during invulnerability, so the next test
            // starts from the current offset.
            obstacle.PreviousCenter = bounds.center;
            if (!obstacle.Hit && invulnerability <= 0f)
            {
                float xHalf = perla.extents.x * 0.8f +
                              bounds.extents.x * 0.85f;
                float yHalf = perla.extents.y * 0.8f +
                              bounds.extents.y * 0.85f;
                if (Cap1Game4Rules.SweptHit(
                    previous.x, previous.y, now.x, now.y, xHalf, yHalf))
                {
                    obstacle.Hit = true;
                    StartCoroutine(HitObstacle());
                    // Only one hit counts per frame; obstacles not yet visited keep a stale
                    // PreviousCenter, which HitObstacle refreshes before play resumes.
                    break;
                }
            }
            // Removed once its top is more than 1 unit below the view.
            if (bounds.max.y < viewBottom - 1f)
            {
                Destroy(obstacle.Root);
                obstacles.RemoveAt(index);
            }
        }
        // The reacting check skips the finish when a hit started this frame; Finish clears
        // `playing`, so it cannot start twice.
        if (!reacting && distance >= finishDistance) StartCoroutine(Finish());
    }

    /// <summary>
    /// Alternates walking and running on random timers and eases the multiplier at 0.4 per second,
    /// so going from 1 to 1.15 takes 0.375 s.
    /// </summary>
    void UpdateRunning(float delta)
    {
        runTimer -= delta;
        if (runTimer <= 0f)
        {
            running = !running;
            Vector2 duration = running ? runDurationSeconds : runPauseSeconds;
            runTimer = Random.Range(duration.x, duration.y);
            PlayPerla(running ? "Perla_run" : "Perla_walk");
        }
        travelSpeedMultiplier = Mathf.MoveTowards(travelSpeedMultiplier,
            running ? runSpeedMultiplier : 1f, delta * 0.4f);
    }

    void MoveAnimals(float delta)
    {
        // Animals begin their own movement only within 2 units above the view, so they do not
        // drift before they can be seen.
        foreach (Obstacle obstacle in obstacles)
            if (obstacle.ExtraSpeed > 0f && obstacle.Root.transform.position.y <= viewTop + 2f)
                obstacle.Root.transform.position += Vector3.down * (obstacle.ExtraSpeed * delta);
    }

    /// <summary>
    /// Freezes play and input, starts 1.5 s of invulnerability, takes a life and shakes the player
    /// for 0.5 s. On the last life it waits out the invulnerability before dying; otherwise it
    /// resumes with about 1 s of blinking protection left.
    /// </summary>
    IEnumerator HitObstacle()
    {
        reacting = true;
        SetInput(false);
        invulnerability = 1.5f;
        // Hides the player at once; UpdateHitBlink then takes over visibility.
        SetPerlaVisible(false);
        if (badFXClip != null) badFXClip.Play();
        int lives = lifeHUD.decreaseLifes();
        SpawnPoof();
        PlayPerla("Perla_idle");
        Tween shake = DOVirtual.Float(0f, 1f, 0.5f, progress =>
        {
            // Three full swings with amplitude falling from 12 degrees to 0; at progress 0.25 this
            // is sin(1.5π) × 0.75 × 12 = -9 degrees.
            hitTilt = Mathf.Sin(progress * Mathf.PI * 6f) * (1f - progress) *
                      12f;
        }).SetTarget(this);
        while (shake.IsActive() && !shake.IsComplete()) yield return null;
        hitTilt = 0f;
        if (lives <= 0)
        {
            playing = false;
            while (invulnerability > 0f) yield return null;
            die(0);
        }
        else
        {
            // Refreshes every stored center so the first swept test after resuming does not span
            // the paused time or the skipped entries.
            foreach (var o in obstacles) o.PreviousCenter = o.Collider.bounds.center;
            reacting = false;
            PlayPerla(running ? "Perla_run" : "Perla_walk");
            SetInput(true);
        }
    }

    /// <summary>
    /// Spawns the effect at the player's collider center, on the player's sorting layer at order
    /// 100 so it draws above the player.
    /// </summary>
    void SpawnPoof()
    {
        ParticleSystemCleaner poof = Instantiate(poofEffectPrefab,
            playerCollider.bounds.center, poofEffectPrefab.transform.rotation, transform);
        foreach (ParticleSystemRenderer renderer in poof.GetComponentsInChildren<ParticleSystemRenderer>(true))
        {
            renderer.sortingLayerID = perlaSprites[0].sortingLayerID;
            renderer.sortingOrder = 100;
        }
        poof.attachedParticleSystem.Play(true);
    }

    /// <summary>
    /// Toggles visibility every 0.12 s: at 1.3 s left, floor(10.8) = 10 is even, so the player is
    /// hidden; at 1.1 s, 9 is odd, so it is shown; at 0 it is always shown.
    /// </summary>
    void UpdateHitBlink(float delta)
    {
        if (invulnerability <= 0f) return;
        invulnerability = Mathf.Max(0f, invulnerability - delta);
        SetPerlaVisible(invulnerability <= 0f ||
                        Mathf.FloorToInt(invulnerability / 0.12f) % 2 != 0);
    }

    void SetPerlaVisible(bool visible)
    {
        if (perlaSprites == null) return;
        for (int i = 0; i < perlaSprites.Length; i++)
            if (perlaSprites[i] != null)
                perlaSprites[i].forceRenderingOff = !visible || originalRenderingOff[i];
    }

    /// <summary>
    /// Sets up the snow entirely in code: a box spanning the view width, 0.4 above the top,
    /// emitting 85 per second for 2.5 s with bursts removed, falling 3.2 units per second for 4 s.
    /// The success result is reported after 3.5 s.
    /// </summary>
    IEnumerator Finish()
    {
        playing = false;
        SetInput(false);
        PlayPerla("Perla_idle");
        if (goodFXClip != null) goodFXClip.Play();
        Instantiate(goodEffectPrefab, playerPosition,
            goodEffectPrefab.transform.rotation, transform);
        ParticleSystem snow = Instantiate(finishSnowPrefab,
            new Vector3((viewLeft + viewRight) * 0.5f, viewTop + 0.4f, playerPosition.z),
            Quaternion.identity, transform);
        // Stopped and cleared first because Unity does not allow the main module's duration to be
        // changed while the system is playing.
        snow.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = snow.main;
        main.loop = false; main.duration = 2.5f;
        main.startLifetime = 4f;
        main.startSpeed = 0f; main.gravityModifier = 0f;
        main.startSize = new ParticleSystem.MinMaxCurve(0.12f, 0.28f);
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 450;
        var emission = snow.emission; emission.enabled = true;
        emission.SetBursts(new ParticleSystem.Burst[0]);
        emission.rateOverTime = 85f;
        var shape = snow.shape; shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Box;
        shape.scale = new Vector3(viewRight - viewLeft, 0.2f, 0.1f);
        var velocity = snow.velocityOverLifetime; velocity.enabled = true;
        velocity.space = ParticleSystemSimulationSpace.World;
        velocity.x = new ParticleSystem.MinMaxCurve(-0.2f, 0.2f);
        velocity.y = new ParticleSystem.MinMaxCurve(-3.2f, -3.2f);
        velocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);
        ParticleSystemRenderer snowRenderer = snow.GetComponent<ParticleSystemRenderer>();
        snowRenderer.renderMode = ParticleSystemRenderMode.Billboard;
        snowRenderer.alignment = ParticleSystemRenderSpace.View;
        snowRenderer.sortingLayerID = lifeHUD.hearts[0].sortingLayerID;
        snowRenderer.sortingOrder = 30;
        snow.Play(true);
        yield return new WaitForSeconds(3.5f);
        die(1);
    }

    /// <summary>
    /// WriteDefaultValues undoes properties left by the previous state, and Update(0) applies the
    /// new state's first frame immediately. Speed is reset to 1 here, but the next Update sets it
    /// again from travel speed.
    /// </summary>
    void PlayPerla(string state)
    {
        perlaAnimator.WriteDefaultValues();
        perlaAnimator.speed = 1f;
        perlaAnimator.Play(state, 0, 0f);
        perlaAnimator.Update(0f);
        perlaAnimator.transform.SetPositionAndRotation(playerPosition, playerRotation);
    }

    /// <summary>
    /// Runs after animation, so the stored pose plus the hit tilt and the original scale override
    /// the animator. The blink countdown runs here because Update is halted during reactions and
    /// after play ends.
    /// </summary>
    void LateUpdate()
    {
        if (!initialized) return;
        perlaAnimator.transform.SetPositionAndRotation(
            playerPosition, playerRotation * Quaternion.Euler(0f, 0f, hitTilt));
        perlaAnimator.transform.localScale = playerScale;
        UpdateHitBlink(Time.deltaTime);
    }

    /// <summary>
    /// Every toggle also clears held and tap state and returns the arrows to full size.
    /// </summary>
    void SetInput(bool enabled)
    {
        canClick = enabled && !gameIsDead;
        heldDirection = tapDirection = 0;
        tapRemaining = 0f;
        for (int index = 0; index < arrows.Length; index++)
        {
            arrowEvents[index].canProces = canClick && arrows[index].activeInHierarchy;
            AnimateArrow(index, false);
        }
    }

    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            // Mouse-Up may never arrive after losing focus.
            heldDirection = tapDirection = 0;
            tapRemaining = 0f;
        }
    }

    /// <summary>
    /// Requires exactly 3 distinct background parts that are direct children of the background, 4
    /// stone variants, 3 obstacle samples, an orthographic camera, and the three player states on
    /// animator layer 0, along with consistent ranges. Any failure logs the single error message.
    /// </summary>
    bool ValidateSetup()
    {
        bool valid = lifeHUD != null && lifeHUD.hearts != null && lifeHUD.hearts.Length > 0 &&
                     perlaAnimator != null && perlaAnimator.runtimeAnimatorController != null &&
                     perlaAnimator.GetComponent<Collider2D>() != null &&
                     background != null && backgroundParts != null && backgroundParts.Length == 3 &&
                     backgroundBlendShader != null &&
                     gameCamera != null && gameCamera.orthographic &&
                     arrowButtonPrefab != null && arrowButtonPrefab.GetComponent<SpriteRenderer>() != null &&
                     finishSnowPrefab != null && finishSnowPrefab.GetComponent<ParticleSystemRenderer>() != null &&
                     goodEffectPrefab != null && poofEffectPrefab != null &&
                     stonePrefab != null && stonePrefab.children != null && stonePrefab.children.Length == 4 &&
                     stonePrefab.CurrentChildIndex < 4 && stonePrefab.GetComponent<Collider2D>() != null &&
                     iepurePrefab != null && iepurePrefab.GetComponent<Collider2D>() != null &&
                     ariciPrefab != null && ariciPrefab.GetComponent<Collider2D>() != null &&
                     obstacleSamples != null && obstacleSamples.Length == 3 &&
                     scrollSpeed > 0f && steeringSpeed > 0f &&
                     backgroundRepeats >= 2 &&
                     animalSpeedRange.x >= 0f && animalSpeedRange.y >= animalSpeedRange.x &&
                     runSpeedMultiplier >= 1f && runSpeedMultiplier <= 1.5f &&
                     runPauseSeconds.x > 0f && runPauseSeconds.y >= runPauseSeconds.x &&
                     runDurationSeconds.x > 0f && runDurationSeconds.y >= runDurationSeconds.x;
        if (valid)
        {
            foreach (SpriteRenderer heart in lifeHUD.hearts) valid &= heart != null;
            HashSet<GameObject> repeatedParts = new HashSet<GameObject>();
            foreach (GameObject part in backgroundParts)
                valid &= part != null && repeatedParts.Add(part) &&
                         part.transform.parent == background.transform &&
                         part.GetComponent<SpriteRenderer>() != null &&
                         part.GetComponent<SpriteRenderer>().sprite != null;
            foreach (GameObject stone in stonePrefab.children) valid &= stone != null;
            foreach (GameObject animal in obstacleSamples)
                valid &= animal != null && animal != perlaAnimator.gameObject;
            foreach (string state in new string[] { "Perla_idle",
                     "Perla_walk", "Perla_run" })
                valid &= perlaAnimator.HasState(0, Animator.StringToHash(state));
        }
        if (!valid)
            Debug.LogError("cap1game4: verifică referințele din SCRIPT (Perla, fundal, 3 bucăți, obstacole, cameră, săgeată, ninsoare).", this);
        return valid;
    }

    /// <summary>
    /// Stops coroutines and this object's tweens, shows the player again and restores mouse
    /// capture. Because `initialized` is cleared and Start runs only once, re-enabling the
    /// component does not restart the game.
    /// </summary>
    void OnDisable()
    {
        initialized = playing = canClick = false;
        running = false;
        travelSpeedMultiplier = 1f;
        heldDirection = tapDirection = 0;
        StopAllCoroutines();
        DG.Tweening.DOTween.Kill(this, false);
        invulnerability = 0f;
        SetPerlaVisible(true);
        if (mouseProcessor != null) mouseProcessor.captureMouseMouveEvents = oldMouseCapture;
        foreach (MouseEventSystem arrowEvent in arrowEvents)
            if (arrowEvent != null) arrowEvent.canProces = false;
    }

    /// <summary>
    /// Unsubscribes from the arrows and destroys the blend materials created at runtime.
    /// </summary>
    void OnDestroy()
    {
        foreach (MouseEventSystem arrowEvent in arrowEvents)
            if (arrowEvent != null) arrowEvent.MouseEvent -= ArrowInput;
        foreach (Material material in backgroundBlendMaterials)
            if (material != null) Destroy(material);
    }
}
