/*
 * Runs a grid game in which the player moves a rabbit to follow spoken instructions and then digs
 * out a carrot. Start validates the scene references, registers sounds, buttons and grid cells,
 * and builds the rabbit rig, hole mask and step history panel. It then calls DoStart, which builds
 * the rounds from Cap3Game4Routes and chains coroutines: BeginRound, SpeakInstruction, player
 * steps, CheckInstruction, DigCarrot, ExitRound and then the next round. Input handlers and
 * coroutines share canClick, waitingForDig, selectedDirections and currentCell, and SetControls
 * re-derives which buttons and cells accept clicks from that state.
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
using UnityEngine.UI;

/// <summary>
/// Copilul ghidează iepurașul pe grilă după instrucțiuni ascultate (1, 2 sau 3 pași într-o direcție),
/// iar la finalul traseului iepurașul sapă după morcov. Fiecare traseu greșit confirmat scade o viață.
/// </summary>
public class Cap3Game4Script : MainGameScript
{
    public LifeHUD lifeHUD;
    public AudioClip goodFX, badFX, moveFX, clickFX, sapatFX;
    public ParticleSystemCleaner goodEffectPrefab, morcovDispareEffectPrefab;
    public int ture = 3;
    [Header("Indicații (opționale până sunt gata vocile)")]
    public AudioClip[] stepVoiceFX = new AudioClip[3];
    /// <summary>
    /// Indexed by direction: 0 right, 1 left, 2 up, 3 down, matching rabbitViews and walkStates.
    /// </summary>
    public AudioClip[] directionVoiceFX = new AudioClip[4];
    public Vector3 historyPanelAnchorPosition = new Vector3(6.56f, -4.53f, 0f);
    public Vector2 historyPanelOffset = new Vector2(0f, 1.25f);
    public Animator rabbitFront, rabbitLeft, rabbitRight, rabbitBack;
    public GameObject[] groapaElements;
    public GameObject relistenButton, okButton, okButtonVerde, reloadButton;
    public GameObject[] arrows, grids, gridLights;
    /// <summary>
    /// Each effect must be a child of the arrow at the same index; ValidateSetup enforces this.
    /// </summary>
    [SerializeField] private GameObject[] arrowClickEffects;
    public Sprite historyArrowSprite;
    [Min(0.1f)] public float stepDuration = 0.38f;
    [Min(0.1f)] public float simulatedVoiceDuration = 0.65f;
    /// <summary>
    /// waitingForDig is true only after the last instruction of a round is correct; digConfirmed is
    /// the flag CheckInstruction polls to continue into DigCarrot.
    /// </summary>
    private bool canClick, waitingForDig, digConfirmed;
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, moveFXClip, clickFXClip, sapatFXClip;
    private MouseEventSystem[] gridEvents;
    /// <summary>
    /// Parallel lists filled by RegisterButton in registration order, giving fixed indices: 0 green
    /// OK, 1 relisten, 2 to 5 arrows, 6 dig OK, 7 reload. SetControls, PulseButton and OnDestroy
    /// rely on this order.
    /// </summary>
    private readonly List<MouseEventSystem> buttonEvents = new();
    private readonly List<SpriteRenderer[]> buttonRenderers = new();
    /// <summary>
    /// Original renderer colors, kept so dimming disabled buttons never compounds.
    /// </summary>
    private readonly List<Color[]> buttonColors = new();
    private readonly List<Vector3> buttonScales = new();
    private Animator[] rabbitViews;
    private RabbitPose[] rabbitPoses;
    private SoundClip[] stepVoices, directionVoices;
    /// <summary>
    /// World positions of the cells captured in Start, so the intro bounce always returns cells to
    /// their true place.
    /// </summary>
    private Vector3[] gridPositions;
    private Transform movementRoot, holeRoot;
    private Vector3 holeOffset, carrotPosition, carrotScale;
    private SpriteRenderer carrot;
    private Color carrotColor;
    private SpriteMask carrotMask;
    private Sprite maskSprite;
    private Texture2D maskTexture;
    private GameObject historyPanel;
    private readonly Image[] historyIcons = new Image[3];
    private Cap3Game4Routes.Route[] routes;
    /// <summary>
    /// Directions chosen for the current instruction, at most three; cleared by ClearHistory.
    /// </summary>
    private readonly List<int> selectedDirections = new(3);
    /// <summary>
    /// Cells lit during the current attempt that were dark before it, so a wrong answer or reload
    /// can turn off exactly those.
    /// </summary>
    private readonly HashSet<int> pendingGridLights = new();
    /// <summary>
    /// instructionStartCell is where the current instruction began; ReturnToInstructionStart snaps
    /// back to it.
    /// </summary>
    private int roundIndex, instructionIndex, currentCell, instructionStartCell;
    private float digDuration;
    /// <summary>
    /// Same order as rabbitViews, so a direction indexes both arrays.
    /// </summary>
    private readonly string[] walkStates = {"Rabbit_left_walk", "Rabbit_left_walk", "Rabbit_back_walk", "Rabbit_front_walk"};

    private void Start()
    {
        // On invalid references nothing is registered and the game does not start; OnDestroy is
        // guarded for this case.
        if (!ValidateSetup()) return;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = RegisterSound(goodFX, "SFX");
        badFXClip = RegisterSound(badFX, "SFX");
        moveFXClip = RegisterSound(moveFX, "SFX");
        clickFXClip = RegisterSound(clickFX, "SFX");
        sapatFXClip = RegisterSound(sapatFX, "SFX");
        stepVoices = RegisterVoices(stepVoiceFX, 3);
        directionVoices = RegisterVoices(directionVoiceFX, 4);

        // Every grid cell gets a collider and a MouseEventSystem routed to GridClicked.
        gridPositions = new Vector3[grids.Length];
        gridEvents = new MouseEventSystem[grids.Length];
        for (int i = 0; i < grids.Length; i++)
        {
            gridPositions[i] = grids[i].transform.position;
            if (grids[i].GetComponent<Collider2D>() == null)
            {
                // A missing collider is replaced by a box sized and centred on the cell's sprite
                // bounds.
                Bounds bounds = grids[i].GetComponent<SpriteRenderer>().sprite.bounds;
                var collider = grids[i].AddComponent<BoxCollider2D>();
                collider.size = bounds.size; collider.offset = bounds.center;
            }
            gridEvents[i] = grids[i].GetOrAddComponent<MouseEventSystem>();
            gridEvents[i].hasDoubleClick = false;
            gridEvents[i].MouseEvent += GridClicked;
        }

        // Order fixes direction indices: 0 right, 1 left, 2 up, 3 down.
        rabbitViews = new[] { rabbitRight, rabbitLeft, rabbitBack, rabbitFront };
        rabbitPoses = new RabbitPose[rabbitViews.Length];
        // All four rabbit views are reparented under one root while keeping their world positions,
        // so moving this root moves whichever view is visible.
        movementRoot = new GameObject("Deplasare iepuraș").transform;
        movementRoot.SetParent(transform, false);
        movementRoot.position = gridPositions[0];
        for (int i = 0; i < rabbitViews.Length; i++)
        {
            Animator view = rabbitViews[i];
            view.transform.SetParent(movementRoot, true);
            // The pose is captured before the animators are disabled, so Restore can later return
            // each view to this idle layout.
            rabbitPoses[i] = new RabbitPose(view);
            view.enabled = false; view.gameObject.SetActive(false);
        }

        holeRoot = groapaElements[0].transform.parent;
        // The hole's offset from cell 0 is stored so it can be placed at any cell with the same
        // relative offset.
        holeOffset = holeRoot.position - gridPositions[0];
        carrot = groapaElements[4].GetComponent<SpriteRenderer>();
        carrotPosition = carrot.transform.localPosition;
        carrotScale = carrot.transform.localScale; carrotColor = carrot.color;
        // Falls back to 0.675 s when the controller has no clip with that name.
        digDuration = ClipLength(rabbitFront, "Rabbit_front_dig", 0.675f);
        CreateCarrotMask();
        CreateHistoryPanel();

        // Registration order sets the button indices used by SetControls, PulseButton and
        // OnDestroy.
        RegisterButton(okButtonVerde).MouseEvent += OkButtonClicked;
        RegisterButton(relistenButton).MouseEvent += RelistenButtonClicked;
        for (int i = 0; i < arrows.Length; i++)
        {
            RegisterButton(arrows[i]).MouseEvent += ArrowClicked;
            arrowClickEffects[i].SetActive(false);
        }
        RegisterButton(okButton).MouseEvent += DigButtonClicked;
        RegisterButton(reloadButton).MouseEvent += ReloadButtonClicked;

        DoStart();
    }

    private void DoStart()
    {
        // The route generator gets its own seed drawn from Unity's Random, and the round count is
        // at least 1.
        routes = Cap3Game4Routes.Build(new System.Random(Random.Range(0, int.MaxValue)), Mathf.Max(1, ture));
        StartCoroutine(BeginRound());
    }

    private void OkButtonClicked(GameObject target, MouseEventType type)
    {
        // Confirms the current instruction only when at least one step has been taken and the game
        // is not waiting for the dig.
        if (type == MouseEventType.DOWN && canClick && !gameIsDead && !waitingForDig && selectedDirections.Count > 0)
        {
            SetControls(false); PulseButton(0); Play(clickFXClip); StartCoroutine(CheckInstruction());
        }
    }

    private void DigButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.DOWN && canClick && !gameIsDead && waitingForDig)
        {
            // This only sets the flag; the waiting loop in CheckInstruction continues the round.
            SetControls(false); PulseButton(6); Play(clickFXClip); digConfirmed = true;
        }
    }

    private void RelistenButtonClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.DOWN && canClick && !gameIsDead && !waitingForDig)
        {
            SetControls(false); PulseButton(1); Play(clickFXClip); StartCoroutine(SpeakInstruction());
        }
    }

    private void ArrowClicked(GameObject target, MouseEventType type)
    {
        if (type == MouseEventType.DOWN && canClick && !gameIsDead && !waitingForDig && selectedDirections.Count < 3)
        {
            // The arrow's index in arrows is its direction, and TryStep rejects moves that would
            // leave the grid.
            int direction = System.Array.IndexOf(arrows, target);
            if (!Cap3Game4Routes.TryStep(currentCell, direction, out _)) return;
            // Controls stay off until PlayerStep finishes the walk, so a second click cannot start
            // a step in the middle of a move.
            SetControls(false); PulseButton(2 + direction);
            StartCoroutine(ShowArrowClick(direction));
            Play(clickFXClip);
            StartCoroutine(PlayerStep(direction));
        }
    }

    private IEnumerator ShowArrowClick(int direction)
    {
        arrowClickEffects[direction].SetActive(true);
        yield return new WaitForSeconds(0.2f);
        arrowClickEffects[direction].SetActive(false);
    }

    private void GridClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick || gameIsDead || waitingForDig) return;
        int cell = System.Array.IndexOf(grids, target);
        // A click on an adjacent cell is converted to a direction and handled exactly like the
        // matching arrow, so both inputs share the same rules. Non-adjacent cells are ignored.
        if (Cap3Game4Routes.TryDirection(currentCell, cell, out int direction)) ArrowClicked(arrows[direction], type);
    }

    private void ReloadButtonClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick || gameIsDead || waitingForDig || selectedDirections.Count == 0) return;
        SetControls(false); PulseButton(7); Play(clickFXClip); StartCoroutine(ResetCurrentMovement());
    }

    private IEnumerator ResetCurrentMovement()
    {
        // Turns off the cells lit in this attempt, walks the rabbit back, and only then re-enables
        // input.
        ResetBadGridLights(); yield return ReturnToInstructionStart(); SetControls(true);
    }

    private IEnumerator ReturnToInstructionStart()
    {
        // Replays the chosen steps in reverse with opposite directions and without lighting cells.
        // For example, right, right, up is undone as down, left, left.
        for (int i = selectedDirections.Count - 1; i >= 0; i--)
            yield return WalkStep(Cap3Game4Routes.Opposite(selectedDirections[i]), false);
        // Snaps to the start cell and its exact position, so the rabbit ends there even if a
        // reverse step was refused.
        currentCell = instructionStartCell;
        movementRoot.position = gridPositions[instructionStartCell]; ShowRabbit(3, false); ClearHistory();
    }

    private IEnumerator BeginRound()
    {
        waitingForDig = false; digConfirmed = false;
        // Resets the round's state and visuals before the intro, with controls off so nothing can
        // be clicked during it.
        okButtonVerde.SetActive(true); okButton.SetActive(false); SetControls(false); SetGridLight(-1); ClearHistory(); ResetHole();
        foreach (Animator view in rabbitViews) view.gameObject.SetActive(false);
        Sequence intro = DOTween.Sequence().SetTarget(this);
        for (int i = 0; i < grids.Length; i++)
        {
            // The delay grows with row plus column, so cells bounce in a diagonal wave. The cell
            // at row 1, column 2 starts 3 × 0.09 = 0.27 s after cell 0 and lands 1 s after it
            // starts.
            float delay = ((i % Cap3Game4Routes.Columns) + (i / Cap3Game4Routes.Columns)) * 0.09f;
            intro.Insert(delay, grids[i].transform.DOMoveY(gridPositions[i].y + 1.2f, 0.45f).SetEase(Ease.InOutSine));
            intro.Insert(delay + 0.45f, grids[i].transform.DOMoveY(gridPositions[i].y, 0.55f).SetEase(Ease.InOutSine));
        }
        yield return Await(intro);
        currentCell = routes[roundIndex].Start; instructionIndex = 0;
        Vector3 start = gridPositions[currentCell];
        // The rabbit starts 3.5 units left of cell 0 on the start cell's row and walks in at 7
        // units per second.
        movementRoot.position = new Vector3(gridPositions[0].x - 3.5f, start.y, start.z);
        float duration = Vector3.Distance(movementRoot.position, start) / 7f;
        ShowRabbit(0, true);
        yield return AwaitMovementWithSteps(movementRoot.DOMove(start, duration).SetEase(Ease.Linear).SetTarget(this), rabbitRight);
        // Faces front and idle at the start cell, records it as the instruction start, then plays
        // the first instruction.
        ShowRabbit(3, false); instructionStartCell = currentCell;
        yield return SpeakInstruction();
    }

    private IEnumerator PlayerStep(int direction)
    {
        // The step is recorded and shown in the history before the walk, so the icon appears as
        // the move begins.
        selectedDirections.Add(direction); ShowHistory();
        yield return WalkStep(direction);
        SetControls(true);
    }

    private IEnumerator WalkStep(int direction, bool lightGrid = true)
    {
        // An invalid step ends without moving and leaves currentCell unchanged.
        if (!Cap3Game4Routes.TryStep(currentCell, direction, out int next)) yield break;
        ShowRabbit(direction, true);
        yield return AwaitMovementWithSteps(
            movementRoot.DOMove(gridPositions[next], stepDuration).SetEase(Ease.Linear).SetTarget(this),
            rabbitViews[direction], direction == 3 ? 0f : 0.25f);
        // currentCell changes only after the tween ends, so the rabbit's cell and position agree
        // when input returns.
        currentCell = next;
        if (lightGrid) SetGridLight(currentCell);
        ShowRabbit(direction, false);
    }

    private void SetGridLight(int cell)
    {
        // A non-negative cell lights that cell and records it as new if it was dark; -1 turns
        // every light off and forgets the pending set.
        if (cell >= 0)
        {
            if (!gridLights[cell].activeSelf) pendingGridLights.Add(cell);
            gridLights[cell].SetActive(true);
            return;
        }
        foreach (GameObject light in gridLights) light.SetActive(false);
        pendingGridLights.Clear();
    }

    private void ResetBadGridLights()
    {
        foreach (int cell in pendingGridLights) gridLights[cell].SetActive(false);
        pendingGridLights.Clear();
    }

    /// <summary>
    /// A wrong answer costs a life and restarts the same instruction. A right answer moves on to
    /// the next instruction or, after the last, to the dig and the next round.
    /// </summary>
    private IEnumerator CheckInstruction()
    {
        if (!Cap3Game4Routes.IsCorrect(routes[roundIndex].Instructions[instructionIndex], selectedDirections))
        {
            // Only cells first lit in this attempt are turned off; the hole is shown briefly at
            // the cell where the wrong path ended.
            Play(badFXClip); ResetBadGridLights();
            int lifes = lifeHUD.decreaseLifes();
            holeRoot.position = gridPositions[currentCell] + holeOffset;
            if (groapaElements.Length > 5 && groapaElements[5] != null) groapaElements[5].SetActive(true);
            yield return new WaitForSeconds(0.4f);
            if (groapaElements.Length > 5 && groapaElements[5] != null) groapaElements[5].SetActive(false);
            yield return ReturnToInstructionStart();
            // The life check comes after the rabbit walks back, so the reversal plays before
            // die(0) ends the game.
            if (lifes <= 0) { die(0); yield break; }
            yield return SpeakInstruction();
            yield break;
        }
        // The lit cells of a correct path are no longer pending, so a later reset will not turn
        // them off.
        pendingGridLights.Clear();
        Play(goodFXClip); SpawnEffect(goodEffectPrefab, movementRoot.position + Vector3.up * 0.3f);
        yield return new WaitForSeconds(0.4f);
        ClearHistory();
        instructionIndex++;
        if (instructionIndex < routes[roundIndex].Instructions.Count)
        {
            // The next instruction starts from where this one ended, with all cells dark.
            instructionStartCell = currentCell; SetGridLight(-1); yield return SpeakInstruction(); yield break;
        }
        // Only the dig button stays active (see SetControls), and the coroutine polls each frame
        // until it is pressed or the game dies.
        waitingForDig = true; okButtonVerde.SetActive(false); okButton.SetActive(true);
        SetControls(true);
        while (!digConfirmed && !gameIsDead) yield return null;
        if (gameIsDead) yield break;
        waitingForDig = false;
        yield return DigCarrot(); yield return ExitRound();
        roundIndex++;
        // After the last route, die(1) ends the game instead of starting another round.
        if (roundIndex >= routes.Length) { die(1); yield break; }
        yield return BeginRound();
    }

    private IEnumerator ExitRound()
    {
        SetControls(false); SetGridLight(-1);
        // The rabbit leaves to the left at 9 units per second, to the same x where it entered.
        Vector3 exit = movementRoot.position; exit.x = gridPositions[0].x - 3.5f;
        float duration = Vector3.Distance(movementRoot.position, exit) / 9f;
        ShowRabbit(1, true);
        float firstCellDistance = Vector3.Distance(gridPositions[0], gridPositions[1]);
        // The speed is set so one walk loop covers the distance between cells 0 and 1 at 9 units
        // per second. For a 1 s clip and a 1.5 unit gap, speed is 6, one loop every 1/6 s,
        // covering 1.5 units.
        rabbitLeft.speed = ClipLength(rabbitLeft, walkStates[1], 1f) * 9f / Mathf.Max(0.1f, firstCellDistance);
        yield return AwaitMovementWithSteps(movementRoot.DOMove(exit, duration).SetEase(Ease.Linear).SetTarget(this), rabbitLeft);
        rabbitLeft.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits for the tween and plays moveFX twice per animation loop. With phase 0.25,
    /// normalizedTime 0 gives step -1 (silent), 0.3 gives step 0 (sound), 0.75 gives step 1 and
    /// 1.25 gives step 2.
    /// </summary>
    private IEnumerator AwaitMovementWithSteps(Tween tween, Animator view, float firstStepPhase = 0.25f)
    {
        int lastStep = -1;
        // Ends when the tween completes or is killed, for example by DOTween.Kill(this) in
        // OnDisable.
        while (tween != null && tween.IsActive() && !tween.IsComplete())
        {
            if (view != null && view.isActiveAndEnabled)
            {
                int step = Mathf.FloorToInt((view.GetCurrentAnimatorStateInfo(0).normalizedTime - firstStepPhase) * 2f);
                if (step > lastStep) { Play(moveFXClip); lastStep = step; }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Controls are off for the whole instruction and re-enabled at the end, so the player cannot
    /// act while it is spoken.
    /// </summary>
    private IEnumerator SpeakInstruction()
    {
        SetControls(false);
        Cap3Game4Routes.Instruction instruction = routes[roundIndex].Instructions[instructionIndex];
        string[] steps = { "un pas", "doi pași", "trei pași" };
        string[] directions = { "la dreapta", "la stânga", "în sus", "în jos" };
        // Steps must be 1 to 3 and Direction 0 to 3, or these array lookups throw.
        Debug.Log("cerinta: " + steps[instruction.Steps - 1] + " " + directions[instruction.Direction]);
        SoundClip stepVoice = stepVoices[instruction.Steps - 1];
        Play(stepVoice);
        float stepVoiceDuration = stepVoice != null ? stepVoice.Length : simulatedVoiceDuration;
        // The step voice is split into one pulse per step. A 0.9 s clip with 3 steps gives 0.3 s
        // pulses, each one enlarging the matching history icon if that step went in the asked
        // direction.
        float pulseTime = stepVoiceDuration / instruction.Steps;
        for (int i = 0; i < instruction.Steps; i++)
        {
            if (i < selectedDirections.Count && selectedDirections[i] == instruction.Direction) HighlightHistory(i, pulseTime);
            yield return new WaitForSeconds(pulseTime);
        }
        SoundClip directionVoice = directionVoices[instruction.Direction];
        Play(directionVoice);
        float directionVoiceDuration = directionVoice != null ? directionVoice.Length : simulatedVoiceDuration;
        // During the direction voice, every history icon that matches the asked direction is
        // highlighted for the whole clip.
        for (int i = 0; i < selectedDirections.Count; i++)
            if (selectedDirections[i] == instruction.Direction) HighlightHistory(i, directionVoiceDuration);
        yield return new WaitForSeconds(directionVoiceDuration);
        SetControls(true);
    }

    private IEnumerator DigCarrot()
    {
        SetControls(false);
        // The hole moves to the rabbit's final cell and the rabbit faces front before digging.
        holeRoot.position = gridPositions[currentCell] + holeOffset; ShowRabbit(3, false);
        yield return DigOnce();
        groapaElements[1].SetActive(true); carrot.gameObject.SetActive(true);
        // Bounds are read after the carrot is activated.
        Bounds bounds = carrot.bounds;
        // With the mask centred 2 units above this line and 4 units tall, its bottom edge sits on
        // it, so, with an unscaled hole root, only the top 30% of the carrot shows.
        float leavesAreaDepth = bounds.max.y - bounds.size.y * 0.3f;
        carrotMask.transform.position = new Vector3(bounds.center.x, leavesAreaDepth + 2f, bounds.center.z);
        carrotMask.transform.localScale = new Vector3(3f, 4f, 1f);
        // Only the part of the carrot inside the mask is drawn, which hides the carrot below the
        // masked area.
        carrot.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        carrotMask.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        yield return DigOnce();
        groapaElements[1].SetActive(false); groapaElements[3].SetActive(true); groapaElements[0].SetActive(true);
        ShowRabbit(3, false);
        // The carrot rises by its own height plus 0.25, so it comes fully out of the masked area.
        float extraMovement = bounds.size.y + 0.25f;
        yield return Await(carrot.transform.DOMoveY(carrot.transform.position.y + extraMovement, 0.65f).SetEase(Ease.OutCubic).SetTarget(this));
        // The mask is removed before the shrink and fade, so the whole carrot is visible as it
        // disappears.
        carrotMask.gameObject.SetActive(false); carrot.maskInteraction = SpriteMaskInteraction.None;
        SpawnEffect(morcovDispareEffectPrefab, carrot.bounds.center);
        Sequence disappear = DOTween.Sequence().SetTarget(this);
        disappear.Join(carrot.transform.DOScale(Vector3.zero, 1f).SetEase(Ease.InBack));
        disappear.Join(carrot.DOFade(0f, 1f));
        yield return Await(disappear);
        carrot.gameObject.SetActive(false);
    }

    private IEnumerator DigOnce()
    {
        rabbitFront.enabled = true;
        // The dig clip restarts from its first frame, and Update(0) applies that pose at once.
        rabbitFront.speed = 1f; rabbitFront.Play("Rabbit_front_dig", 0, 0f); rabbitFront.Update(0f);
        Play(sapatFXClip);
        yield return new WaitForSeconds(digDuration);
        // Speed 0 freezes the animator on the end of the dig instead of looping.
        rabbitFront.speed = 0f;
    }

    private void ShowRabbit(int direction, bool walking)
    {
        // Exactly one view is active. A walking view plays its walk clip; an idle view has its
        // animator off and is restored to the pose captured in Start.
        for (int i = 0; i < rabbitViews.Length; i++) rabbitViews[i].gameObject.SetActive(i == direction);
        Animator view = rabbitViews[direction];
        view.enabled = walking;
        if (walking)
        {
            // One loop of the walk clip lasts one step. A 0.76 s clip with stepDuration 0.38 gives
            // speed 2.
            view.speed = ClipLength(view, walkStates[direction], 1f) / stepDuration;
            view.Play(walkStates[direction], 0, 0f); view.Update(0f);
        }
        else rabbitPoses[direction].Restore();
    }

    /// <summary>
    /// Looks up a clip by name in the controller and returns the fallback when none matches.
    /// </summary>
    private static float ClipLength(Animator view, string name, float fallback)
    {
        foreach (AnimationClip clip in view.runtimeAnimatorController.animationClips)
            if (clip.name == name) return clip.length;
        return fallback;
    }

    /// <summary>
    /// Undoes what DigCarrot changes: hole elements, mask, and the carrot's position, scale and
    /// color.
    /// </summary>
    private void ResetHole()
    {
        foreach (GameObject element in groapaElements) if (element != null) element.SetActive(false);
        carrotMask.gameObject.SetActive(false); carrot.maskInteraction = SpriteMaskInteraction.None;
        carrot.transform.localPosition = carrotPosition; carrot.transform.localScale = carrotScale; carrot.color = carrotColor;
    }

    private void CreateCarrotMask()
    {
        // A 1×1 white sprite at 1 pixel per unit makes the mask exactly one unit square, so its
        // localScale is its size in units.
        maskTexture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        maskTexture.SetPixel(0, 0, Color.white); maskTexture.Apply();
        maskSprite = Sprite.Create(maskTexture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
        var maskObject = new GameObject("Mască frunze morcov");
        maskObject.transform.SetParent(holeRoot, false);
        carrotMask = maskObject.AddComponent<SpriteMask>(); carrotMask.sprite = maskSprite;
        // The custom range limits the mask to sorting orders just around the carrot's own, on the
        // carrot's sorting layer.
        carrotMask.isCustomRangeActive = true;
        carrotMask.backSortingLayerID = carrot.sortingLayerID;
        carrotMask.frontSortingLayerID = carrot.sortingLayerID;
        carrotMask.backSortingOrder = carrot.sortingOrder - 1;
        carrotMask.frontSortingOrder = carrot.sortingOrder + 1;
        maskObject.SetActive(false);
    }

    private void CreateHistoryPanel()
    {
        historyPanel = new GameObject("Chenar pași", typeof(RectTransform), typeof(Canvas));
        historyPanel.transform.SetParent(transform, false);
        // A world-space canvas at scale 0.01 turns the 420×68 size into 4.2×0.68 units.
        historyPanel.transform.position = historyPanelAnchorPosition + (Vector3)historyPanelOffset;
        historyPanel.transform.localScale = Vector3.one * 0.01f;
        ((RectTransform)historyPanel.transform).sizeDelta = new Vector2(420f, 68f);
        Canvas canvas = historyPanel.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        // Uses the relisten button's sorting layer, with a high order so the panel draws above it.
        canvas.sortingLayerID = relistenButton.GetComponentInChildren<SpriteRenderer>().sortingLayerID;
        canvas.sortingOrder = 100;
        Image panel = historyPanel.AddComponent<Image>();
        panel.color = new Color(0.95f, 0.98f, 1f, 0.8f); panel.raycastTarget = false;
        Outline outline = historyPanel.AddComponent<Outline>();
        outline.effectColor = new Color(0.25f, 0.4f, 0.45f, 0.9f);
        outline.effectDistance = new Vector2(2f, -2f);
        for (int i = 0; i < historyIcons.Length; i++)
        {
            GameObject iconObject = new GameObject("Pas " + (i + 1), typeof(RectTransform), typeof(Image));
            iconObject.transform.SetParent(historyPanel.transform, false);
            Image icon = iconObject.GetComponent<Image>();
            icon.sprite = historyArrowSprite;
            icon.preserveAspect = true; icon.raycastTarget = false;
            icon.rectTransform.sizeDelta = new Vector2(48f, 48f);
            // The three icons sit 100 canvas units apart, centred on the panel.
            icon.rectTransform.anchoredPosition = new Vector2((i - 1) * 100f, 0f);
            historyIcons[i] = icon; iconObject.SetActive(false);
        }
    }

    private void ShowHistory()
    {
        // Indexed by direction, so each history arrow is rotated to match the step it shows.
        float[] rotations = { 180f, 0f, -90f, 90f }; // rotația săgeții pentru fiecare direcție
        for (int i = 0; i < historyIcons.Length; i++)
        {
            // Shows one icon per chosen step and hides the rest.
            historyIcons[i].gameObject.SetActive(i < selectedDirections.Count);
            if (i < selectedDirections.Count)
                historyIcons[i].transform.localRotation = Quaternion.Euler(0f, 0f, rotations[selectedDirections[i]]);
        }
    }

    private void ClearHistory()
    {
        selectedDirections.Clear();
        foreach (Image icon in historyIcons)
        {
            // The scale is reset in case a highlight tween left the icon enlarged.
            icon.transform.localScale = Vector3.one; icon.gameObject.SetActive(false);
        }
    }

    private void HighlightHistory(int index, float duration)
    {
        // The icon grows to 1.25 over 40% of the duration and returns to 1 over the remaining 60%.
        Sequence emphasis = DOTween.Sequence().SetTarget(this);
        emphasis.Append(historyIcons[index].transform.DOScale(1.25f, duration * 0.4f).SetEase(Ease.OutSine));
        emphasis.Append(historyIcons[index].transform.DOScale(1f, duration * 0.6f).SetEase(Ease.InOutSine));
    }

    /// <summary>
    /// Records the button's event script, renderers, original colors and scale at the next index of
    /// the parallel lists.
    /// </summary>
    private MouseEventSystem RegisterButton(GameObject button)
    {
        MouseEventSystem script = button.GetOrAddComponent<MouseEventSystem>();
        buttonEvents.Add(script);
        SpriteRenderer[] renderers = button.GetComponentsInChildren<SpriteRenderer>(true);
        buttonRenderers.Add(renderers);
        Color[] colors = new Color[renderers.Length];
        for (int i = 0; i < colors.Length; i++) colors[i] = renderers[i].color;
        buttonColors.Add(colors); buttonScales.Add(button.transform.localScale);
        return script;
    }

    private void SetControls(bool ready)
    {
        canClick = ready && !gameIsDead;
        for (int i = 0; i < buttonEvents.Count; i++)
        {
            // While waiting for the dig only index 6 is enabled; otherwise everything except 6 is.
            // OK and reload also need at least one chosen step.
            bool enabled = canClick && (waitingForDig ? i == 6 : i < 6 || i == 7);
            if (i == 0 || i == 7) enabled &= selectedDirections.Count > 0;
            // Arrow i - 2 is enabled only while fewer than three steps are chosen and that move
            // stays on the grid.
            if (i >= 2 && i < 6) enabled &= selectedDirections.Count < 3 && Cap3Game4Routes.TryStep(currentCell, i - 2, out _);
            buttonEvents[i].canProces = enabled;
            for (int renderer = 0; renderer < buttonRenderers[i].Length; renderer++)
            {
                // Disabled buttons are drawn at 40% of their original alpha, always computed from
                // the stored color.
                Color color = buttonColors[i][renderer]; color.a *= enabled ? 1f : 0.4f;
                buttonRenderers[i][renderer].color = color;
            }
        }
        for (int i = 0; i < gridEvents.Length; i++)
            gridEvents[i].canProces = canClick && !waitingForDig && selectedDirections.Count < 3 && Cap3Game4Routes.TryDirection(currentCell, i, out _);
    }

    private void PulseButton(int index)
    {
        // Scales to 90% of the stored scale and back, so overlapping pulses end at the original
        // size.
        Transform target = buttonEvents[index].transform;
        Sequence pulse = DOTween.Sequence().SetTarget(this);
        pulse.Append(target.DOScale(buttonScales[index] * 0.9f, 0.08f));
        pulse.Append(target.DOScale(buttonScales[index], 0.12f).SetEase(Ease.OutBack));
    }

    private SoundClip RegisterSound(AudioClip clip, string layer)
    {
        // A missing clip gives null, which Play ignores, so unset sounds play nothing.
        return clip == null ? null : sManager.addSound(clip, layer);
    }

    private SoundClip[] RegisterVoices(AudioClip[] clips, int count)
    {
        // The result always has count slots; unset or missing clips leave null entries.
        SoundClip[] sounds = new SoundClip[count];
        for (int i = 0; i < count; i++)
        {
            if (clips != null && i < clips.Length) sounds[i] = RegisterSound(clips[i], "VOICE");
        }
        return sounds;
    }

    private static void Play(SoundClip clip)
    {
        if (clip != null) clip.Play();
    }

    private void SpawnEffect(ParticleSystemCleaner prefab, Vector3 position)
    {
        if (prefab != null) Instantiate(prefab, position, Quaternion.identity, transform);
    }

    private static IEnumerator Await(Tween tween)
    {
        while (tween != null && tween.IsActive() && !tween.IsComplete()) yield return null;
    }

    private bool ValidateSetup()
    {
        // The checks are chained so later checks only run when the earlier ones pass; on any
        // failure an error is logged and false is returned.
        bool valid = lifeHUD != null && lifeHUD.hearts != null && lifeHUD.hearts.Length > 0
            && rabbitFront != null && rabbitLeft != null && rabbitRight != null && rabbitBack != null
            && okButton != null && okButtonVerde != null && relistenButton != null && reloadButton != null
            && historyArrowSprite != null
            && grids != null && grids.Length == 30 && gridLights != null && gridLights.Length == grids.Length
            && arrows != null && arrows.Length == 4 && arrowClickEffects != null && arrowClickEffects.Length == 4
            && groapaElements != null && groapaElements.Length >= 5;
        if (valid)
        {
            foreach (SpriteRenderer life in lifeHUD.hearts) valid &= life != null;
            foreach (GameObject grid in grids) valid &= grid != null && grid.GetComponent<SpriteRenderer>() != null && grid.GetComponent<SpriteRenderer>().sprite != null;
            for (int i = 0; i < gridLights.Length; i++)
                valid &= gridLights[i] != null && grids[i] != null && gridLights[i].transform.parent == grids[i].transform;
            foreach (GameObject arrow in arrows) valid &= arrow != null && arrow.GetComponent<Collider2D>() != null;
            for (int i = 0; i < arrowClickEffects.Length; i++)
                valid &= arrowClickEffects[i] != null && arrows[i] != null && arrowClickEffects[i].transform.parent == arrows[i].transform;
            valid &= okButton.GetComponent<Collider2D>() != null && okButtonVerde.GetComponent<Collider2D>() != null
                && relistenButton.GetComponent<Collider2D>() != null && reloadButton.GetComponent<Collider2D>() != null;
            for (int i = 0; i < 5; i++) valid &= groapaElements[i] != null;
            valid &= rabbitFront.runtimeAnimatorController != null && rabbitLeft.runtimeAnimatorController != null
                && rabbitRight.runtimeAnimatorController != null && rabbitBack.runtimeAnimatorController != null;
            // The hole root and the carrot renderer are read in Start, so they are checked last.
            if (valid)
                valid = groapaElements[0].transform.parent != null && groapaElements[4].GetComponent<SpriteRenderer>() != null;
        }
        if (!valid) Debug.LogError("cap3game4: verifică referințele din SCRIPT (grid 5x6 și gridLights în aceeași ordine, 4 săgeți, iepurași, groapă și sprite-ul săgeții din chenar).", this);
        return valid;
    }

    private void OnDisable()
    {
        // Stops every coroutine and kills all tweens targeted at this object.
        canClick = false; StopAllCoroutines(); DOTween.Kill(this);
        if (gridEvents != null) foreach (MouseEventSystem item in gridEvents) if (item != null) item.canProces = false;
        if (arrowClickEffects != null) foreach (GameObject item in arrowClickEffects) if (item != null) item.SetActive(false);
    }

    private void OnDestroy()
    {
        // Handlers are removed by registration index, with null and count checks for a Start that
        // exited early.
        if (buttonEvents.Count >= 2)
        {
            if (buttonEvents[0] != null) buttonEvents[0].MouseEvent -= OkButtonClicked;
            if (buttonEvents[1] != null) buttonEvents[1].MouseEvent -= RelistenButtonClicked;
            for (int i = 2; i < Mathf.Min(6, buttonEvents.Count); i++) if (buttonEvents[i] != null) buttonEvents[i].MouseEvent -= ArrowClicked;
            if (buttonEvents.Count > 6 && buttonEvents[6] != null) buttonEvents[6].MouseEvent -= DigButtonClicked;
            if (buttonEvents.Count > 7 && buttonEvents[7] != null) buttonEvents[7].MouseEvent -= ReloadButtonClicked;
        }
        if (gridEvents != null) foreach (MouseEventSystem item in gridEvents) if (item != null) item.MouseEvent -= GridClicked;
        // The mask, sprite and texture created at runtime are destroyed here.
        if (carrotMask != null) Destroy(carrotMask.gameObject);
        if (maskSprite != null) Destroy(maskSprite);
        if (maskTexture != null) Destroy(maskTexture);
    }

    /// <summary>
    /// A snapshot of a rabbit view's local pose and active states, used to undo what the walk
    /// animation leaves behind when its animator is stopped.
    /// </summary>
    private sealed class RabbitPose
    {
        private readonly Transform[] parts;
        private readonly Vector3[] positions, scales;
        private readonly Quaternion[] rotations;
        private readonly bool[] active;

        internal RabbitPose(Animator view)
        {
            // Includes the view's own transform, at index 0.
            parts = view.GetComponentsInChildren<Transform>(true);
            positions = new Vector3[parts.Length]; scales = new Vector3[parts.Length];
            rotations = new Quaternion[parts.Length]; active = new bool[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                positions[i] = parts[i].localPosition; rotations[i] = parts[i].localRotation;
                scales[i] = parts[i].localScale; active[i] = parts[i].gameObject.activeSelf;
            }
        }

        internal void Restore()
        {
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i].localPosition = positions[i]; parts[i].localRotation = rotations[i]; parts[i].localScale = scales[i];
                // Index 0 is skipped so ShowRabbit's choice of which view is visible is not
                // overwritten.
                if (i > 0) parts[i].gameObject.SetActive(active[i]);
            }
        }
    }
}
