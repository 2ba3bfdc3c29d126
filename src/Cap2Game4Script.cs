/*
 * Runs a three-level grid maze: a spoon is steered with arrow buttons through corridors laid out
 * on a 9×5 grid of tiles, and reaching a level's goal object loads the next layout. Start checks
 * the inspector references, saves the scene state it will change, and builds shared runtime
 * objects. Start then calls DoStart, which rebuilds the passages and tiles for the current level
 * and moves the spoon in. Clicks and the FollowPassage coroutine share playerCell and the canClick
 * flag. FinishLevel either advances the level or, after the third, stirs the soup and calls die.
 * OnDestroy tears down what was created and restores the saved state.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

/// <summary>
/// The level index, the passage bitmasks and the spoon's cell persist across levels, while tiles
/// and trail squares are rebuilt on each DoStart.
/// </summary>
public class Cap2Game4Script : MainGameScript
{
    /// <summary>
    /// CellPosition(0,0) equals this value, so it is the centre of the top-left cell rather than
    /// its corner.
    /// </summary>
    [SerializeField] private Vector2 gridTopLeft = new Vector2(-7.2f, 3.5f);
    [SerializeField] private float cellSize = 1.75f;
    [SerializeField] private float arrowScale = 0.9f;
    [SerializeField] private float moveDuration = 0.3f;
    [SerializeField] private float whiteSquareFadeTime = 1f;
    [SerializeField] private float levelEndDelay = 1.5f;
    /// <summary>
    /// In FinishLevel this value is clamped to between 3 and 4 seconds of real time before the next
    /// step.
    /// </summary>
    [SerializeField] private float soupStirDuration = 3.5f;
    [SerializeField] private float soupStirRadius = 0.73f;
    /// <summary>
    /// Gives one speed per soup element, in degrees per second, with the sign setting the spin
    /// direction; ValidateSetup requires the same length as soupElements.
    /// </summary>
    [SerializeField] private float[] soupRotationSpeeds = { 12f, 24f, 38f, 52f };

    public AudioClip goodFX;
    public AudioClip moveFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public GameObject[] piese;
    public GameObject[] obiecte;
    public GameObject supa;
    public Transform spoonSoup;
    public Transform[] soupElements;
    public GameObject arrowPrefab;
    public GameObject whiteSquarePrefab;
    public Shader tableclothShader;

    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip;
    private SoundClip moveFXClip;

    private const int Columns = 9;
    private const int Rows = 5;
    /// <summary>
    /// Index i is a direction and bit (1 &lt;&lt; i) is its passage flag: 0 is up with bit 1, 1 is
    /// right with bit 2, 2 is down with bit 4 and 3 is left with bit 8. Grid y grows downward,
    /// which is why screen positions negate y.
    /// </summary>
    private static readonly Vector2Int[] Directions =
    {
        new Vector2Int(0, -1), new Vector2Int(1, 0), new Vector2Int(0, 1), new Vector2Int(-1, 0)
    };

    /// <summary>
    /// Indexed [x, y]; each entry ORs the direction bits of passages open in both this cell and its
    /// neighbour.
    /// </summary>
    private readonly int[,] passages = new int[Columns, Rows];
    private readonly List<GameObject> tiles = new List<GameObject>();
    /// <summary>
    /// Maps each fading trail square to its fade tween so ClearSpoonTrail can kill fades still in
    /// flight.
    /// </summary>
    private readonly Dictionary<GameObject, Tween> spoonTrails = new Dictionary<GameObject, Tween>();
    private readonly GameObject[] arrows = new GameObject[4];
    private readonly MouseEventSystem[] arrowEvents = new MouseEventSystem[4];
    /// <summary>
    /// Caches one edge-strip sprite per direction, created on first use by ClosePassage and
    /// destroyed in OnDestroy.
    /// </summary>
    private readonly Sprite[] endCapSprites = new Sprite[4];
    private readonly Sprite[] tileSprites = new Sprite[5];
    /// <summary>
    /// Holds the scene positions of the objects, the soup and the stirring spoon as they were at
    /// Start, so OnDestroy can put them back.
    /// </summary>
    private readonly Vector3[] objectPositions = new Vector3[3];
    private readonly List<Tween> soupTweens = new List<Tween>();
    private Material tableclothMaterial;
    private GameObject runtimeRoot;
    private GameObject spoon;
    private GameObject goal;
    private Vector2Int playerCell;
    private Vector2Int endCell;
    private int level;
    private Tween movement;
    private bool initialized;
    private Vector3 soupPosition;
    private Quaternion[] soupElementRotations;
    private Vector3 spoonSoupPosition;
    private Quaternion spoonSoupRotation;
    private bool spoonSoupInitiallyActive;

    void Start()
    {
        // On failure the component disables itself and initialized stays false, which makes
        // OnDestroy skip the restore step.
        if (!ValidateSetup())
        {
            enabled = false;
            return;
        }

        soupElementRotations = new Quaternion[soupElements.Length];
        for (int i = 0; i < soupElements.Length; i++)
        {
            soupElementRotations[i] = soupElements[i].localRotation;
        }

        spoonSoupPosition = spoonSoup.localPosition;
        spoonSoupRotation = spoonSoup.localRotation;
        spoonSoupInitiallyActive = spoonSoup.gameObject.activeSelf;
        // The stirring spoon stays hidden until the last level's goal is reached.
        spoonSoup.gameObject.SetActive(false);

        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        moveFXClip = sManager.addSound(moveFX, "SFX");

        runtimeRoot = new GameObject("Cap2Game4 runtime");
        // All tiles and end caps share this one material, and the cloth origin is set to the
        // grid's outer top-left corner, half a cell up and left of cell (0,0).
        tableclothMaterial = new Material(tableclothShader);
        tableclothMaterial.SetFloat("_ClothPeriod", cellSize * 0.45f);
        tableclothMaterial.SetVector("_ClothOrigin",
            new Vector4(gridTopLeft.x - cellSize * 0.5f, gridTopLeft.y + cellSize * 0.5f, 0f, 0f));

        for (int i = 0; i < piese.Length; i++)
        {
            Sprite source = piese[i].GetComponent<SpriteRenderer>().sprite;
            // Each piece sprite is recreated with 5 pixels trimmed from every side, and BuildTiles
            // then stretches the trimmed sprite to exactly cellSize.
            Rect inset = source.rect;
            inset.x += 5f;
            inset.y += 5f;
            inset.width -= 10f;
            inset.height -= 10f;
            tileSprites[i] = Sprite.Create(source.texture, inset, new Vector2(0.5f, 0.5f), source.pixelsPerUnit,
                0, SpriteMeshType.FullRect);
        }

        spoon = Instantiate(obiecte[0], runtimeRoot.transform);
        spoon.name = "Lingura jucator";
        // Scales the player spoon in proportion to cellSize; at the default 1.75 the factor is
        // about 0.8 of the prefab scale.
        spoon.transform.localScale = obiecte[0].transform.localScale * cellSize / 2.2f;
        spoon.SetActive(true);

        // Relies on ValidateSetup having enforced exactly three objects, matching the size of
        // objectPositions.
        for (int i = 0; i < obiecte.Length; i++)
        {
            objectPositions[i] = obiecte[i].transform.position;
            obiecte[i].SetActive(false);
        }

        soupPosition = supa.transform.position;
        supa.SetActive(false);
        foreach (GameObject piesa in piese) piesa.SetActive(false);

        for (int i = 0; i < arrows.Length; i++)
        {
            arrows[i] = Instantiate(arrowPrefab, runtimeRoot.transform);
            arrows[i].name = "Directie " + i;
            // Arrow i is turned -90·i degrees, so arrow 0 keeps the prefab's orientation and each
            // next index turns clockwise, matching the Directions order.
            arrows[i].transform.rotation = Quaternion.Euler(0f, 0f, -90f * i);
            arrows[i].transform.localScale = arrowPrefab.transform.localScale * arrowScale;

            SpriteRenderer arrowRenderer = arrows[i].GetComponent<SpriteRenderer>();
            // Only adds a collider when the prefab lacks one, sizing it to the sprite bounds so
            // the whole arrow receives mouse events.
            if (arrows[i].GetComponent<Collider2D>() == null)
            {
                BoxCollider2D collider = arrows[i].AddComponent<BoxCollider2D>();
                collider.size = arrowRenderer.sprite.bounds.size;
                collider.offset = arrowRenderer.sprite.bounds.center;
            }

            arrowEvents[i] = arrows[i].GetOrAddComponent<MouseEventSystem>();
            arrowEvents[i].MouseEvent += ArrowClicked;
            arrows[i].SetActive(false);
        }

        initialized = true;
        DoStart();
    }

    /// <summary>
    /// Resets to a clean state and builds the current level. Clearing passages matters because
    /// BuildLevel only ORs bits in.
    /// </summary>
    private void DoStart()
    {
        canClick = false;
        HideArrows();
        ClearSpoonTrail();

        foreach (GameObject tile in tiles) Destroy(tile);
        tiles.Clear();
        foreach (GameObject obiect in obiecte) obiect.SetActive(false);
        supa.SetActive(false);
        // Clears all Columns×Rows entries; passages.Length counts every element of the 2D array.
        System.Array.Clear(passages, 0, passages.Length);

        BuildLevel();
        BuildTiles();

        // Level 0 uses object 1, level 1 uses object 2 and level 2 uses the soup; each goal sits
        // one cell to the right of endCell, and the soup is dropped 0.6 units further.
        goal = level == 2 ? supa : obiecte[level + 1];
        goal.transform.position = CellPosition(endCell) + Vector3.right * cellSize;
        if (level == 2) goal.transform.position += Vector3.down * 0.6f;
        goal.SetActive(true);

        SpriteRenderer spoonRenderer = spoon.GetComponent<SpriteRenderer>();
        SpriteRenderer goalRenderer = goal.GetComponent<SpriteRenderer>();
        // Draws the spoon one order above the goal and the arrows two orders above the spoon, on
        // the goal's sorting layer.
        spoonRenderer.sortingLayerID = goalRenderer.sortingLayerID;
        spoonRenderer.sortingOrder = goalRenderer.sortingOrder + 1;
        foreach (GameObject arrow in arrows)
        {
            SpriteRenderer arrowRenderer = arrow.GetComponent<SpriteRenderer>();
            arrowRenderer.sortingLayerID = spoonRenderer.sortingLayerID;
            arrowRenderer.sortingOrder = spoonRenderer.sortingOrder + 2;
        }

        // The spoon starts one cell left of the entry cell, facing right at 90°, which is the
        // angle MoveSpoon gives rightward motion, so it glides in without turning.
        spoon.transform.position = CellPosition(playerCell) + Vector3.left * cellSize;
        spoon.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
        StartCoroutine(EnterLevel());
    }

    /// <summary>
    /// Picks the hard-coded layout for the level, where layout[y, x] holds the direction bits each
    /// cell asks for, and turns it into the passages array.
    /// </summary>
    private void BuildLevel()
    {
        int[,] layout;
        if (level == 0)
        {
            layout = new int[,]
            {
                { 0, 6, 10, 10, 10, 14, 12, 0, 0 },
                { 2, 15, 10, 12, 2, 9, 3, 10, 8 },
                { 4, 3, 12, 3, 10, 14, 12, 6, 8 },
                { 3, 10, 15, 8, 6, 9, 1, 5, 0 },
                { 0, 2, 9, 2, 11, 10, 10, 9, 0 }
            };
        }
        else if (level == 1)
        {
            layout = new int[,]
            {
                { 6, 10, 10, 10, 10, 14, 12, 0, 0 },
                { 3, 14, 10, 12, 4, 5, 3, 10, 8 },
                { 2, 9, 6, 9, 3, 11, 14, 12, 0 },
                { 0, 2, 11, 12, 6, 8, 5, 5, 0 },
                { 0, 2, 10, 9, 3, 10, 9, 3, 8 }
            };
        }
        else
        {
            layout = new int[,]
            {
                { 4, 6, 10, 10, 14, 10, 12, 0, 4 },
                { 3, 11, 12, 4, 1, 4, 3, 10, 9 },
                { 2, 12, 3, 11, 10, 15, 10, 12, 0 },
                { 0, 5, 2, 12, 6, 9, 0, 3, 12 },
                { 2, 11, 10, 11, 11, 8, 2, 10, 9 }
            };
        }

        playerCell = new Vector2Int(0, 2);
        // Every level enters at cell (0,2) on the left edge; the exit is on the right edge in row
        // 2, 4 or 0 for levels 0, 1 and 2.
        endCell = level == 0 ? new Vector2Int(8, 2) : level == 1 ? new Vector2Int(8, 4) : new Vector2Int(8, 0);
        for (int x = 0; x < Columns; x++)
        {
            for (int y = 0; y < Rows; y++)
            {
                for (int i = 0; i < Directions.Length; i++)
                {
                    Vector2Int neighbour = new Vector2Int(x, y) + Directions[i];
                    if (neighbour.x < 0 || neighbour.x >= Columns || neighbour.y < 0 || neighbour.y >= Rows) continue;
                    // A passage exists only when both cells request it. Example: in level 0, cell
                    // (1,0) holds 6, which includes right (2), and cell (2,0) holds 10, which
                    // includes left (8), so bit 2 is set on (1,0). Cells off the grid are skipped,
                    // so no passage leads outside.
                    if ((layout[y, x] & (1 << i)) == 0 || (layout[neighbour.y, neighbour.x] & (1 << ((i + 2) % Directions.Length))) == 0)
                        continue;
                    passages[x, y] |= 1 << i;
                }
            }
        }
    }

    /// <summary>
    /// Converts a grid cell to a world position; x grows rightward and y grows downward by
    /// cellSize.
    /// </summary>
    private Vector3 CellPosition(Vector2Int cell)
    {
        return new Vector3(gridTopLeft.x + cell.x * cellSize, gridTopLeft.y - cell.y * cellSize, 0f);
    }

    /// <summary>
    /// Chooses a piece and rotation for each cell from its passage bits, then caps any opening the
    /// chosen sprite draws that the cell lacks.
    /// </summary>
    private void BuildTiles()
    {
        for (int x = 0; x < Columns; x++)
        {
            for (int y = 0; y < Rows; y++)
            {
                int mask = passages[x, y];
                Vector2Int cell = new Vector2Int(x, y);
                // Adds the open left side of the entry cell and the open right side of the exit
                // cell only to the drawn mask, not to passages, so no arrow ever points off the
                // grid.
                if (cell == playerCell) mask |= 8;
                if (cell == endCell) mask |= 2;

                int pieceIndex;
                float rotation = 0f;
                if (mask == 0)
                {
                    pieceIndex = 4;
                }
                else if (mask == 1 || mask == 4 || mask == 5)
                {
                    pieceIndex = 2;
                }
                else if (mask == 2 || mask == 8 || mask == 10)
                {
                    pieceIndex = 3;
                }
                else if (mask == 3 || mask == 6 || mask == 9 || mask == 12)
                {
                    pieceIndex = 0;
                    // Masks 12 (down+left), 6 (right+down), 3 (up+right) and 9 (up+left) map to
                    // 0°, 90°, 180° and 270°, which implies the corner sprite opens down and left
                    // unrotated.
                    rotation = mask == 12 ? 0f : mask == 6 ? 90f : mask == 3 ? 180f : 270f;
                }
                else
                {
                    // Any mask with three or four bits uses the intersection piece.
                    pieceIndex = 1;
                }

                GameObject tile = Instantiate(piese[pieceIndex], CellPosition(cell), Quaternion.Euler(0f, 0f, rotation), runtimeRoot.transform);
                SpriteRenderer tileRenderer = tile.GetComponent<SpriteRenderer>();
                tileRenderer.sprite = tileSprites[pieceIndex];
                tileRenderer.sharedMaterial = tableclothMaterial;
                Vector3 tileSize = tileRenderer.sprite.bounds.size;
                tile.transform.localScale = new Vector3(cellSize / tileSize.x, cellSize / tileSize.y, 1f);
                tile.SetActive(true);
                tiles.Add(tile);

                // Gives the openings each sprite draws: horizontal 10, vertical 5, intersection
                // 15, and the mask itself for corners and blanks. Example: a dead end with mask 1
                // uses the vertical piece, 5 & ~1 leaves 4, so the down side is capped. Corners
                // and blanks never get caps, so capped tiles are always unrotated.
                int drawnPassages = pieceIndex == 3 ? 10 : pieceIndex == 2 ? 5 : pieceIndex == 1 ? 15 : mask;
                for (int i = 0; i < Directions.Length; i++)
                {
                    if ((drawnPassages & ~mask & (1 << i)) != 0) ClosePassage(tile, i);
                }
            }
        }
    }

    /// <summary>
    /// Covers one side of a tile with a strip of the blank piece, making an opening drawn by the
    /// sprite look closed.
    /// </summary>
    private void ClosePassage(GameObject tile, int direction)
    {
        if (endCapSprites[direction] == null)
        {
            Sprite source = tileSprites[4];
            Rect capRect = source.rect;
            // Takes the matching quarter of the blank sprite; texture rects count y from the
            // bottom, so up uses the top quarter, offset by three quarter-heights, and right uses
            // the rightmost quarter.
            if (direction == 0 || direction == 2)
            {
                capRect.height *= 0.25f;
                if (direction == 0) capRect.y += capRect.height * 3f;
            }
            else
            {
                capRect.width *= 0.25f;
                if (direction == 1) capRect.x += capRect.width * 3f;
            }
            endCapSprites[direction] = Sprite.Create(source.texture, capRect, new Vector2(0.5f, 0.5f), source.pixelsPerUnit);
        }

        GameObject wall = Instantiate(piese[4], tile.transform);
        Vector3 tileSize = tile.GetComponent<SpriteRenderer>().sprite.bounds.size;
        // A quarter-wide strip at an edge has its centre 0.5 − 0.125 = 0.375 of the tile size from
        // the middle, and y is negated because grid y points down.
        wall.transform.localPosition = new Vector3(Directions[direction].x * tileSize.x, -Directions[direction].y * tileSize.y, 0f) * 0.375f;
        wall.transform.localRotation = Quaternion.identity;
        Vector3 passageWallSize = tileSprites[4].bounds.size;
        wall.transform.localScale = new Vector3(tileSize.x / passageWallSize.x, tileSize.y / passageWallSize.y, 1f);
        SpriteRenderer wallRenderer = wall.GetComponent<SpriteRenderer>();
        wallRenderer.sprite = endCapSprites[direction];
        wallRenderer.sharedMaterial = tableclothMaterial;
        wallRenderer.sortingOrder = tile.GetComponent<SpriteRenderer>().sortingOrder + 1;
        wall.SetActive(true);
    }

    /// <summary>
    /// Slides the spoon from outside the grid into the entry cell without leaving a trail, then
    /// offers the first choices.
    /// </summary>
    private IEnumerator EnterLevel()
    {
        sManager.Play(moveFXClip);
        movement = MoveSpoon(CellPosition(playerCell), Ease.Linear, false);
        yield return movement.WaitForCompletion();
        ShowArrows();
    }

    /// <summary>
    /// Shows one arrow per open passage of the current cell, placed one cell away in that
    /// direction, and only then enables clicks.
    /// </summary>
    private void ShowArrows()
    {
        HideArrows();
        int mask = passages[playerCell.x, playerCell.y];
        for (int i = 0; i < arrows.Length; i++)
        {
            if ((mask & (1 << i)) == 0) continue;
            arrows[i].transform.position = CellPosition(playerCell) + new Vector3(Directions[i].x, -Directions[i].y, 0f) * cellSize;
            arrows[i].SetActive(true);
        }
        canClick = true;
    }

    private void HideArrows()
    {
        foreach (GameObject arrow in arrows) if (arrow != null) arrow.SetActive(false);
    }

    /// <summary>
    /// Reacts only to a press while input is enabled and the game is running, and it re-checks that
    /// the clicked arrow's passage is open before disabling input and starting the walk.
    /// </summary>
    private void ArrowClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick || gameIsDead) return;
        int direction = System.Array.IndexOf(arrows, target);
        if (direction < 0 || (passages[playerCell.x, playerCell.y] & (1 << direction)) == 0) return;
        canClick = false;
        HideArrows();
        StartCoroutine(FollowPassage(direction));
    }

    /// <summary>
    /// Keeps moving one cell at a time while the corridor allows just one way forward. It stops to
    /// finish the level at endCell, or to show arrows at a junction or dead end.
    /// </summary>
    private IEnumerator FollowPassage(int direction)
    {
        while (!gameIsDead)
        {
            playerCell += Directions[direction];
            sManager.Play(moveFXClip);
            movement = MoveSpoon(CellPosition(playerCell), Ease.Linear);
            yield return movement.WaitForCompletion();
            if (playerCell == endCell)
            {
                yield return FinishLevel();
                yield break;
            }

            int mask = passages[playerCell.x, playerCell.y];
            // The way back is excluded from the count. Example: moving right (1) into a corner
            // with mask 12, the opposite is 3 (left), so the only exit is down (2) and the walk
            // continues downward.
            int opposite = (direction + 2) % Directions.Length;
            int nextDirection = -1;
            int exits = 0;
            for (int i = 0; i < Directions.Length; i++)
            {
                if (i == opposite || (mask & (1 << i)) == 0) continue;
                nextDirection = i;
                exits++;
            }

            // With zero exits (dead end) or several (junction), the player chooses again; at a
            // dead end only the arrow back is shown.
            if (exits != 1)
            {
                ShowArrows();
                yield break;
            }

            direction = nextDirection;
        }
    }

    /// <summary>
    /// Builds, but does not wait for, a sequence that moves the spoon over moveDuration (at least
    /// 0.05 s) while turning it to face the move within at most 0.12 s. Unless told otherwise it
    /// first drops a trail square at the old position.
    /// </summary>
    private Tween MoveSpoon(Vector3 destination, Ease ease, bool leaveTrail = true)
    {
        if (leaveTrail) LeaveSpoonTrail();
        Vector3 delta = destination - spoon.transform.position;
        // The +90° offset makes a rightward move (atan2 = 0) give 90° and an upward move give
        // 180°, matching the rotation DoStart sets.
        float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg + 90f;
        float duration = Mathf.Max(0.05f, moveDuration);

        Sequence sequence = DOTween.Sequence();
        sequence.Append(spoon.transform.DOMove(destination, duration).SetEase(ease));
        sequence.Join(spoon.transform.DORotate(new Vector3(0f, 0f, angle), Mathf.Min(0.12f, duration))
            .SetEase(Ease.OutQuad));
        return sequence;
    }

    /// <summary>
    /// Leaves a cell-sized white square just under the spoon that fades out and then destroys
    /// itself.
    /// </summary>
    private void LeaveSpoonTrail()
    {
        GameObject whiteSquare = Instantiate(whiteSquarePrefab, spoon.transform.position, Quaternion.identity, runtimeRoot.transform);
        SpriteRenderer squareRenderer = whiteSquare.GetComponent<SpriteRenderer>();
        SpriteRenderer spoonRenderer = spoon.GetComponent<SpriteRenderer>();
        squareRenderer.sortingLayerID = spoonRenderer.sortingLayerID;
        squareRenderer.sortingOrder = spoonRenderer.sortingOrder - 1;
        Vector3 squareSize = squareRenderer.sprite.bounds.size;
        whiteSquare.transform.localScale = new Vector3(cellSize / squareSize.x, cellSize / squareSize.y, 1f);
        whiteSquare.SetActive(true);

        // When the fade finishes, the square removes itself from spoonTrails before destruction,
        // so the dictionary only holds squares still fading.
        Tween fade = squareRenderer.DOFade(0f, Mathf.Max(0.05f, whiteSquareFadeTime))
            .SetEase(Ease.InQuad)
            .OnComplete(() =>
            {
                spoonTrails.Remove(whiteSquare);
                Destroy(whiteSquare);
            });
        spoonTrails.Add(whiteSquare, fade);
    }

    /// <summary>
    /// Killing a DOTween tween without completing it does not run OnComplete, so the dictionary is
    /// not changed while it is enumerated here. The null check covers squares already destroyed
    /// with the scene.
    /// </summary>
    private void ClearSpoonTrail()
    {
        foreach (KeyValuePair<GameObject, Tween> trail in spoonTrails)
        {
            trail.Value.Kill();
            if (trail.Key != null) Destroy(trail.Key);
        }
        spoonTrails.Clear();
    }

    /// <summary>
    /// Moves the spoon onto the goal, plays the reward sound and particle effect, waits, then
    /// advances the level.
    /// </summary>
    private IEnumerator FinishLevel()
    {
        movement = MoveSpoon(goal.transform.position, Ease.OutQuad);
        yield return movement.WaitForCompletion();
        if (level == 2)
        {
            spoon.SetActive(false);
            StartSoupMotion();
            StartSoupStirring();
            spoonSoup.gameObject.SetActive(true);
        }

        sManager.Play(goodFXClip);
        Instantiate(goodEffectPrefab, goal.transform.position, Quaternion.identity);
        if (level == 2)
        {
            // The soup tweens use unscaled time, and this wait uses real time too, so the finale
            // lasts the same even if Time.timeScale changes.
            yield return new WaitForSecondsRealtime(Mathf.Clamp(soupStirDuration, 3f, 4f));
        }
        else
        {
            yield return new WaitForSeconds(Mathf.Max(0f, levelEndDelay));
        }
        // After the third level, die from the base class is called with 1; otherwise DoStart
        // rebuilds the grid for the next layout.
        level++;
        if (level >= 3) die(1);
        else DoStart();
    }

    /// <summary>
    /// Spins each soup element forever about z relative to its saved rotation; speeds below 0.01 in
    /// size leave that element still.
    /// </summary>
    private void StartSoupMotion()
    {
        for (int i = 0; i < soupElements.Length; i++)
        {
            float speed = soupRotationSpeeds[i];
            if (Mathf.Abs(speed) < 0.01f) continue;
            Transform element = soupElements[i];
            Quaternion originalRotation = soupElementRotations[i];
            // One loop is a full turn lasting 360/|speed| seconds; with the default speeds the
            // first element turns once every 30 s and the last about every 6.9 s.
            soupTweens.Add(DOVirtual.Float(0f, Mathf.Sign(speed) * 360f, 360f / Mathf.Abs(speed),
                angle => element.localRotation = originalRotation * Quaternion.Euler(0f, 0f, angle))
                .SetEase(Ease.Linear).SetLoops(-1).SetUpdate(true));
        }
    }

    /// <summary>
    /// Finds a point on the stirring spoon's sprite, at 16% of its width and height from the
    /// lower-left corner, and moves the spoon so that point circles near the soup centre. One loop
    /// takes 3.2 s.
    /// </summary>
    private void StartSoupStirring()
    {
        SpriteRenderer spoonRenderer = spoonSoup.GetComponent<SpriteRenderer>();
        Sprite spoonSprite = spoonRenderer.sprite;
        // Converts that point from pixels relative to the pivot into local units, mirroring it for
        // flipped sprites and then applying the spoon's scale.
        Vector2 drawOffset = (new Vector2(spoonSprite.rect.width, spoonSprite.rect.height) * 0.16f - spoonSprite.pivot)
            / spoonSprite.pixelsPerUnit;
        if (spoonRenderer.flipX) drawOffset.x = -drawOffset.x;
        if (spoonRenderer.flipY) drawOffset.y = -drawOffset.y;
        Vector3 bowlOffset = Vector3.Scale(new Vector3(drawOffset.x, drawOffset.y, 0f), spoonSoup.localScale);
        // Works in the stirring spoon's parent space, which ValidateSetup requires to lie under
        // the soup; z is kept at the spoon's saved depth.
        Vector3 centre = spoonSoup.parent.InverseTransformPoint(supa.transform.position);
        centre.z = spoonSoupPosition.z;
        Vector3 offset = spoonSoupPosition + spoonSoupRotation * bowlOffset - centre;
        // The radial axis points from the soup centre toward the spoon's starting bowl point, and
        // the tangent is that axis turned 90° counter-clockwise.
        Vector3 radial = new Vector3(offset.x, offset.y, 0f).normalized;
        Vector3 tangent = new Vector3(-radial.y, radial.x, 0f);

        PositionSoupSpoon(0f, centre, bowlOffset, radial, tangent);
        soupTweens.Add(DOVirtual.Float(0f, Mathf.PI * 2f, 3.2f,
            angle => PositionSoupSpoon(angle, centre, bowlOffset, radial, tangent))
            .SetEase(Ease.Linear).SetLoops(-1).SetUpdate(true));
    }

    /// <summary>
    /// Places the spoon for one angle of the stirring loop and tilts it slightly.
    /// </summary>
    private void PositionSoupSpoon(float angle, Vector3 centre, Vector3 bowlOffset, Vector3 radial, Vector3 tangent)
    {
        // The bowl point follows an ellipse with half-axes 0.22 along the radial axis and 0.3
        // across it. At the default radius 0.73 its distance along the radial axis runs from 0.73
        // at angle 0 down to 0.29 at π.
        Vector3 pathPoint = centre + radial * (soupStirRadius - 0.22f + 0.22f * Mathf.Cos(angle))
            + tangent * (0.3f * Mathf.Sin(angle));
        Quaternion rotation = spoonSoupRotation * Quaternion.Euler(0f, 0f, 6f * Mathf.Sin(angle));
        spoonSoup.localRotation = rotation;
        // Subtracts the rotated bowl offset so the bowl point, not the pivot, lands on the path
        // while the spoon wobbles by up to ±6°.
        spoonSoup.localPosition = pathPoint - rotation * bowlOffset;
    }

    /// <summary>
    /// Checks every reference and count that the rest of the class indexes directly: five pieces,
    /// three objects, matching soup speed and element counts, and positive sizes. It logs one error
    /// listing them if any check fails.
    /// </summary>
    private bool ValidateSetup()
    {
        bool valid = goodFX != null && moveFX != null && goodEffectPrefab != null
            && supa != null && supa.GetComponent<SpriteRenderer>() != null
            && arrowPrefab != null && arrowPrefab.GetComponent<SpriteRenderer>() != null
            && arrowPrefab.GetComponent<SpriteRenderer>().sprite != null
            && whiteSquarePrefab != null && whiteSquarePrefab.GetComponent<SpriteRenderer>() != null
            && whiteSquarePrefab.GetComponent<SpriteRenderer>().sprite != null
            && spoonSoup != null && spoonSoup.GetComponent<SpriteRenderer>() != null
            && spoonSoup.GetComponent<SpriteRenderer>().sprite != null
            && soupStirRadius > 0f
            && soupElements != null && soupElements.Length > 0
            && soupRotationSpeeds != null && soupRotationSpeeds.Length == soupElements.Length
            && tableclothShader != null
            && piese != null && piese.Length == 5
            && obiecte != null && obiecte.Length == 3 && cellSize > 0f;
        if (valid)
        {
            // The per-element checks run only after the combined check passes, because they
            // dereference the arrays and the soup that it verified are not null.
            foreach (GameObject piesa in piese)
                if (piesa == null || piesa.GetComponent<SpriteRenderer>() == null || piesa.GetComponent<SpriteRenderer>().sprite == null) valid = false;
            foreach (GameObject obiect in obiecte)
                if (obiect == null || obiect.GetComponent<SpriteRenderer>() == null) valid = false;
            foreach (Transform element in soupElements)
                if (element == null || element == spoonSoup || !element.IsChildOf(supa.transform)) valid = false;
            if (!spoonSoup.IsChildOf(supa.transform)) valid = false;
        }
        if (!valid)
            Debug.LogError("Cap2Game4: verifică referințele din SCRIPT: 5 piese "
                + "(colț, intersecție, verticală, orizontală, goală), 3 obiecte "
                + "(lingură, ardei, broccoli), supă, spoonSoup, soupElements, viteze, tableclothShader, "
                + "săgeată, whiteSquarePrefab, sunete și efect.", this);
        return valid;
    }

    /// <summary>
    /// Stops coroutines and tweens first, so nothing touches objects while they are destroyed, and
    /// removes the click handlers. Destroying runtimeRoot also removes the tiles, caps, player
    /// spoon, arrows and trail squares parented under it.
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();
        if (movement != null) movement.Kill();
        ClearSpoonTrail();
        foreach (Tween tween in soupTweens) tween.Kill();
        soupTweens.Clear();
        for (int i = 0; i < arrowEvents.Length; i++)
            if (arrowEvents[i] != null) arrowEvents[i].MouseEvent -= ArrowClicked;
        if (runtimeRoot != null) Destroy(runtimeRoot);
        foreach (Sprite sprite in endCapSprites) if (sprite != null) Destroy(sprite);
        foreach (Sprite sprite in tileSprites) if (sprite != null) Destroy(sprite);
        if (tableclothMaterial != null) Destroy(tableclothMaterial);

        // The restore below uses state captured only after validation passed in Start, so it is
        // skipped when setup failed.
        if (!initialized) return;
        for (int i = 0; i < soupElements.Length; i++)
            if (soupElements[i] != null) soupElements[i].localRotation = soupElementRotations[i];
        if (spoonSoup != null)
        {
            spoonSoup.localPosition = spoonSoupPosition;
            spoonSoup.localRotation = spoonSoupRotation;
            spoonSoup.gameObject.SetActive(spoonSoupInitiallyActive);
        }
        for (int i = 0; i < obiecte.Length; i++)
            if (obiecte[i] != null) obiecte[i].transform.position = objectPositions[i];
        if (supa != null) supa.transform.position = soupPosition;
    }
}
