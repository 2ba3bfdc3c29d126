/*
 * Runs a match-3 board of four colors plus honey tiles, where swapping adjacent tiles clears runs
 * and any honey tile that reaches the bottom row flies into a jar whose fill rises. A click picks
 * a tile and a second click on a neighbour swaps it. ResolveBoard then repeats clearing matches,
 * pulling bottom-row honey, and dropping and refilling columns until no hole is left. board.Cells
 * and tiles stay in step through the flat index row * Columns + col, and movingTiles holds
 * resolution back until every tween has landed. Removed honey is queued and launched at least 0.3
 * s apart, and each drop lands in launch order. The game ends once honeyDropsToFill drops have
 * arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using UnityEngine;

// Match-3 where honey tiles reaching the bottom row fly into a jar that fills up.
public class Cap6Game4Script : MainGameScript
{
    /// <summary>
    /// Colors use 0..ColorCount-1, which index coloredCells and spufs (ValidateSetup requires
    /// exactly ColorCount entries in each); Honey takes the next value, and Empty marks a cleared
    /// cell until FallAndRefill fills it.
    /// </summary>
    private const int Honey = 4, Empty = -1, ColorCount = 4;

    [Header("Miere")]
    [Min(1f)] public int honeyDropsToFill = 4;
    /// <summary>
    /// World height of the honey column at fill fraction 1; the cap sits this far above fillBottom
    /// when full.
    /// </summary>
    [Min(0.1f)] public float fullHoneyHeight = 3.3f;
    /// <summary>
    /// Units per second for tile moves; durations are distance / fallSpeed with a floor of 0.15 or
    /// 0.2 s.
    /// </summary>
    [Min(1f)] public float fallSpeed = 9f;
    public AudioClip goodFX, popFX, badFX, clickFX;
    /// <summary>
    /// grid cells are the clickable home positions of tiles, while invisibleGrid cells only give
    /// the spawn points new tiles move from. Both must have the same shape.
    /// </summary>
    public GridRep grid, invisibleGrid;
    public Transform growingMiereTransform, miereCapatTransform;
    public SpriteRenderer jarInteriorRenderer;
    public GameObject[] coloredCells;
    public GameObject magicCombo;
    /// <summary>
    /// Only picaturiMiere[0] is read, as the drop sprite template and the lowest height of the
    /// flight path; every entry is hidden at start.
    /// </summary>
    public GameObject[] spufs, picaturiMiere;
    public Animator splashMiereAnimator;

    /// <summary>
    /// Maps each clickable cell object to its flat index, so CellClicked can turn a click into a
    /// board position.
    /// </summary>
    private readonly Dictionary<GameObject, int> cellIndices = new Dictionary<GameObject, int>();
    /// <summary>
    /// World positions of honey tiles removed from the bottom row, waiting for DeliverHoney to
    /// launch them.
    /// </summary>
    private readonly Queue<Vector3> honeyQueue = new Queue<Vector3>();
    private SoundManager sManager;
    private SoundClip goodFXClip, popFXClip, badFXClip, clickFXClip;
    private Cap6Game4Board board;
    /// <summary>
    /// Parallel to board.Cells by flat index; an entry is null while its cell is Empty.
    /// </summary>
    private Tile[] tiles;
    private Vector3[] positions;
    private MouseEventSystem[] cellEvents;
    /// <summary>
    /// Flat index of the tile picked by the first click, or -1 when nothing is picked.
    /// </summary>
    private int selected = -1;
    private SpriteRenderer honeySprite, fillSprite, surfaceSprite, cellSprite;
    private Vector3 honeyScale, fillScale, surfaceHome, splashOffset;
    private float honeyUnderY, fillBottom, displayedFill, splashLength;
    private Material honeyTrailMaterial;
    private System.Random random;
    /// <summary>
    /// generatedHoney counts honey tiles created (the starting one included), departedHoney those
    /// pulled from the bottom row, and arrivedHoney those landed in the jar.
    /// </summary>
    private int generatedHoney, departedHoney, arrivedHoney;
    /// <summary>
    /// normalSpawns counts every refill spawn; NextType turns the spawn numbered nextHoneyAt into
    /// honey.
    /// </summary>
    private int normalSpawns, nextHoneyAt;
    private bool canClick, ending;
    private bool resolving;
    /// <summary>
    /// Incremented by each MoveTile and decremented on its completion; ResolveBoard waits for zero
    /// before reading the board.
    /// </summary>
    private int movingTiles;
    private Coroutine deliveryRoutine;
    /// <summary>
    /// launchedHoney gives each flight its order number, and finishedHoney is the order number
    /// allowed to land next.
    /// </summary>
    private int launchedHoney, finishedHoney;
    private float nextHoneyLaunchTime;

    private void Start()
    {
        // With bad references nothing is set up or subscribed, so the game stays inert.
        if (!ValidateSetup()) return;
        SoundManager.reset(); sManager = SoundManager.getInstance();
        goodFXClip = Register(goodFX); badFXClip = Register(badFX); popFXClip = Register(popFX); clickFXClip = Register(clickFX);

        // A single seeded System.Random drives filling, colors, honey timing and the starting
        // honey column.
        random = new System.Random(UnityEngine.Random.Range(0, int.MaxValue));
        board = new Cap6Game4Board(grid.rows, grid.cols, random); board.Fill();
        int honeyColumn = random.Next(grid.cols);
        // Forces the starting honey into row 1 at a random column, overwriting whatever Fill put
        // there. Next(40, 61) schedules the next honey after 40 to 60 refill spawns.
        board.Cells[1, honeyColumn] = Honey;
        generatedHoney = 1; nextHoneyAt = random.Next(40, 61);
        if (!board.HasMove()) board.Shuffle();

        // The first grid cell's sprite is the template for the honey tile background, and its
        // width sets how far left of the board the flight path turns.
        tiles = new Tile[grid.rows * grid.cols]; positions = new Vector3[tiles.Length]; cellEvents = new MouseEventSystem[tiles.Length]; cellSprite = grid[0][0].GetComponent<SpriteRenderer>();
        for (int row = 0; row < grid.rows; row++)
        {
            for (int col = 0; col < grid.cols; col++)
            {
                int index = row * grid.cols + col; GameObject target = grid[row][col];
                positions[index] = target.transform.position; cellIndices.Add(target, index);
                // Clicks stay disabled until SetInput(true) turns canProces on.
                cellEvents[index] = target.GetOrAddComponent<MouseEventSystem>(); cellEvents[index].hasDoubleClick = false; cellEvents[index].canProces = false;
                cellEvents[index].MouseEvent += CellClicked;
            }
        }
        honeySprite = picaturiMiere[0].GetComponent<SpriteRenderer>(); honeyScale = picaturiMiere[0].transform.lossyScale; honeyUnderY = picaturiMiere[0].transform.position.y;
        // A copy of the drop material with a white texture, so the trail's own colors show;
        // OnDestroy frees it.
        honeyTrailMaterial = new Material(honeySprite.sharedMaterial) { mainTexture = Texture2D.whiteTexture };
        foreach (GameObject drop in picaturiMiere) if (drop != null) drop.SetActive(false);
        fillSprite = growingMiereTransform.GetComponent<SpriteRenderer>(); surfaceSprite = miereCapatTransform.GetComponent<SpriteRenderer>(); fillScale = growingMiereTransform.localScale; surfaceHome = miereCapatTransform.position; fillBottom = growingMiereTransform.position.y;
        // Keeps the splash at a fixed offset from the honey cap wherever the cap moves.
        splashOffset = splashMiereAnimator.transform.position - surfaceHome;
        // If no clip is named miere_splash, splashLength stays 0 and FlyHoney skips the extra
        // splash wait.
        foreach (AnimationClip clip in splashMiereAnimator.runtimeAnimatorController.animationClips) if (clip.name == "miere_splash") splashLength = clip.length;
        splashMiereAnimator.gameObject.SetActive(false);
        // The mask must exist before the first fill, and fraction 0 hides the cap.
        CreateHoneyMask(); SetHoneyFill(0f);
        invisibleGrid.gameObject.SetActive(false); StartCoroutine(EnterBoard());
    }

    /// <summary>
    /// Builds every tile at its invisible spawn point and moves it home, staggering columns by
    /// 0.025 s (column 4 starts at 0.1 s). Input opens at once because IsSettled rejects tiles
    /// still moving.
    /// </summary>
    private IEnumerator EnterBoard()
    {
        Sequence enter = DOTween.Sequence().SetTarget(this);
        for (int row = 0; row < board.Rows; row++)
        {
            for (int col = 0; col < board.Columns; col++)
            {
                int index = row * board.Columns + col; tiles[index] = CreateTile(board.Cells[row, col], invisibleGrid[row][col].transform.position);
                enter.Insert(col * 0.025f, MoveTile(tiles[index], positions[index], Mathf.Max(0.2f, Vector3.Distance(tiles[index].Root.position, positions[index]) / fallSpeed)));
            }
        }
        SetInput(true); while (enter.IsActive() && !enter.IsComplete()) yield return null;
    }

    /// <summary>
    /// A honey tile is assembled here: a yellow-tinted cell square plus a child drop at 0.75 scale,
    /// sorted one above it. Color tiles are plain prefab copies. Scale is recorded so ShuffleBoard
    /// can grow a tile back to full size.
    /// </summary>
    private Tile CreateTile(int type, Vector3 position)
    {
        GameObject tileObject;
        if (type == Honey)
        {
            tileObject = new GameObject("Picătură în pătrat galben");
            tileObject.transform.SetParent(transform, false);
            SpriteRenderer tile = tileObject.AddComponent<SpriteRenderer>();
            tile.sprite = cellSprite.sprite; tile.sharedMaterial = cellSprite.sharedMaterial; tile.color = new Color(1f, 0.82f, 0.18f, 1f);
            SpriteRenderer template = coloredCells[0].GetComponent<SpriteRenderer>(); tile.sortingLayerID = template.sortingLayerID; tile.sortingOrder = template.sortingOrder;
            Transform honey = new GameObject("Miere").transform; honey.SetParent(tileObject.transform, false); honey.localScale = Vector3.one * 0.75f;
            SpriteRenderer honeyTile = honey.gameObject.AddComponent<SpriteRenderer>(); CopySprite(honeySprite, honeyTile); honeyTile.sortingLayerID = tile.sortingLayerID; honeyTile.sortingOrder = tile.sortingOrder + 1;
        }
        else tileObject = Instantiate(coloredCells[type], transform);
        tileObject.SetActive(true); tileObject.transform.position = position;
        return new Tile { Root = tileObject.transform, Scale = tileObject.transform.localScale };
    }

    /// <summary>
    /// Only presses on settled tiles count. The first press selects a tile, but never a honey tile.
    /// Any second press clears the selection. A swap follows only if the two cells are orthogonal
    /// neighbours, for example indices 7 and 12 on a 5-column board (Manhattan distance 1), and the
    /// board accepts it.
    /// </summary>
    private void CellClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick) return;
        if (!cellIndices.TryGetValue(target, out int index) || !IsSettled(index)) return;
        if (selected >= 0 && !IsSettled(selected)) return;
        Play(clickFXClip); int row = index / board.Columns, col = index % board.Columns;
        if (selected < 0)
        {
            if (board.Cells[row, col] == Honey) return;
            selected = index; AnimateSelection(index); return;
        }
        int first = selected; ClearSelection();
        if (first == index) return;
        // Manhattan distance in rows and columns; diagonals give 2 and are ignored.
        int distance = Mathf.Abs(first / board.Columns - row) + Mathf.Abs(first % board.Columns - col);
        if (distance != 1) return;
        if (!board.CanSwap(first, index, IsSettled)) { Play(badFXClip); return; }
        StartCoroutine(SwapAndResolve(first, index));
    }

    private IEnumerator SwapAndResolve(int first, int second)
    {
        // The board and tiles array are swapped together before animating, so matches are found on
        // the new arrangement.
        board.Swap(first, second); Tile tile = tiles[first]; tiles[first] = tiles[second]; tiles[second] = tile;
        // Reserved tiles fail IsSettled, which keeps soon-to-be-cleared tiles from being picked
        // during the swap.
        foreach (int match in board.FindMatches()) tiles[match].Reserved = true;
        Sequence swap = DOTween.Sequence().SetTarget(this);
        swap.Append(MoveTile(tiles[first], positions[first], 0.23f).SetEase(Ease.InOutSine));
        swap.Join(MoveTile(tiles[second], positions[second], 0.23f).SetEase(Ease.InOutSine));
        while (swap.IsActive() && !swap.IsComplete()) yield return null;
        // If a resolution loop is already running, it picks up this swap once movingTiles drops to
        // zero.
        if (!resolving && !ending) StartCoroutine(ResolveBoard());
    }

    /// <summary>
    /// One pass clears matches, pulls honey off the bottom row, then either refills holes or, with
    /// none left, shuffles if no move exists and stops. resolving blocks a second concurrent loop.
    /// </summary>
    private IEnumerator ResolveBoard()
    {
        resolving = true; int cascades = 0;
        while (!ending)
        {
            // Let an accepted move settle before operating on its accepted board arrangement.
            while (movingTiles > 0 && !ending) yield return null;
            if (ending) break;
            SetInput(false);

            List<int> matches = board.FindMatches();
            if (matches.Count > 0)
            {
                // A picked tile that is about to be destroyed must lose its selection first, or
                // ClearSelection would touch a null tile.
                if (matches.Contains(selected)) ClearSelection(); Play(popFXClip); ShowCombo(matches);
                foreach (int index in matches)
                {
                    int row = index / board.Columns, col = index % board.Columns;
                    StartCoroutine(Explosion(board.Cells[row, col], positions[index]));
                    tiles[index].Root.DOScale(Vector3.zero, 0.13f).SetTarget(this);
                    // The object lives 0.15 s so its 0.13 s shrink can finish, while the cell is
                    // emptied at once.
                    Destroy(tiles[index].Root.gameObject, 0.15f); tiles[index] = null; board.Cells[row, col] = Empty;
                }
                // Covers the shrink, the delayed destroy and the 0.26 s combo line.
                yield return new WaitForSeconds(0.26f);
            }

            bool holeFound = false;
            for (int col = 0; col < board.Columns; col++) // Honey only leaves through the bottom jar.
            {
                int index = (board.Rows - 1) * board.Columns + col;
                if (board.Cells[board.Rows - 1, col] == Honey)
                {
                    // Once departedHoney reaches honeyDropsToFill, SetInput keeps clicks off for
                    // the rest of the game.
                    honeyQueue.Enqueue(positions[index]); departedHoney++;
                    Destroy(tiles[index].Root.gameObject); tiles[index] = null; board.Cells[board.Rows - 1, col] = Empty;
                }
            }
            // Only one delivery loop runs; it clears deliveryRoutine when its queue empties.
            if (honeyQueue.Count > 0 && deliveryRoutine == null) deliveryRoutine = StartCoroutine(DeliverHoney());
            foreach (int value in board.Cells) if (value == Empty) { holeFound = true; break; }
            if (!holeFound)
            {
                // With no holes the board is final for this move, so a dead board is shuffled
                // before leaving the loop.
                if (!board.HasMove()) yield return ShuffleBoard();
                break;
            }
            yield return FallAndRefill();
            // After 100 refills in one loop the board is shuffled once movement stops, and the
            // count restarts.
            if (++cascades >= 100)
            {
                while (movingTiles > 0 && !ending) yield return null;
                if (ending) break;
                SetInput(false);
                yield return ShuffleBoard(); // Rare safety path if a symmetrical refill keeps repeating.
                cascades = 0;
            }
        }
        // Input reopens on exit, but SetInput still keeps it off if ending or every honey drop has
        // departed.
        resolving = false; SetInput(true);
    }

    /// <summary>
    /// Each column is compacted downward and then topped up from its spawn points. On 6 rows with
    /// holes at rows 5 and 3, rows 4, 2, 1 and 0 move to 5, 4, 3 and 2, and rows 1 and 0 get new
    /// tiles. All moves start together.
    /// </summary>
    private IEnumerator FallAndRefill()
    {
        Sequence falling = DOTween.Sequence().SetTarget(this);
        for (int col = 0; col < board.Columns; col++)
        {
            int target = board.Rows - 1;
            for (int oldRow = board.Rows - 1; oldRow >= 0; oldRow--)
            {
                if (board.Cells[oldRow, col] == Empty) continue;
                int oldIndex = oldRow * board.Columns + col, newIndex = target * board.Columns + col;
                if (oldIndex != newIndex)
                {
                    board.Cells[target, col] = board.Cells[oldRow, col]; board.Cells[oldRow, col] = Empty;
                    // The selection index follows its tile so the wobble restarts on the right
                    // cell.
                    tiles[newIndex] = tiles[oldIndex]; tiles[oldIndex] = null; if (selected == oldIndex) selected = newIndex;
                    falling.Insert(0f, MoveTile(tiles[newIndex], positions[newIndex], Mathf.Max(0.15f, Vector3.Distance(tiles[newIndex].Root.position, positions[newIndex]) / fallSpeed)));
                }
                target--;
            }
            for (int row = target; row >= 0; row--)
            {
                int type = NextType(); int index = row * board.Columns + col;
                board.Cells[row, col] = type; tiles[index] = CreateTile(type, invisibleGrid[row][col].transform.position);
                falling.Insert(0f, MoveTile(tiles[index], positions[index], Mathf.Max(0.2f, Vector3.Distance(tiles[index].Root.position, positions[index]) / fallSpeed)));
            }
        }
        // Settled tiles may be clicked during the fall; ResolveBoard closes input again after
        // movement stops.
        SetInput(true); while (falling.IsActive() && !falling.IsComplete()) yield return null;
    }

    private Tween MoveTile(Tile tile, Vector3 target, float duration)
    {
        // A logical swap/fall is an accepted state; never let a returning selection restore its old tile position.
        StopSelectionAnimation(tile); tile.Root.rotation = Quaternion.identity;
        // Each tween counts in movingTiles until its OnComplete runs.
        tile.Moving = true; movingTiles++;
        return tile.Root.DOMove(target, duration).SetEase(Ease.Linear).OnComplete(() =>
        {
            tile.Moving = false; movingTiles--;
            // Restarts the wobble if this tile is still the selected one after landing.
            if (selected >= 0 && tiles[selected] == tile && !ending) AnimateSelection(selected);
        });
    }

    /// <summary>
    /// An out-of-range index such as -1 is unsettled, as are empty, moving and reserved cells.
    /// </summary>
    private bool IsSettled(int index) => index >= 0 && index < tiles.Length && tiles[index] != null && !tiles[index].Moving && !tiles[index].Reserved;

    /// <summary>
    /// Counts every refill spawn, then turns it into honey while fewer than honeyDropsToFill have
    /// been generated and the count has reached nextHoneyAt. With nextHoneyAt 50, the 50th spawn is
    /// honey and the next is scheduled 40 to 60 spawns later.
    /// </summary>
    private int NextType()
    {
        normalSpawns++;
        if (generatedHoney < honeyDropsToFill && normalSpawns >= nextHoneyAt)
        {
            generatedHoney++; nextHoneyAt = normalSpawns + random.Next(40, 61); return Honey;
        }
        return board.NextColor();
    }

    /// <summary>
    /// Non-honey tiles shrink for 0.15 s, the board reshuffles, and each non-honey cell gets a
    /// fresh tile at its home that grows to full Scale in 0.22 s. Tiles on Honey cells keep their
    /// objects.
    /// </summary>
    private IEnumerator ShuffleBoard()
    {
        if (selected >= 0) StopSelectionAnimation(tiles[selected]); // Shuffling can occur while a selected tile is moving.
        for (int i = 0; i < tiles.Length; i++)
            if (board.Cells[i / board.Columns, i % board.Columns] != Honey) tiles[i].Root.DOScale(Vector3.zero, 0.15f).SetTarget(this);
        yield return new WaitForSeconds(0.17f); board.Shuffle();
        for (int i = 0; i < tiles.Length; i++)
        {
            int type = board.Cells[i / board.Columns, i % board.Columns]; if (type == Honey) continue;
            Destroy(tiles[i].Root.gameObject); tiles[i] = CreateTile(type, positions[i]); tiles[i].Root.localScale = Vector3.zero; tiles[i].Root.DOScale(tiles[i].Scale, 0.22f).SetEase(Ease.OutBack).SetTarget(this);
        }
        yield return new WaitForSeconds(0.24f);
        if (selected >= 0 && !ending) AnimateSelection(selected);
    }

    /// <summary>
    /// Shows the effect's sprite frames one at a time for 0.05 s each, so 6 frames last 0.3 s, then
    /// destroys the effect.
    /// </summary>
    private IEnumerator Explosion(int type, Vector3 position)
    {
        GameObject effect = Instantiate(spufs[type], position, Quaternion.identity, transform); effect.SetActive(true);
        SpriteRenderer[] frames = effect.GetComponentsInChildren<SpriteRenderer>(true); foreach (SpriteRenderer frame in frames) frame.gameObject.SetActive(false);
        for (int i = 0; i < frames.Length; i++) { frames[i].gameObject.SetActive(true); yield return new WaitForSeconds(0.05f); frames[i].gameObject.SetActive(false); }
        Destroy(effect);
    }

    /// <summary>
    /// Draws one line across the first straight run of three same-typed matched cells it finds,
    /// vertical or horizontal. The line is centred between the run's ends, rotated 90 degrees when
    /// horizontal, and scaled so the sprite's height spans the end distance plus 1.42.
    /// </summary>
    private void ShowCombo(List<int> matches)
    {
        HashSet<int> set = new HashSet<int>(matches);
        foreach (int start in matches)
        {
            int row = start / board.Columns, col = start % board.Columns;
            bool vertical = row + 2 < board.Rows && set.Contains(start + board.Columns) && set.Contains(start + 2 * board.Columns)
                            && board.Cells[row, col] == board.Cells[row + 1, col] && board.Cells[row, col] == board.Cells[row + 2, col];
            bool horizontal = col + 2 < board.Columns && set.Contains(start + 1) && set.Contains(start + 2)
                              && board.Cells[row, col] == board.Cells[row, col + 1] && board.Cells[row, col] == board.Cells[row, col + 2];
            if (!vertical && !horizontal) continue;
            int end = vertical ? start + 2 * board.Columns : start + 2; GameObject go = Instantiate(magicCombo, (positions[start] + positions[end]) * 0.5f, Quaternion.Euler(0f, 0f, vertical ? 0f : 90f), transform); go.SetActive(true);
            SpriteRenderer line = go.GetComponent<SpriteRenderer>(); line.sortingLayerID = cellSprite.sortingLayerID; line.sortingOrder = cellSprite.sortingOrder + 1;
            float spriteLength = line.sprite.bounds.size.y; go.transform.localScale = Vector3.one * ((Vector3.Distance(positions[start], positions[end]) + 1.42f) / spriteLength);
            Destroy(go, 0.26f); break;
        }
    }

    /// <summary>
    /// Launches queued drops at least 0.3 s apart, each in its own FlyHoney coroutine with its
    /// order number.
    /// </summary>
    private IEnumerator DeliverHoney()
    {
        while (honeyQueue.Count > 0 && !ending)
        {
            float wait = nextHoneyLaunchTime - Time.time;
            if (wait > 0f) yield return new WaitForSeconds(wait);
            Vector3 start = honeyQueue.Dequeue(); int order = launchedHoney++; StartCoroutine(FlyHoney(start, order));
            // Keep the previous drop on-screen for a clear third of a second before sending another one.
            nextHoneyLaunchTime = Time.time + 0.3f; yield return null;
        }
        deliveryRoutine = null;
    }

    /// <summary>
    /// Builds a path that drops below the board, curves left along a level line to a point left of
    /// the board, bends up to just above the jar's top, and arcs over to a spot above the honey
    /// surface. The drop follows this path at 6.5 units per second, waits its turn, falls straight
    /// onto the surface, then splashes and raises the fill.
    /// </summary>
    private IEnumerator FlyHoney(Vector3 start, int order)
    {
        GameObject flying = new GameObject("Picătură spre borcan"); flying.transform.SetParent(transform, false);
        flying.transform.SetPositionAndRotation(start, Quaternion.identity); flying.transform.localScale = honeyScale;
        SpriteRenderer sprite = flying.AddComponent<SpriteRenderer>(); CopySprite(honeySprite, sprite);
        TrailRenderer trail = flying.AddComponent<TrailRenderer>(); trail.sharedMaterial = honeyTrailMaterial; trail.sortingLayerID = sprite.sortingLayerID; trail.sortingOrder = sprite.sortingOrder - 1;
        trail.time = 0.5f; trail.minVertexDistance = 0.04f; trail.startWidth = 0.34f; trail.endWidth = 0f; trail.numCapVertices = trail.numCornerVertices = 4; trail.startColor = new Color(1f, 0.95f, 0.5f, 0.8f); trail.endColor = new Color(1f, 0.8f, 0.12f, 0f); trail.Clear();
        Bounds jar = jarInteriorRenderer.bounds;
        // The level line runs at the lower of the template drop's height and 1.6 units below the
        // bottom row.
        float belowBoard = Mathf.Min(honeyUnderY, positions[(board.Rows - 1) * board.Columns].y - 1.6f);
        float openingX = positions[0].x - cellSprite.bounds.size.x * 0.5f - 0.9f;
        // Corners use a radius of at most 0.75, shrinking to 40% of the horizontal run; a run of
        // 1.5 gives 0.6.
        float curveRadius = Mathf.Min(0.75f, (start.x - openingX) * 0.4f);
        Vector3 curveTop = new Vector3(start.x - curveRadius, belowBoard, start.z), curveBottom = new Vector3(openingX + curveRadius, belowBoard, start.z), openingBend = new Vector3(openingX, belowBoard + curveRadius, start.z);
        Vector3 opening = new Vector3(openingX, jar.max.y + 0.65f, start.z), aboveJar = new Vector3(surfaceHome.x, opening.y, surfaceHome.z);
        float risePull = Mathf.Max(1.2f, Mathf.Abs(opening.x - aboveJar.x) * 0.75f);
        List<Vector3> path = new List<Vector3>();
        AppendHoneyCurve(path, start, start + Vector3.down * (start.y - belowBoard) * 0.7f, curveTop + Vector3.right * curveRadius * 0.6f, curveTop);
        path.Add(curveBottom);
        // 0.552285 is the cubic Bezier factor for a near quarter circle, so this bend turns the
        // path upward smoothly.
        AppendHoneyCurve(path, curveBottom, curveBottom + Vector3.left * curveRadius * 0.552285f, openingBend + Vector3.down * curveRadius * 0.552285f, openingBend);
        path.Add(opening);
        AppendHoneyCurve(path, opening, opening + Vector3.up * risePull, aboveJar + Vector3.up * risePull, aboveJar);
        Vector3 previousPosition = start;
        // SetSpeedBased makes 6.5 a speed in units per second rather than a duration.
        Tween travel = flying.transform.DOPath(path.ToArray(), 6.5f, PathType.Linear, PathMode.TopDown2D, 10).SetSpeedBased().SetEase(Ease.Linear).SetTarget(this)
            .OnUpdate(() => TurnHoneyAlongMovement(flying.transform, ref previousPosition));
        while (travel.IsActive() && !travel.IsComplete()) yield return null;
        while (order != finishedHoney) yield return null;
        sprite.sortingLayerID = surfaceSprite.sortingLayerID; sprite.sortingOrder = surfaceSprite.sortingOrder + 1;
        trail.sortingLayerID = sprite.sortingLayerID; trail.sortingOrder = sprite.sortingOrder - 1;
        Vector3 surfaceContact = miereCapatTransform.position;
        // Offset from the drop's pivot down to its lowest pixel, used to rest its bottom on the
        // surface.
        float dropBottom = flying.transform.position.y - sprite.bounds.min.y;
        // The landing height never goes below 2% of the jar's interior height plus 0.04, so a drop
        // still lands visibly when the jar is empty.
        Vector3 fallTarget = surfaceContact; fallTarget.y = Mathf.Max(surfaceContact.y, jar.min.y + jar.size.y * 0.02f + 0.04f) + Mathf.Max(0f, dropBottom);
        // A straight drop through the opening gives the honey a believable, fixed fall speed.
        Tween fall = flying.transform.DOMove(fallTarget, Vector3.Distance(aboveJar, fallTarget) / 6.5f).SetEase(Ease.Linear).SetTarget(this)
            .OnUpdate(() => TurnHoneyAlongMovement(flying.transform, ref previousPosition));
        while (fall.IsActive() && !fall.IsComplete()) yield return null;
        // The object stays alive for the trail's lifetime so the trail can fade out.
        trail.emitting = false; sprite.enabled = false; Destroy(flying, trail.time);
        arrivedHoney++; Play(goodFXClip);
        splashMiereAnimator.transform.position = surfaceContact + splashOffset; splashMiereAnimator.gameObject.SetActive(true); splashMiereAnimator.Play("miere_splash", 0, 0f); splashMiereAnimator.Update(0f);
        // Tweens from the shown fraction to arrivals / honeyDropsToFill; the 2nd of 4 drops goes
        // to 0.5.
        Tween fill = DOVirtual.Float(displayedFill, Mathf.Clamp01(arrivedHoney / (float)honeyDropsToFill), 0.3f, SetHoneyFill).SetEase(Ease.OutSine).SetTarget(this);
        while (fill.IsActive() && !fill.IsComplete()) yield return null;
        // The splash stays visible for whatever remains of its clip after the 0.3 s fill.
        yield return new WaitForSeconds(Mathf.Max(0f, splashLength - 0.3f));
        // Incrementing finishedHoney lets the next waiting drop land.
        splashMiereAnimator.gameObject.SetActive(false); finishedHoney++;
        if (arrivedHoney >= honeyDropsToFill)
        {
            // The last arrival ends the game after a 1.2 s pause.
            ending = true; SetInput(false); ClearSelection();
            yield return new WaitForSeconds(1.2f); die(1);
        }
    }

    // Turns the drop smoothly towards its direction of movement.
    private static void TurnHoneyAlongMovement(Transform drop, ref Vector3 previousPosition)
    {
        Vector3 movement = drop.position - previousPosition;
        previousPosition = drop.position;
        if (movement.sqrMagnitude < 1e-6f) return; // No path movement this frame.
        // Adding 90 degrees turns the sprite's local down axis to face the direction of travel.
        // The Slerp factor 1 - exp(-20 dt), about 0.28 at 60 fps, keeps the turn rate frame-rate
        // independent.
        float angle = Mathf.Atan2(movement.y, movement.x) * Mathf.Rad2Deg + 90f;
        drop.rotation = Quaternion.Slerp(drop.rotation, Quaternion.Euler(0f, 0f, angle), 1f - Mathf.Exp(-20f * Time.deltaTime));
    }

    // Samples a cubic Bezier curve so corners are represented by geometry instead of jump waypoints.
    private static void AppendHoneyCurve(List<Vector3> path, Vector3 start, Vector3 control1, Vector3 control2, Vector3 end)
    {
        const int samples = 24;
        // Sampling starts at 1, so the start point is not repeated when curves are joined one
        // after another.
        for (int sample = 1; sample <= samples; sample++)
        {
            float time = sample / (float)samples, inverse = 1f - time;
            path.Add(inverse * inverse * inverse * start + 3f * inverse * inverse * time * control1 + 3f * inverse * time * time * control2 + time * time * time * end);
        }
    }

    /// <summary>
    /// Builds a sprite mask from the jar interior's sprite at matching world scale. Its custom
    /// sorting range starts just below the fill and ends just past the cap, and only the fill and
    /// cap are set to show inside it.
    /// </summary>
    private void CreateHoneyMask()
    {
        Transform mask = new GameObject("Interior borcan").transform; mask.SetParent(transform, false);
        mask.SetPositionAndRotation(jarInteriorRenderer.transform.position, jarInteriorRenderer.transform.rotation);
        Vector3 source = jarInteriorRenderer.transform.lossyScale, container = transform.lossyScale;
        // Dividing by the parent's world scale gives the mask the jar interior's world size under
        // this object.
        mask.localScale = new Vector3(source.x / container.x, source.y / container.y, source.z / container.z) * 0.96f; // Keep the honey behind the glass wall.
        SpriteMask spriteMask = mask.gameObject.AddComponent<SpriteMask>(); spriteMask.sprite = jarInteriorRenderer.sprite; spriteMask.alphaCutoff = 0.1f; spriteMask.isCustomRangeActive = true;
        spriteMask.backSortingLayerID = fillSprite.sortingLayerID; spriteMask.backSortingOrder = fillSprite.sortingOrder - 1;
        // A custom range that covers the fill up to and including the cap.
        spriteMask.frontSortingLayerID = surfaceSprite.sortingLayerID; spriteMask.frontSortingOrder = surfaceSprite.sortingOrder + 1;
        fillSprite.maskInteraction = SpriteMaskInteraction.VisibleInsideMask; surfaceSprite.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
    }

    /// <summary>
    /// Converts the fraction to a world height and then to a local y scale. With fullHoneyHeight
    /// 3.3, fraction 0.5, sprite height 1 and parent scale 1, localScale.y is 1.65 and the cap sits
    /// 1.65 above fillBottom.
    /// </summary>
    private void SetHoneyFill(float fraction)
    {
        displayedFill = fraction;
        Vector3 scale = fillScale;
        float parentYScale = growingMiereTransform.parent != null ? Mathf.Abs(growingMiereTransform.parent.lossyScale.y) : 1f;
        scale.y = fullHoneyHeight * fraction / (fillSprite.sprite.bounds.size.y * parentYScale); growingMiereTransform.localScale = scale;
        // The cap sits on top of the fill; it remains hidden when empty.
        miereCapatTransform.position = new Vector3(surfaceHome.x, fillBottom + fullHoneyHeight * fraction, surfaceHome.z);
        miereCapatTransform.gameObject.SetActive(fraction > 0f);
        // An in-progress impact follows the cap without retriggering its animation every fill update.
        if (splashMiereAnimator.gameObject.activeSelf) splashMiereAnimator.transform.position = miereCapatTransform.position + splashOffset;
    }

    private static void CopySprite(SpriteRenderer source, SpriteRenderer target)
    {
        target.sprite = source.sprite; target.sharedMaterial = source.sharedMaterial; target.color = source.color;
        target.flipX = source.flipX; target.flipY = source.flipY; target.sortingLayerID = source.sortingLayerID; target.sortingOrder = source.sortingOrder;
    }

    /// <summary>
    /// Snaps the picked tile back to its home and upright pose; MoveTile stops the wobble first so
    /// this snap never undoes a move.
    /// </summary>
    private void ClearSelection()
    {
        if (selected < 0) return;
        Tile tile = tiles[selected]; StopSelectionAnimation(tile);
        tile.Root.SetPositionAndRotation(positions[selected], Quaternion.identity); selected = -1;
    }

    /// <summary>
    /// Bobs the tile up 0.07 and tilts it 7 degrees for 0.15 s each way, looping forever until
    /// stopped.
    /// </summary>
    private void AnimateSelection(int index)
    {
        Tile tile = tiles[index]; StopSelectionAnimation(tile);
        Sequence sequence = DOTween.Sequence().SetTarget(this);
        sequence.Append(tile.Root.DOMoveY(positions[index].y + 0.07f, 0.15f).SetEase(Ease.InOutSine));
        sequence.Join(tile.Root.DORotate(new Vector3(0f, 0f, 7f), 0.15f).SetEase(Ease.InOutSine));
        sequence.SetLoops(-1, LoopType.Yoyo); tile.Selection = sequence;
    }

    // Only its owner may kill a matching transform tween; never kill tweens targeted to another tile.
    private static void StopSelectionAnimation(Tile tile) { if (tile.Selection != null && tile.Selection.IsActive()) tile.Selection.Kill(); tile.Selection = null; }

    /// <summary>
    /// Clicks stay off once ending or once all honey has left the board, whatever the argument.
    /// </summary>
    private void SetInput(bool value)
    {
        canClick = value && !ending && departedHoney < honeyDropsToFill;
        if (cellEvents != null) foreach (MouseEventSystem cell in cellEvents) if (cell != null) cell.canProces = canClick;
    }

    /// <summary>
    /// A missing clip registers as null, and Play then does nothing for it.
    /// </summary>
    private SoundClip Register(AudioClip clip) => clip == null ? null : sManager.addSound(clip, "SFX");

    private void Play(SoundClip clip) { if (clip != null) sManager.Play(clip); }

    /// <summary>
    /// Requires at least a 3x3 grid, an invisible grid of the same shape, exactly ColorCount tile
    /// prefabs and effects, and a sprite on every piece FlyHoney, SetHoneyFill and CreateHoneyMask
    /// read.
    /// </summary>
    private bool ValidateSetup()
    {
        if (grid == null || invisibleGrid == null || grid.grid == null || grid.rows < 3 || grid.cols < 3 || invisibleGrid.grid == null || invisibleGrid.rows != grid.rows || invisibleGrid.cols != grid.cols || growingMiereTransform == null || miereCapatTransform == null || splashMiereAnimator == null || jarInteriorRenderer == null || jarInteriorRenderer.sprite == null || splashMiereAnimator.runtimeAnimatorController == null || coloredCells == null || coloredCells.Length != ColorCount || spufs == null || spufs.Length != ColorCount || picaturiMiere == null || picaturiMiere.Length == 0 || picaturiMiere[0] == null || picaturiMiere[0].GetComponent<SpriteRenderer>() == null || magicCombo == null || magicCombo.GetComponent<SpriteRenderer>() == null || honeyDropsToFill < 1) return SetupError();
        if (growingMiereTransform.GetComponent<SpriteRenderer>() == null || miereCapatTransform.GetComponent<SpriteRenderer>() == null) return SetupError();
        foreach (GameObject color in coloredCells) if (color == null || color.GetComponent<SpriteRenderer>() == null) return SetupError();
        foreach (GameObject effect in spufs) if (effect == null || effect.GetComponentsInChildren<SpriteRenderer>(true).Length == 0) return SetupError();
        for (int row = 0; row < grid.rows; row++)
        {
            if (grid[row] == null || invisibleGrid[row] == null || grid[row].Length != grid.cols || invisibleGrid[row].Length != grid.cols) return SetupError();
            for (int col = 0; col < grid.cols; col++)
            {
                if (grid[row][col] == null || invisibleGrid[row][col] == null || grid[row][col].GetComponent<Collider2D>() == null || grid[row][col].GetComponent<SpriteRenderer>() == null) return SetupError();
            }
        }
        return true;
    }

    private bool SetupError()
    {
        Debug.LogError("Cap6Game4: verifică referințele SCRIPT, grilele, cele 4 culori/efecte și prima picătură (pic_miere).", this);
        return false;
    }

    /// <summary>
    /// Kills this script's tweens without completing them, and removes the click handlers.
    /// </summary>
    private void OnDisable()
    {
        SetInput(false); StopAllCoroutines(); DOTween.Kill(this, false);
        if (cellEvents != null) foreach (MouseEventSystem cell in cellEvents) if (cell != null) cell.MouseEvent -= CellClicked;
    }

    private void OnDestroy() { if (honeyTrailMaterial != null) Destroy(honeyTrailMaterial); }

    /// <summary>
    /// One placed tile: Root is its object, Scale its full size, Selection its wobble, Moving is
    /// set while MoveTile runs, and Reserved is set once a swap has marked it matched.
    /// </summary>
    private sealed class Tile { public Transform Root; public Vector3 Scale; public Tween Selection; public bool Moving, Reserved; }
}
