/*
 * Runs a tap-to-pair emoji game. Faces rise from below the padure sprite into free slots, and two
 * chosen faces either merge one stage up or cost progress. Start validates the inspector
 * references, then sets up sounds, the play area, generated sprites and the progress bar. DoStart
 * spawns faces through AddFace, and RevealFace makes each one clickable. FaceMouse sends pairs to
 * Merge or WrongPair. A face that reaches stage 2 reserves progress and becomes a FallingStar,
 * whose arrival fills the bar. Cap6Game2Rules holds the placement, spawn, merge and progress
 * rules; Finish ends the game once, calling die with 1 for a win or 0 for a loss.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class Cap6Game2Script : MainGameScript
{
    [Header("Emoji")]
    [Min(.5f)] public float addEmojiInterval = 2;
    [Min(.5f)] public float emojiSpeed = 5f;
    [Min(.5f)] public float mergeSpeed = 2f;
    /// <summary>
    /// Multiplies the prefab's own scale; the default 13/16 is 0.8125.
    /// </summary>
    [Range(.5f, 1f)] public float emojiScale = 13f / 16f;
    [Min(4)] public int maxEmojis = 12;
    [Min(1)] public int starsToFinish = 12;
    /// <summary>
    /// Fraction of progress passed to Progress.Hit on each wrong pair.
    /// </summary>
    [Range(0.01f, 0.1f)] public float wrongAnswerProgressLoss = 0.05f;
    /// <summary>
    /// Total time of the reveal star's grow-and-pulse phase before it shrinks away; RevealFace
    /// splits it into beats.
    /// </summary>
    [Range(1f, 2f)] public float starHoldDuration = 1.5f;

    public AudioClip goodFX;
    public AudioClip badFX;
    public AudioClip fallingStarFX;
    public AudioClip uniteFX;
    public AudioClip clickFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public ParticleSystem sparkleEffectPrefab;
    public GameObject steaAparePrefab;
    public GameObject steaCazatoarePrefab;
    public ObjectSequence emopjiPrefab;
    public Camera gameCamera;
    public SpriteRenderer padure;
    public GameObject[] scenePreviews;

    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, fallingStarFXClip, uniteFXClip, clickFXClip;
    /// <summary>
    /// The face picked first and waiting for a partner, or null when nothing is selected.
    /// </summary>
    private Face selected;
    private Rect playArea;
    /// <summary>
    /// World-space screen edges taken from the camera in Start; spacing is the minimum gap between
    /// face destinations.
    /// </summary>
    private float bottom, left, right, top, spacing;
    /// <summary>
    /// ending is set once by Finish and stops spawning and coroutine follow-ups; shuttingDown only
    /// stops Update after OnDisable.
    /// </summary>
    private bool ending, shuttingDown;
    private System.Random random;
    private Cap6Game2Rules.Progress progress;
    private Sprite whiteSprite, fillSprite, glowSprite;
    private Texture2D glowTexture;
    private Material trailMaterial;
    /// <summary>
    /// Every live face; clickableFaces maps each face's sequence GameObject, the object whose
    /// MouseEventSystem raises FaceMouse, back to its Face.
    /// </summary>
    private readonly List<Face> faces = new List<Face>();
    private readonly Dictionary<GameObject, Face> clickableFaces = new Dictionary<GameObject, Face>();
    /// <summary>
    /// Reused buffer for TryDestination so each placement query avoids allocating a new list.
    /// </summary>
    private readonly List<Vector2> destinations = new List<Vector2>();
    /// <summary>
    /// Sparkle effects still playing, kept so OnDisable can clear and destroy them.
    /// </summary>
    private readonly List<ParticleSystem> sparkles = new List<ParticleSystem>();
    private readonly Sprite[] progressFaces = new Sprite[3];
    private Transform progressFill, progressSmile;
    private SpriteRenderer progressSmileRenderer;
    private float barLeft, barWidth;
    /// <summary>
    /// Bar value currently drawn, which may lag progress.Fraction while fillTween runs.
    /// </summary>
    private float displayedProgress;
    private Tween fillTween;

    private void Start()
    {
        // Any missing reference or out-of-range value leaves the game idle, with no sounds,
        // spawning or input.
        if (!ValidateSetup()) return;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = goodFX != null ? sManager.addSound(goodFX, "SFX") : null;
        badFXClip = badFX != null ? sManager.addSound(badFX, "SFX") : null;
        fallingStarFXClip = fallingStarFX != null ? sManager.addSound(fallingStarFX, "SFX") : null;
        uniteFXClip = uniteFX != null ? sManager.addSound(uniteFX, "SFX") : null;
        clickFXClip = clickFX != null ? sManager.addSound(clickFX, "SFX") : null;
        // System.Random is seeded from Unity's generator so each run differs.
        random = new System.Random(UnityEngine.Random.Range(0, int.MaxValue));
        progress = new Cap6Game2Rules.Progress(starsToFinish);

        // The camera's negative z is the distance to the z = 0 plane, so these are the world
        // corners of the visible area where faces live.
        var min = gameCamera.ViewportToWorldPoint(new Vector3(0, 0, -gameCamera.transform.position.z));
        var max = gameCamera.ViewportToWorldPoint(new Vector3(1, 1, -gameCamera.transform.position.z));
        left = min.x; bottom = min.y; right = max.x; top = max.y;
        var renderer = emopjiPrefab.children[0].GetComponent<SpriteRenderer>();
        // Drawn width of one face: sprite width times prefab scale times emojiScale. A 1.6-unit
        // sprite at scale 1 with 0.8125 gives 1.3, so spacing is 1.5 and margin 0.85.
        float size = renderer.sprite.bounds.size.x * Mathf.Abs(emopjiPrefab.transform.localScale.x) * emojiScale;
        spacing = size + .2f;
        float margin = size * .5f + .2f;
        // Destinations stay a half face plus 0.2 inside the screen, above the top of padure, and
        // an extra 0.85 below the top so they keep clear of the progress bar at top - 0.55.
        playArea = Rect.MinMaxRect(left + margin, Mathf.Max(bottom + margin, padure.bounds.max.y + margin),
            right - margin, top - margin - .85f);

        foreach (var preview in scenePreviews)
            if (preview != null) preview.SetActive(false);
        // Must run before CreateProgressBar, which uses whiteSprite and fillSprite.
        CreateVisualAssets();
        CreateProgressBar();
        StartCoroutine(DoStart());
        if (sparkleEffectPrefab != null) StartCoroutine(AmbientSparkles());
    }

    private IEnumerator DoStart()
    {
        // Input is enabled only after this short delay.
        yield return new WaitForSeconds(.4f);
        SetInput(true);
        // The first batch is at most six faces with exactly one stage-1 face among them; AddFace
        // can still skip any of them when the screen is full.
        int initial = Mathf.Min(6, maxEmojis), cheerfulIndex = random.Next(initial);
        for (int i = 0; i < initial && !ending; i++)
        {
            AddFace(i == cheerfulIndex ? 1 : 0);
            yield return new WaitForSeconds(.45f);
        }
        // After the first batch one face is attempted every addEmojiInterval, until the game ends
        // or progress reports every remaining star already reserved.
        while (!ending && !gameIsDead && !progress.FullyReserved)
        {
            yield return new WaitForSeconds(addEmojiInterval);
            if (!ending && !progress.FullyReserved) AddFace(-1);
        }
    }

    private void AddFace(int stage = -1)
    {
        // No face is made when maxEmojis are alive or when no slot at least spacing away from the
        // others' destinations can be found.
        if (faces.Count >= maxEmojis || !TryDestination(null, out Vector2 dest)) return;
        if (stage < 0) stage = Cap6Game2Rules.SpawnStage(random);
        // Root carries the movement tweens, while the child sequence gets the bobbing and scale
        // changes in Update, so the two never overwrite each other.
        var root = new GameObject("Emoji in miscare").transform;
        root.SetParent(transform, false);
        // Spawns at a random x inside the play area, 1.2 units below the bottom of the screen, so
        // the face rises into view.
        root.position = new Vector3(Mathf.Lerp(playArea.xMin, playArea.xMax, (float)random.NextDouble()), bottom - 1.2f, 0);
        var seq = Instantiate(emopjiPrefab, root);
        seq.transform.localPosition = Vector3.zero;
        seq.transform.localRotation = Quaternion.identity;
        var scale = emopjiPrefab.transform.localScale * emojiScale;
        // Kept invisible at zero scale until RevealFace grows it to BaseScale.
        seq.transform.localScale = Vector3.zero;
        seq.startRandom = false;
        seq.setCurrentChildIndex(stage);
        var face = new Face { Root = root, Sequence = seq, Destination = dest, BaseScale = scale, Stage = stage,
            Phase = (float)random.NextDouble() * Mathf.PI * 2, Sprites = seq.GetComponentsInChildren<SpriteRenderer>(true) };
        face.BaseColors = new Color[face.Sprites.Length];
        for (int i = 0; i < face.Sprites.Length; i++) face.BaseColors[i] = face.Sprites[i].color;
        // Switches on the first child under each of the three stage objects.
        for (int i = 0; i < 3; i++)
        {
            var child = seq.children[i].transform;
            if (child.childCount > 0) child.GetChild(0).gameObject.SetActive(true);
        }
        face.Events = seq.gameObject.GetOrAddComponent<MouseEventSystem>();
        face.Events.hasDoubleClick = false;
        // Mouse events stay off until RevealFace marks the face Ready.
        face.Events.canProces = false;
        face.Events.MouseEvent += FaceMouse;
        faces.Add(face);
        clickableFaces.Add(seq.gameObject, face);
        // Linear move at emojiSpeed: a 10-unit trip at speed 5 takes 2 seconds.
        face.Movement = root.DOMove(dest, Vector2.Distance(root.position, dest) / emojiSpeed).SetEase(Ease.Linear).SetTarget(this);
        StartCoroutine(RevealFace(face));
    }

    private IEnumerator RevealFace(Face face)
    {
        while (face.Root.position.y < padure.bounds.max.y + .4f && !ending) yield return null;
        if (ending) yield break;
        var star = Instantiate(steaAparePrefab, face.Root);
        star.transform.localPosition = Vector3.zero;
        var targetScale = steaAparePrefab.transform.localScale;
        star.transform.localScale = Vector3.zero;
        var starRenderer = star.GetComponent<SpriteRenderer>();
        starRenderer.sortingLayerID = emopjiPrefab.children[0].GetComponent<SpriteRenderer>().sortingLayerID;
        starRenderer.sortingOrder = 5;
        var reveal = DOTween.Sequence().SetTarget(this);
        reveal.Append(star.transform.DOScale(targetScale, .25f).SetEase(Ease.OutBack));
        // The in-scale takes 0.25 and four beats follow, so the pulses end exactly at
        // starHoldDuration; at 1.5 each beat is 0.3125 s.
        float beat = (starHoldDuration - .25f) / 4;
        for (int i = 0; i < 2; i++)
        {
            reveal.Append(star.transform.DOScale(targetScale * .75f, beat).SetEase(Ease.InOutSine));
            reveal.Append(star.transform.DOScale(targetScale * 1.12f, beat).SetEase(Ease.InOutSine));
        }
        reveal.Append(star.transform.DOScale(Vector3.zero, .2f));
        // The face grows in while the star shrinks away, both in the last step.
        reveal.Join(face.Sequence.transform.DOScale(face.BaseScale, .25f).SetEase(Ease.OutBack));
        while (reveal.IsActive() && !reveal.IsComplete()) yield return null;
        Destroy(star);
        face.Ready = true;
        // Stays unclickable if input was switched off during the reveal; SetInput turns it back on
        // later.
        face.Events.canProces = canClick && !ending;
    }

    private void Update()
    {
        if (shuttingDown) return;
        foreach (var face in faces)
        {
            // Faces that are not ready or are busy are driven by tweens and are left alone here.
            if (!face.Ready || face.Busy) continue;
            // Bobs the sequence up to 0.065 units around the root; Phase keeps faces out of step.
            face.Sequence.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 2.1f + face.Phase) * .065f);
            // Target size is 1.3 for selected or merged faces, 1.05 while hovered, otherwise 1.
            // The lerp eases toward it each frame.
            float target = face.Selected || face.Merged ? 1.3f : face.Hovered ? 1.05f : 1f;
            face.Sequence.transform.localScale = Vector3.Lerp(face.Sequence.transform.localScale, face.BaseScale * target,
                Time.deltaTime * 14);
        }
    }

    private void FaceMouse(GameObject target, MouseEventType type)
    {
        // Events from faces that are unknown, still revealing or locked in a merge are ignored, as
        // are all events while input is off.
        if (!canClick || ending || gameIsDead || !clickableFaces.TryGetValue(target, out var face) || !face.Ready || face.Busy)
            return;
        if (type == MouseEventType.ENTER)
        {
            face.Hovered = true;
            return;
        }
        if (type == MouseEventType.EXIT)
        {
            face.Hovered = false;
            return;
        }
        if (type != MouseEventType.CLICK) return;
        if (clickFXClip != null) clickFXClip.Play();
        // Clicking the selected face again deselects it; the first click selects; a second,
        // different face resolves the pair.
        if (selected == face)
        {
            Select(null);
        }
        else if (selected == null)
        {
            Select(face);
        }
        else
        {
            var first = selected;
            // Selection is cleared before the pair is resolved, so the highlight is already gone
            // in both outcomes.
            Select(null);
            // Which stages may combine is decided by Cap6Game2Rules.CanMerge; the pair is locked
            // at once so no further clicks touch it during the merge.
            if (Cap6Game2Rules.CanMerge(first.Stage, face.Stage))
            {
                LockFace(first);
                LockFace(face);
                StartCoroutine(Merge(first, face));
            }
            else StartCoroutine(WrongPair(first, face));
        }
    }

    private void Select(Face face)
    {
        if (selected != null) SetSelectedAppearance(selected, false);
        selected = face;
        if (face == null) return;
        SetSelectedAppearance(face, true);
    }

    private static void SetSelectedAppearance(Face face, bool value)
    {
        face.Selected = value;
        for (int i = 0; i < face.Sprites.Length; i++)
        {
            var color = face.BaseColors[i];
            // Alpha is forced to 1 while selected or merged; otherwise each sprite goes back to
            // the color captured at spawn.
            if (value || face.Merged) color.a = 1;
            face.Sprites[i].color = color;
        }
    }

    private void LockFace(Face face)
    {
        face.Busy = true;
        // Merged is set before clearing selection so SetSelectedAppearance keeps full alpha during
        // the merge.
        face.Merged = true;
        SetSelectedAppearance(face, false);
        face.Hovered = false;
        face.Events.canProces = false;
        // Stops the rise or drift, so the merge tweens alone move the root.
        if (face.Movement != null && face.Movement.IsActive()) face.Movement.Kill();
        face.Sequence.transform.localPosition = Vector3.zero;
        face.Sequence.transform.localScale = face.BaseScale * 1.3f;
    }

    private IEnumerator Merge(Face first, Face second)
    {
        var center = (first.Root.position + second.Root.position) * .5f;
        // Both faces travel half the gap, so duration is distance / (2 * mergeSpeed) with a 0.18 s
        // floor; 4 units apart at speed 2 take 1 s.
        float duration = Mathf.Max(.18f, Vector3.Distance(first.Root.position, second.Root.position) / (2 * mergeSpeed));
        var approach = DOTween.Sequence().SetTarget(this);
        approach.Append(first.Root.DOMove(center, duration).SetEase(Ease.Linear));
        approach.Join(second.Root.DOMove(center, duration).SetEase(Ease.Linear));
        while (approach.IsActive() && !approach.IsComplete()) yield return null;
        if (ending) yield break;
        // The second face is destroyed and the first one continues as the merged result one stage
        // higher.
        RemoveFace(second);
        first.Stage++;
        // Merged stays true only for a face that has reached stage 2; a stage-1 result becomes a
        // normal face again.
        first.Merged = first.Stage == 2;
        SetSelectedAppearance(first, false);
        first.Sequence.setCurrentChildIndex(first.Stage);
        if (uniteFXClip != null) uniteFXClip.Play();
        SpawnGoodEffect(center);
        first.Sequence.transform.localScale = first.BaseScale * 1.3f;
        // A stage-2 face pops to 1.42 and back to 1.3; a lower stage settles from 1.3 to its base
        // size.
        Tween pop = first.Merged
            ? first.Sequence.transform.DOScale(first.BaseScale * 1.42f, .12f).SetEase(Ease.OutQuad).SetLoops(2, LoopType.Yoyo).SetTarget(this)
            : first.Sequence.transform.DOScale(first.BaseScale, .24f).SetEase(Ease.OutQuad).SetTarget(this);
        if (first.Stage == 2)
        {
            // A stage-2 face claims a progress slot right away, before its star lands, so spawning
            // and input stop as soon as every needed star is on its way.
            bool reserved = progress.Reserve();
            if (progress.FullyReserved) SetInput(false);
            yield return new WaitForSeconds(1);
            var from = first.Root.position;
            RemoveFace(first);
            // A star flies only when Reserve succeeded; the face is removed either way.
            if (reserved && !ending) yield return StartCoroutine(FallingStar(from));
            yield break;
        }
        while (pop.IsActive() && !pop.IsComplete()) yield return null;
        // The face's own old destination is ignored when looking for a new slot; if none is found
        // it returns to the old one.
        if (TryDestination(first, out Vector2 dest)) first.Destination = dest;
        first.Movement = first.Root.DOMove(first.Destination, Mathf.Max(.15f, Vector2.Distance(center, first.Destination) / emojiSpeed))
            .SetEase(Ease.Linear).SetTarget(this);
        first.Busy = false;
        first.Events.canProces = canClick && !ending;
    }

    private IEnumerator WrongPair(Face first, Face second)
    {
        SetInput(false);
        if (badFXClip != null) badFXClip.Play();
        // Hit reports whether this loss ends the game; input stays off until it is known.
        bool failed = progress.Hit(wrongAnswerProgressLoss);
        AnimateProgress();
        // Opposite punch rotations shake the two faces apart visually.
        first.Sequence.transform.DOPunchRotation(Vector3.forward * 12, .35f, 6, .5f).SetTarget(this);
        second.Sequence.transform.DOPunchRotation(Vector3.back * 12, .35f, 6, .5f).SetTarget(this);
        if (failed)
        {
            yield return StartCoroutine(Finish(false));
            yield break;
        }
        yield return new WaitForSeconds(.4f);
        // Input comes back after 0.4 s, unless the game ended or all stars are already reserved.
        if (!ending && !progress.FullyReserved) SetInput(true);
    }

    private bool TryDestination(Face except, out Vector2 destination)
    {
        destinations.Clear();
        // Spacing is checked against destinations, not current positions, so faces still moving
        // keep their slots.
        foreach (var face in faces)
            if (face != except) destinations.Add(face.Destination);
        return Cap6Game2Rules.TryPlace(random, playArea, spacing, destinations, out destination);
    }

    private void RemoveFace(Face face)
    {
        face.Events.canProces = false;
        face.Events.MouseEvent -= FaceMouse;
        // Removing the face from both lookups before destroying the root stops FaceMouse from
        // finding it again.
        clickableFaces.Remove(face.Sequence.gameObject);
        faces.Remove(face);
        Destroy(face.Root.gameObject);
    }

    private IEnumerator AmbientSparkles()
    {
        while (!ending)
        {
            // A sparkle appears every 0.5 to 1 s at a random point inside the screen, above padure
            // and below the top strip.
            yield return new WaitForSeconds(Mathf.Lerp(.5f, 1f, (float)random.NextDouble()));
            if (ending) yield break;
            Vector3 position = new Vector3(Mathf.Lerp(left + .7f, right - .7f, (float)random.NextDouble()),
                Mathf.Lerp(Mathf.Max(bottom + .7f, padure.bounds.max.y + 1.2f), top - 1.2f, (float)random.NextDouble()), 0);
            StartCoroutine(ShowSparkle(position));
        }
    }

    private IEnumerator ShowSparkle(Vector3 position)
    {
        var effect = Instantiate(sparkleEffectPrefab, position, Quaternion.identity, transform);
        sparkles.Add(effect);
        // The copy is reset to a one-shot, 0.7 s effect that emits a single particle; stopAction
        // None leaves destruction to the code below.
        effect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = effect.main;
        main.loop = false;
        main.duration = .7f;
        main.stopAction = ParticleSystemStopAction.None;
        effect.Play(true);
        effect.Emit(1);
        while (effect != null && effect.IsAlive(true)) yield return null;
        sparkles.Remove(effect);
        if (effect != null) Destroy(effect.gameObject);
    }

    private IEnumerator FallingStar(Vector3 start)
    {
        var star = Instantiate(steaCazatoarePrefab, start, Quaternion.identity, transform);
        var renderer = star.GetComponent<SpriteRenderer>();
        var color = renderer.color;
        color.a = 1;
        renderer.color = color;
        renderer.sortingLayerID = emopjiPrefab.children[0].GetComponent<SpriteRenderer>().sortingLayerID;
        renderer.sortingOrder = 10;
        // A glow sprite follows the star, drawn just above padure, and it pulses and fades on its
        // own.
        var glow = new GameObject("Lumina stelei").AddComponent<SpriteRenderer>();
        glow.transform.SetParent(star.transform, false);
        glow.sprite = glowSprite;
        glow.color = new Color(1f, .91f, .3f, .65f);
        glow.sortingLayerID = padure.sortingLayerID;
        glow.sortingOrder = padure.sortingOrder + 1;
        glow.transform.localScale = Vector3.one * 4;
        var trail = star.AddComponent<TrailRenderer>();
        trail.sharedMaterial = trailMaterial;
        trail.sortingLayerID = renderer.sortingLayerID;
        trail.sortingOrder = renderer.sortingOrder - 1;
        trail.time = .5f;
        trail.minVertexDistance = .04f;
        trail.startWidth = .34f;
        trail.endWidth = 0;
        trail.numCapVertices = trail.numCornerVertices = 4;
        trail.startColor = new Color(1f, .95f, .5f, .8f);
        trail.endColor = new Color(1f, .8f, .12f, 0);
        // The landing x stays one unit inside the screen and 0.7 inside padure's horizontal
        // bounds.
        float minX = Mathf.Max(left + 1, padure.bounds.min.x + .7f), maxX = Mathf.Min(right - 1, padure.bounds.max.x - .7f);
        
        float targetX = Mathf.Lerp(minX, maxX, (float)random.NextDouble());
        var end = new Vector3(targetX, Mathf.Max(bottom + .6f, padure.bounds.center.y - .55f), start.z);
        // The control point sits 2 units above the start and 1.2 past the midpoint toward the
        // target, so the path rises before it falls.
        var control = new Vector3((start.x + targetX) * .5f + (targetX > start.x ? 1.2f : -1.2f), start.y + 2f, start.z);
        if (fallingStarFXClip != null) fallingStarFXClip.Play();
        float duration = 1.65f, elapsed = 0;
        while (elapsed < duration)
        {
            float t = Mathf.Clamp01(elapsed / duration);
            star.transform.position = Cap6Game2Rules.Arc(start, control, end, t);
            // The star turns one full clockwise turn over the 1.65 s flight; the glow swells from
            // 4 to 5.5 and back.
            star.transform.rotation = Quaternion.Euler(0, 0, -360 * t);
            glow.transform.localScale = Vector3.one * (4f + Mathf.Sin(t * Mathf.PI) * 1.5f);
            elapsed += Time.deltaTime;
            yield return null;
        }
        star.transform.position = end;
        trail.emitting = false;
        // The star is hidden but kept alive so its trail can finish and its glow can fade.
        renderer.enabled = false;
        if (ending)
        {
            Destroy(star);
            yield break;
        }
        // Only the star's arrival adds real progress; Complete is checked after the fade to decide
        // the win.
        progress.Arrive();
        if (goodFXClip != null) goodFXClip.Play();
        SpawnGoodEffect(end);
        AnimateProgress();
        var fade = glow.DOFade(0, .5f).SetTarget(this);
        while (fade.IsActive() && !fade.IsComplete()) yield return null;
        Destroy(star);
        if (progress.Complete && !ending) yield return StartCoroutine(Finish(true));
    }

    private void CreateVisualAssets()
    {
        whiteSprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1), Vector2.one * .5f, 1f);
        // Same white pixel as whiteSprite, but pivoted at its left edge so scaling x makes the
        // fill grow rightward from barLeft.
        fillSprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1), new Vector2(0, .5f), 1f);
        glowTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        var pixels = new Color[64 * 64];
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
            {
                // Distance from the texture centre, normalised so 1 is the inner edge; alpha is (1
                // - d) squared, so a pixel halfway out (d = 0.5) gets 0.25.
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(31.5f, 31.5f)) / 31.5f;
                float alpha = Mathf.Pow(Mathf.Clamp01(1 - distance), 2f);
                pixels[y * 64 + x] = new Color(1f, 1f, 1f, alpha);
            }
        glowTexture.SetPixels(pixels);
        glowTexture.Apply();
        glowTexture.wrapMode = TextureWrapMode.Clamp;
        // At 64 pixels per unit the glow sprite is one unit wide; FallingStar scales it to about
        // 4.
        glowSprite = Sprite.Create(glowTexture, new Rect(0, 0, 64, 64), Vector2.one * .5f, 64f);
        // A copy of the face material with a white texture, used by the falling-star trails;
        // OnDestroy frees it.
        trailMaterial = new Material(emopjiPrefab.children[0].GetComponent<SpriteRenderer>().sharedMaterial);
        trailMaterial.mainTexture = Texture2D.whiteTexture;
    }

    private void CreateProgressBar()
    {
        // Bar width is 32% of the screen capped at 5.5; a 20-unit screen gives 6.4, which is
        // capped to 5.5.
        barWidth = Mathf.Min(5.5f, (right - left) * .32f);
        float centerX = (left + right) * .5f + .7f;
        barLeft = centerX - barWidth * .5f;
        float y = top - .55f;
        int layer = padure.sortingLayerID;
        // Border, background, fill and smile use sorting orders 100 to 103 on padure's layer so
        // they stack in that order.
        CreateBarSprite("Chenar progres", whiteSprite, new Color(1, .94f, .65f),
            new Vector3(centerX, y, 0), new Vector3(barWidth + .18f, .53f, 1), layer, 100);
        CreateBarSprite("Fundal progres", whiteSprite, new Color(.15f, .25f, .3f),
            new Vector3(centerX, y, 0), new Vector3(barWidth, .35f, 1), layer, 101);
        progressFill = CreateBarSprite("Progres galben", fillSprite, new Color(1, .8f, .08f),
            new Vector3(barLeft, y, 0), new Vector3(0, .35f, 1), layer, 102).transform;
        for (int i = 0; i < progressFaces.Length; i++)
            progressFaces[i] = emopjiPrefab.children[i].GetComponent<SpriteRenderer>().sprite;
        progressSmileRenderer = CreateBarSprite("Zambet progres", progressFaces[0], Color.white,
            new Vector3(barLeft, y, 0), Vector3.one * .27f, layer, 103);
        progressSmile = progressSmileRenderer.transform;
        SetProgressVisual(progress.Fraction);
    }

    private SpriteRenderer CreateBarSprite(string label, Sprite sprite, Color color, Vector3 position, Vector3 scale,
        int layer, int order)
    {
        var result = new GameObject(label).AddComponent<SpriteRenderer>();
        result.transform.SetParent(transform, false);
        result.transform.position = position;
        result.transform.localScale = scale;
        result.sprite = sprite;
        result.color = color;
        result.sortingLayerID = layer;
        result.sortingOrder = order;
        return result;
    }

    private void AnimateProgress()
    {
        // Any running fill tween is killed and the new one starts from the value on screen, so
        // repeated updates never jump.
        if (fillTween != null && fillTween.IsActive()) fillTween.Kill();
        fillTween = DOVirtual.Float(displayedProgress, progress.Fraction, .4f, SetProgressVisual).SetTarget(this);
    }

    private void SetProgressVisual(float value)
    {
        displayedProgress = value;
        progressFill.localScale = new Vector3(barWidth * value, .35f, 1);
        progressSmile.position = new Vector3(barLeft + barWidth * value, progressSmile.position.y, 0);
        // Mood by fill level: below 0.5 uses face 0, below 0.8 face 1, otherwise face 2; 0.6 shows
        // face 1.
        int emotion = value < .5f ? 0 : value < .8f ? 1 : 2;
        progressSmileRenderer.sprite = progressFaces[emotion];
    }

    private void SpawnGoodEffect(Vector3 position)
    {
        if (goodEffectPrefab != null) Instantiate(goodEffectPrefab, position, Quaternion.identity, transform);
    }

    private void SetInput(bool value)
    {
        canClick = value;
        // A face accepts mouse events only when input is on and the face is both ready and not
        // locked in a merge.
        foreach (var face in faces) face.Events.canProces = value && face.Ready && !face.Busy;
    }

    private IEnumerator Finish(bool good)
    {
        // Guards against a second Finish, since a failed wrong pair and a completed star can both
        // call it.
        if (ending) yield break;
        ending = true;
        SetInput(false);
        Select(null);
        foreach (var face in faces)
            if (face.Movement != null && face.Movement.IsActive()) face.Movement.Kill();
        while (fillTween != null && fillTween.IsActive() && !fillTween.IsComplete()) yield return null;
        yield return new WaitForSeconds(good ? 1.5f : .7f);
        die(good ? 1 : 0);
    }

    private bool ValidateSetup()
    {
        // Mirrors the inspector limits and needs exactly three stage children, one per stage index
        // used by setCurrentChildIndex and the progress faces.
        bool valid = gameCamera != null && gameCamera.orthographic && padure != null && padure.sprite != null &&
            emopjiPrefab != null && emopjiPrefab.children != null && emopjiPrefab.children.Length == 3 &&
            emopjiPrefab.GetComponent<Collider2D>() != null && steaAparePrefab != null && steaCazatoarePrefab != null &&
            starsToFinish > 0 && maxEmojis >= 4 && addEmojiInterval >= .5f && emojiSpeed > 0 && mergeSpeed > 0 &&
            wrongAnswerProgressLoss > 0 && wrongAnswerProgressLoss <= 1 && starHoldDuration >= 1 && starHoldDuration <= 2;
        if (valid)
        {
            foreach (var child in emopjiPrefab.children) valid &= child != null && child.GetComponent<SpriteRenderer>() != null;
            valid &= steaAparePrefab.GetComponent<SpriteRenderer>() != null && steaCazatoarePrefab.GetComponent<SpriteRenderer>() != null;
        }
        if (!valid)
            Debug.LogError("Cap6Game2: verifica referintele SCRIPT (camera, padure, emoji si stele) si valorile de progres.", this);
        return valid;
    }

    private void OnDisable()
    {
        // Tearing down stops all coroutines and all tweens targeted at this, so nothing keeps
        // moving objects after the component is off.
        shuttingDown = true;
        SetInput(false);
        StopAllCoroutines();
        DOTween.Kill(this);
        foreach (var face in faces) if (face.Events != null) face.Events.MouseEvent -= FaceMouse;
        foreach (var effect in sparkles)
            if (effect != null)
            {
                effect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                Destroy(effect.gameObject);
            }
        sparkles.Clear();
    }

    private void OnDestroy()
    {
        // Sprites, the glow texture and the trail material are made at runtime and are freed here.
        if (whiteSprite != null) Destroy(whiteSprite);
        if (fillSprite != null) Destroy(fillSprite);
        if (glowSprite != null) Destroy(glowSprite);
        if (glowTexture != null) Destroy(glowTexture);
        if (trailMaterial != null) Destroy(trailMaterial);
    }

    /// <summary>
    /// State for one emoji. Ready is set after the reveal and Busy during a merge; Merged marks a
    /// locked face or one at stage 2. Destination is the slot it holds for spacing checks.
    /// </summary>
    private sealed class Face
    {
        public Transform Root;
        public ObjectSequence Sequence;
        public MouseEventSystem Events;
        public SpriteRenderer[] Sprites;
        public Color[] BaseColors;
        public Vector3 Destination, BaseScale;
        public int Stage;
        public float Phase;
        public bool Ready, Busy, Hovered, Selected, Merged;
        public Tween Movement;
    }
}
