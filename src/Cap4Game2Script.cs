/*
 * Runs a three-choice matching game: each round shows one floating half with a shadow, three boxes
 * offer candidate halves, and the player clicks the box whose half completes it. Start validates
 * the scene, caches sprites and transforms, builds the round list and starts DoStart. DoStart lays
 * out the current round and enables input. BoxClicked then hands off to GoodAnswer or BadAnswer,
 * and GoodAnswer calls DoStart again for the next round. Every tween is targeted at this component
 * so OnDisable can kill them all at once, and AwaitTween turns tweens into coroutine waits.
 */
using System.Collections;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class Cap4Game2Script : MainGameScript
{
    /// <summary>
    /// Passed to Cap4Game2Rounds.Build as its second argument. ValidateSetup accepts only values
    /// from 1 to 8.
    /// </summary>
    [SerializeField] public int ture = 6;
    [SerializeField] public LifeHUD lifeHUD;
    [SerializeField] public AudioClip goodFX, badFX, alunaJoinFX, godRayFX;
    [SerializeField] public ParticleSystemCleaner goodEffectPrefab;
    [SerializeField] public ParticleSystem ghindaGlow;
    [SerializeField] public Animator veveritaAnimator;
    [SerializeField] public ObjectSequence ghindaIntreaga, ghindaJumatate, ghindaShadow;
    [SerializeField] public GameObject[] boxes;
    [SerializeField] public ObjectSequence[] boxGhinde, boxBackgrounds;
    [SerializeField] public GameObject[] boxPressedEffects;

    private bool canClick;
    /// <summary>
    /// One flag per box, set when that box was a wrong answer in the current round. A flagged box
    /// ignores clicks until DoStart clears the flags.
    /// </summary>
    private readonly bool[] rejectedAnswers = new bool[3];
    private readonly MouseEventSystem[] boxEvents = new MouseEventSystem[3];
    private readonly SpriteRenderer[][] optionSprites = new SpriteRenderer[3][];
    private readonly Vector3[] boxScales = new Vector3[3], optionScales = new Vector3[3], optionPositions = new Vector3[3];
    /// <summary>
    /// Sized 8 to match the 8 children ValidSequence requires of ghindaIntreaga. They hold each
    /// whole sprite's original sorting, because GoodAnswer lifts one sprite to the celebration
    /// layer.
    /// </summary>
    private readonly int[] wholeLayers = new int[8], wholeOrders = new int[8];
    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, alunaJoinFXClip, godRayFXClip;
    private SpriteRenderer[] halfSprites, shadowSprites, wholeSprites;
    private Transform floatingRoot;
    private Vector3 floatingHome, halfPosition, halfScale, shadowPosition, shadowScale, wholeScale;
    private Vector3 glowPosition, glowScale;
    private Tween floatingTween, rayRotation, glowPulseTween;
    private Coroutine idleRoutine, glowRoutine;
    private Cap4Game2Rounds.Round[] rounds;
    private int roundIndex, backgroundCount;
    private GameObject flyingHalf;
    private SpriteRenderer darkScreen;
    private Sprite whiteSprite;
    private Mesh rayMesh;
    private MeshRenderer rayRenderer;
    private Material rayMaterial;
    private Color[] rayColors;
    private int celebrationLayer;
    /// <summary>
    /// Base order on the celebration layer, with offsets layered back to front: dark screen +0,
    /// rays +1, whole sprite +2, flying half +3, particles +4.
    /// </summary>
    private const int CelebrationOrder = 100;

    private void Start()
    {
        // On a failed check nothing is initialised and no round starts. The error is logged inside
        // ValidateSetup.
        if (!ValidateSetup())
            return;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = RegisterSound(goodFX);
        badFXClip = RegisterSound(badFX);
        alunaJoinFXClip = RegisterSound(alunaJoinFX);
        godRayFXClip = RegisterSound(godRayFX);
        halfSprites = CacheSprites(ghindaJumatate);
        shadowSprites = CacheSprites(ghindaShadow);
        wholeSprites = CacheSprites(ghindaIntreaga);
        // Saves the scene's sorting so DoStart can undo the change GoodAnswer makes to one whole
        // sprite.
        for (int i = 0; i < wholeSprites.Length; i++)
        {
            wholeLayers[i] = wholeSprites[i].sortingLayerID;
            wholeOrders[i] = wholeSprites[i].sortingOrder;
        }
        floatingHome = ghindaIntreaga.transform.position;
        floatingRoot = new GameObject("Ghinda plutitoare").transform;
        floatingRoot.SetParent(transform, false);
        floatingRoot.position = floatingHome;
        // Passing true keeps world positions, so the four objects keep their place on screen. From
        // now on they move together with floatingRoot, which the bob tween drives.
        ghindaJumatate.transform.SetParent(floatingRoot, true);
        ghindaShadow.transform.SetParent(floatingRoot, true);
        ghindaIntreaga.transform.SetParent(floatingRoot, true);
        ghindaGlow.transform.SetParent(floatingRoot, true);
        // Positions and scales are cached in floatingRoot's local space. DoStart mirrors them from
        // these originals every round rather than flipping the current values.
        halfPosition = ghindaJumatate.transform.localPosition;
        halfScale = ghindaJumatate.transform.localScale;
        shadowPosition = ghindaShadow.transform.localPosition;
        shadowScale = ghindaShadow.transform.localScale;
        wholeScale = ghindaIntreaga.transform.localScale;
        glowPosition = ghindaGlow.transform.localPosition;
        glowScale = ghindaGlow.transform.localScale;
        var main = ghindaGlow.main;
        main.loop = true;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        // Hierarchy scaling lets the transform scale pulses in PulseGlow resize the particles.
        // Local simulation keeps the particles with the bobbing root.
        main.scalingMode = ParticleSystemScalingMode.Hierarchy;
        backgroundCount = boxBackgrounds[0].children.Length;
        // The celebration overlay shares the hearts' sorting layer. This must be set before
        // CreateCelebration, which reads it.
        celebrationLayer = lifeHUD.hearts[0].sortingLayerID;
        CreateCelebration();
        for (int i = 0; i < boxes.Length; i++)
        {
            optionSprites[i] = CacheSprites(boxGhinde[i]);
            boxScales[i] = boxes[i].transform.localScale;
            optionScales[i] = boxGhinde[i].transform.localScale;
            optionPositions[i] = boxGhinde[i].transform.localPosition;
            // Double clicks are disabled. Only CLICK events are acted on, in BoxClicked.
            boxEvents[i] = boxes[i].GetOrAddComponent<MouseEventSystem>();
            boxEvents[i].hasDoubleClick = false;
            boxEvents[i].MouseEvent += BoxClicked;
        }
        // A System.Random is seeded from Unity's Random so Build receives its own generator. The
        // third and fourth arguments are the counts of half types and box backgrounds.
        rounds = Cap4Game2Rounds.Build(new System.Random(Random.Range(0, int.MaxValue)), ture, halfSprites.Length, backgroundCount);
        StartCoroutine(DoStart());
    }

    private IEnumerator DoStart()
    {
        SetInput(false);
        // Kills leftover motion and the flying half from the previous round. This matters because
        // GoodAnswer enters here while its own objects are still alive.
        StopMotion();
        if (flyingHalf != null) Destroy(flyingHalf);
        darkScreen.gameObject.SetActive(false);
        rayRenderer.gameObject.SetActive(false);
        floatingRoot.position = floatingHome;
        Cap4Game2Rounds.Round round = rounds[roundIndex];
        ghindaIntreaga.gameObject.SetActive(false);
        ghindaJumatate.setCurrentChildIndex(round.Type);
        ghindaShadow.setCurrentChildIndex(round.Type);
        ghindaIntreaga.setCurrentChildIndex(round.Type);
        ghindaJumatate.gameObject.SetActive(true);
        ghindaShadow.gameObject.SetActive(true);
        // A mirrored round negates the x of cached local positions and scales. For example,
        // halfPosition (0.4, 0.1, 0) becomes (-0.4, 0.1, 0), and the scale's negative x flips the
        // sprite.
        int sign = round.Mirrored ? -1 : 1;
        ghindaJumatate.transform.localPosition = MirrorX(halfPosition, sign);
        ghindaJumatate.transform.localScale = MirrorX(halfScale, sign);
        ghindaShadow.transform.localPosition = MirrorX(shadowPosition, sign);
        ghindaShadow.transform.localScale = MirrorX(shadowScale, sign);
        ghindaIntreaga.transform.localScale = MirrorX(wholeScale, sign);
        ghindaGlow.transform.localPosition = MirrorX(glowPosition, sign);
        ghindaGlow.transform.localScale = glowScale;
        ghindaGlow.gameObject.SetActive(true);
        // Stopping with clear, then playing, restarts the glow without particles left over from
        // the previous round.
        ghindaGlow.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        ghindaGlow.Play(true);
        for (int i = 0; i < wholeSprites.Length; i++)
        {
            wholeSprites[i].sortingLayerID = wholeLayers[i];
            wholeSprites[i].sortingOrder = wholeOrders[i];
        }
        System.Array.Clear(rejectedAnswers, 0, rejectedAnswers.Length);
        foreach (var effect in boxPressedEffects) effect.SetActive(false);
        for (int i = 0; i < boxes.Length; i++)
        {
            boxes[i].transform.localScale = boxScales[i];
            boxBackgrounds[i].setCurrentChildIndex(round.Background);
            boxGhinde[i].transform.localPosition = optionPositions[i];
            boxGhinde[i].transform.localScale = MirrorX(optionScales[i], sign);
            boxGhinde[i].setCurrentChildIndex(round.Options[i]);
            boxGhinde[i].gameObject.SetActive(true);
            // Flipping the scale flips the option around its pivot, not its sprite centre. This
            // shift moves it by the box centre's x minus the sprite centre's x, so the visible
            // half sits centred on its box again.
            if (round.Mirrored)
            {
                Vector3 p = boxGhinde[i].transform.position;
                p.x += boxes[i].transform.position.x - SpriteCenter(optionSprites[i][round.Options[i]]).x;
                boxGhinde[i].transform.position = p;
            }
        }
        // Bobs 0.16 units up and back, 1.65 s each way, without end (loops -1 with yoyo), until
        // StopMotion kills it or GoodAnswer pauses it.
        floatingTween = floatingRoot.DOMoveY(floatingHome.y + 0.16f, 1.65f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).SetTarget(this);
        glowRoutine = StartCoroutine(PulseGlow());
        StartIdle();
        // Input stays off for a short delay after layout, so a click meant for the previous round
        // is not taken.
        yield return new WaitForSeconds(0.25f);
        SetInput(true);
    }

    private void BoxClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        int index = System.Array.IndexOf(boxes, target);
        // IndexOf returns -1 for an object that is not one of the boxes.
        if (index < 0 || rejectedAnswers[index]) return;
        // Input goes off before the coroutines start, so further clicks are dropped until
        // BadAnswer or the next DoStart turns it back on. The press animation runs alongside the
        // answer coroutine.
        SetInput(false);
        StopIdle();
        StartCoroutine(PressBox(index));
        if (index == rounds[roundIndex].Correct) StartCoroutine(GoodAnswer(index));
        else StartCoroutine(BadAnswer(index));
    }

    private IEnumerator PressBox(int index)
    {
        // boxPressedEffects is laid out box by box, backgroundCount entries per box. With
        // backgroundCount 4, box 1 and background 2 give entry 1*4+2 = 6. ValidateSetup checks the
        // length is 3 times the background count.
        GameObject effect = boxPressedEffects[index * backgroundCount + rounds[roundIndex].Background];
        effect.SetActive(true);
        Sequence press = DOTween.Sequence().SetTarget(this);
        // The box shrinks to 94% over 0.07 s, then springs back over 0.14 s.
        press.Append(boxes[index].transform.DOScale(boxScales[index] * 0.94f, 0.07f));
        press.Append(boxes[index].transform.DOScale(boxScales[index], 0.14f).SetEase(Ease.OutBack));
        yield return new WaitForSeconds(0.14f);
        effect.SetActive(false);
    }

    private IEnumerator BadAnswer(int index)
    {
        rejectedAnswers[index] = true;
        Play(badFXClip);
        // The remaining lives are taken from decreaseLifes before the reaction plays. The game
        // ends only after the reaction has finished.
        int lives = lifeHUD.decreaseLifes();
        string reaction = Random.value < 0.5f ? "bad" : "bad2";
        // The reaction is capped at 1.2 s by speeding up the animator. A 2 s clip plays at 2/1.2 ≈
        // 1.67 speed, while a 0.8 s clip keeps speed 1.
        float duration = Mathf.Min(ClipLength(reaction), 1.2f);
        PlaySquirrel(reaction, ClipLength(reaction) / duration);
        yield return new WaitForSeconds(duration);
        // If lives remain, the wrong box stays flagged, and SetInput keeps that box disabled while
        // the other boxes become clickable again.
        if (lives <= 0)
        {
            die(0);
            yield break;
        }
        StartIdle();
        SetInput(true);
    }

    private IEnumerator GoodAnswer(int index)
    {
        Play(goodFXClip);
        PlaySquirrel(Random.value < 0.5f ? "happy" : "happy2");
        // Pausing rather than killing keeps the tween reference, and DoStart kills it through
        // StopMotion. Freezing the bob keeps the jump target below still while the half flies
        // toward it.
        if (floatingTween != null && floatingTween.IsActive()) floatingTween.Pause();
        StopGlowPulse();

        // A new free object copies the chosen option's sprite in world space and is drawn above
        // the dark screen. The original option is hidden so it seems to fly out of its box.
        SpriteRenderer source = optionSprites[index][rounds[roundIndex].Options[index]];
        flyingHalf = new GameObject("Jumătate în zbor");
        flyingHalf.transform.SetParent(transform, false);
        flyingHalf.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
        flyingHalf.transform.localScale = source.transform.lossyScale;
        SpriteRenderer renderer = flyingHalf.AddComponent<SpriteRenderer>();
        renderer.sprite = source.sprite;
        renderer.sharedMaterial = source.sharedMaterial;
        renderer.color = source.color;
        renderer.flipX = source.flipX;
        renderer.flipY = source.flipY;
        renderer.sortingLayerID = celebrationLayer;
        renderer.sortingOrder = CelebrationOrder + 3;
        boxGhinde[index].gameObject.SetActive(false);

        // Solves for the pivot position that puts the copy's sprite centre on the shadow's sprite
        // centre once its rotation tweens to zero. The pivot plus the bounds centre times the
        // scale equals the shadow centre.
        Vector3 targetScale = Vector3.Scale(ghindaJumatate.transform.lossyScale, source.transform.localScale);
        Vector3 targetPosition = SpriteCenter(shadowSprites[rounds[roundIndex].Type]) - Vector3.Scale(source.sprite.bounds.center, targetScale);
        Sequence merge = DOTween.Sequence().SetTarget(this);
        // Jump, scale and rotation are joined, so all three run together for 0.7 s. The jump arcs
        // 0.65 units high in a single hop.
        merge.Join(flyingHalf.transform.DOJump(targetPosition, 0.65f, 1, 0.7f).SetEase(Ease.InOutSine));
        merge.Join(flyingHalf.transform.DOScale(targetScale, 0.7f).SetEase(Ease.InOutSine));
        merge.Join(flyingHalf.transform.DORotate(Vector3.zero, 0.7f));
        yield return AwaitTween(merge);
        Play(alunaJoinFXClip);

        // Index 2 is the third round. The dark screen and rays are shown there and on the last
        // round; other rounds skip both fades.
        bool dramaticReveal = roundIndex == 2 || roundIndex == rounds.Length - 1;
        if (dramaticReveal)
        {
            darkScreen.color = new Color(0, 0, 0, 0);
            darkScreen.gameObject.SetActive(true);
            rayRenderer.transform.position = SpriteCenter(wholeSprites[rounds[roundIndex].Type]);
            rayRenderer.transform.localRotation = Quaternion.identity;
            rayRenderer.gameObject.SetActive(true);
            Play(godRayFXClip);
            SetRayAlpha(0);
            // The rays turn one full circle every 14 s with linear easing, looping until
            // StopMotion kills them.
            rayRotation = rayRenderer.transform.DORotate(new Vector3(0, 0, 360), 14, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1).SetTarget(this);
            Sequence glow = DOTween.Sequence().SetTarget(this);
            // The screen darkens to 65% alpha over 0.25 s while the rays fade up to 0.7 over 0.35
            // s, so the wait ends after the longer of the two.
            glow.Join(darkScreen.DOFade(0.65f, 0.25f));
            glow.Join(DOVirtual.Float(0, 0.7f, 0.35f, SetRayAlpha));
            yield return AwaitTween(glow);
        }
        ghindaJumatate.gameObject.SetActive(false);
        ghindaShadow.gameObject.SetActive(false);
        ghindaGlow.gameObject.SetActive(false);
        Destroy(flyingHalf);
        SpriteRenderer whole = wholeSprites[rounds[roundIndex].Type];
        // The whole sprite moves above the dark screen and rays. DoStart restores its saved
        // sorting on the next round.
        whole.sortingLayerID = celebrationLayer;
        whole.sortingOrder = CelebrationOrder + 2;
        Vector3 finalScale = ghindaIntreaga.transform.localScale;
        // The whole sprite appears at 82% of its mirrored scale and springs back to full size with
        // OutBack.
        ghindaIntreaga.transform.localScale = finalScale * 0.82f;
        ghindaIntreaga.gameObject.SetActive(true);
        SpawnGoodEffect(SpriteCenter(whole));
        yield return AwaitTween(ghindaIntreaga.transform.DOScale(finalScale, 0.35f).SetEase(Ease.OutBack).SetTarget(this));
        yield return new WaitForSeconds(1.6f);
        if (dramaticReveal)
        {
            Sequence hide = DOTween.Sequence().SetTarget(this);
            hide.Join(darkScreen.DOFade(0, 0.4f));
            hide.Join(DOVirtual.Float(0.7f, 0, 0.4f, SetRayAlpha));
            yield return AwaitTween(hide);
        }
        roundIndex++;
        // After the last round the remaining motion is stopped before the game ends. Otherwise the
        // next round runs inside this same coroutine through the nested DoStart.
        if (roundIndex >= rounds.Length) { StopMotion(); die(1); }
        else yield return DoStart();
    }

    private IEnumerator PulseGlow()
    {
        while (true)
        {
            // Pulses come at random intervals of 2.5 to 4.5 s. Each pulse grows the glow to 118%
            // over 0.4 s and shrinks it back over 0.65 s.
            yield return new WaitForSeconds(Random.Range(2.5f, 4.5f));
            Sequence pulse = DOTween.Sequence().SetTarget(this);
            // Kept so StopGlowPulse can kill a pulse that is mid-way.
            glowPulseTween = pulse;
            pulse.Append(ghindaGlow.transform.DOScale(glowScale * 1.18f, 0.4f).SetEase(Ease.InOutSine));
            pulse.Append(ghindaGlow.transform.DOScale(glowScale, 0.65f).SetEase(Ease.InOutSine));
            yield return AwaitTween(pulse);
        }
    }

    private void StartIdle()
    {
        // Stopping first guarantees at most one Idle loop runs at a time.
        StopIdle();
        idleRoutine = StartCoroutine(Idle());
    }

    private IEnumerator Idle()
    {
        // The loop starts on a random one of the two idle states and then alternates, waiting each
        // state's clip length before switching.
        bool alternate = Random.value < 0.5f;
        while (true)
        {
            string state = alternate ? "idle" : "idle_2";
            PlaySquirrel(state);
            yield return new WaitForSeconds(ClipLength(state));
            alternate = !alternate;
        }
    }

    private void StopIdle()
    {
        if (idleRoutine != null) StopCoroutine(idleRoutine);
        idleRoutine = null;
    }

    private void PlaySquirrel(string state, float speed = 1f)
    {
        // WriteDefaultValues resets animated properties, Play restarts the state from time 0 on
        // layer 0, and Update(0) applies that first pose in the same frame.
        veveritaAnimator.WriteDefaultValues();
        veveritaAnimator.speed = speed;
        veveritaAnimator.Play(state, 0, 0f);
        veveritaAnimator.Update(0f);
    }

    private float ClipLength(string state)
    {
        // Looks up the clip whose name equals the state name. The result is at least 0.05 s, so
        // waits never hit zero and BadAnswer never divides by zero. If no clip matches, the result
        // is 1 s.
        foreach (AnimationClip clip in veveritaAnimator.runtimeAnimatorController.animationClips)
            if (clip.name == state) return Mathf.Max(0.05f, clip.length);
        return 1f;
    }

    private void SetInput(bool ready)
    {
        // Once the game is dead, input never turns back on. Each box is enabled only while input
        // is on and the box has not been rejected.
        canClick = ready && !gameIsDead;
        for (int i = 0; i < boxEvents.Length; i++)
            if (boxEvents[i] != null) boxEvents[i].canProces = canClick && !rejectedAnswers[i];
    }

    private void StopGlowPulse()
    {
        if (glowRoutine != null) StopCoroutine(glowRoutine);
        glowRoutine = null;
        if (glowPulseTween != null && glowPulseTween.IsActive()) glowPulseTween.Kill();
        glowPulseTween = null;
        // Resets the glow's scale so an interrupted pulse does not leave it enlarged.
        ghindaGlow.transform.localScale = glowScale;
    }

    private void StopMotion()
    {
        if (floatingTween != null && floatingTween.IsActive()) floatingTween.Kill();
        if (rayRotation != null && rayRotation.IsActive()) rayRotation.Kill();
        floatingTween = rayRotation = null;
        StopGlowPulse();
        StopIdle();
    }

    private void CreateCelebration()
    {
        // A 1x1 white texture at 1 pixel per unit gives a one-unit sprite. Scaling it by 200 makes
        // an overlay about 200 units wide, and its colour alone sets the darkening.
        whiteSprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1);
        GameObject darkObject = new GameObject("Ecran întunecat");
        darkObject.transform.SetParent(transform, false);
        darkObject.transform.localScale = new Vector3(200, 200, 1);
        darkScreen = darkObject.AddComponent<SpriteRenderer>();
        darkScreen.sprite = whiteSprite;
        darkScreen.color = Color.clear;
        darkScreen.sortingLayerID = celebrationLayer;
        darkScreen.sortingOrder = CelebrationOrder;
        darkObject.SetActive(false);

        GameObject rayObject = new GameObject("God rays");
        rayObject.transform.SetParent(transform, false);
        rayMesh = new Mesh { name = "Raze radiale ghindă" };
        // Twelve rays, each its own triangle of three vertices: the centre plus two points on
        // either side of the ray's angle. Rays are 30 degrees apart. Even rays are wider (±0.12
        // rad) and longer (5.2), odd rays narrower (±0.085 rad) and shorter (4.3).
        Vector3[] vertices = new Vector3[36];
        int[] triangles = new int[36];
        rayColors = new Color[36];
        for (int i = 0; i < 12; i++)
        {
            float angle = i * Mathf.PI * 2f / 12;
            float half = i % 2 == 0 ? 0.12f : 0.085f;
            float length = i % 2 == 0 ? 5.2f : 4.3f;
            vertices[i * 3] = Vector3.zero;
            vertices[i * 3 + 1] = new Vector3(Mathf.Cos(angle - half), Mathf.Sin(angle - half), 0) * length;
            vertices[i * 3 + 2] = new Vector3(Mathf.Cos(angle + half), Mathf.Sin(angle + half), 0) * length;
            for (int j = 0; j < 3; j++) triangles[i * 3 + j] = i * 3 + j;
        }
        rayMesh.vertices = vertices;
        rayMesh.triangles = triangles;
        rayMesh.uv = new Vector2[36];
        rayMesh.RecalculateBounds();
        rayObject.AddComponent<MeshFilter>().sharedMesh = rayMesh;
        rayRenderer = rayObject.AddComponent<MeshRenderer>();
        // Copies the first whole sprite's material with a white texture, so only the vertex
        // colours from SetRayAlpha tint the rays.
        rayMaterial = new Material(wholeSprites[0].sharedMaterial);
        rayMaterial.mainTexture = Texture2D.whiteTexture;
        rayRenderer.sharedMaterial = rayMaterial;
        rayRenderer.sortingLayerID = celebrationLayer;
        rayRenderer.sortingOrder = CelebrationOrder + 1;
        SetRayAlpha(0);
        rayObject.SetActive(false);
    }

    private void SetRayAlpha(float alpha)
    {
        for (int i = 0; i < rayColors.Length; i++)
            rayColors[i] = new Color(1, 0.9f, 0.55f, i % 3 == 0 ? alpha : 0f);
        rayMesh.colors = rayColors;
    }

    private void SpawnGoodEffect(Vector3 position)
    {
        if (goodEffectPrefab == null) return;
        // The effect is parented to this object, and every particle renderer in it is drawn
        // topmost on the celebration layer.
        ParticleSystemCleaner effect = Instantiate(goodEffectPrefab, position, Quaternion.identity, transform);
        foreach (ParticleSystemRenderer renderer in effect.GetComponentsInChildren<ParticleSystemRenderer>(true))
        {
            renderer.sortingLayerID = celebrationLayer;
            renderer.sortingOrder = CelebrationOrder + 4;
        }
    }

    private static SpriteRenderer[] CacheSprites(ObjectSequence sequence)
    {
        // Turns off random start and shows child 0, so the sequence starts from a known state.
        // Each child's SpriteRenderer is cached at its child index, which is how round types and
        // option indexes look them up.
        sequence.startRandom = false;
        sequence.setCurrentChildIndex(0);
        SpriteRenderer[] sprites = new SpriteRenderer[sequence.children.Length];
        for (int i = 0; i < sprites.Length; i++) sprites[i] = sequence.children[i].GetComponent<SpriteRenderer>();
        return sprites;
    }

    private static Vector3 MirrorX(Vector3 value, int sign)
    {
        value.x *= sign;
        return value;
    }

    private static Vector3 SpriteCenter(SpriteRenderer sprite)
    {
        // Converts the sprite's local bounds centre to world space, so flips, scale and rotation
        // of the renderer are taken into account.
        return sprite.transform.TransformPoint(sprite.sprite.bounds.center);
    }

    private SoundClip RegisterSound(AudioClip clip)
    {
        // A missing clip yields null, and Play skips null clips, so each sound is optional.
        return clip != null ? sManager.addSound(clip, "SFX") : null;
    }

    private static void Play(SoundClip clip)
    {
        if (clip != null) clip.Play();
    }

    private static IEnumerator AwaitTween(Tween tween)
    {
        while (tween != null && tween.IsActive() && !tween.IsComplete()) yield return null;
    }

    private bool ValidateSetup()
    {
        // The sequences need exactly 8 children, matching the 8-entry sorting arrays. The scene
        // must have exactly three boxes, because the per-box arrays are fixed at length 3.
        bool ok = lifeHUD != null && lifeHUD.hearts != null && lifeHUD.hearts.Length > 0 && veveritaAnimator != null && veveritaAnimator.runtimeAnimatorController != null && ghindaGlow != null && boxes != null && boxes.Length == 3 && boxGhinde != null && boxGhinde.Length == 3 && boxBackgrounds != null && boxBackgrounds.Length == 3 && ValidSequence(ghindaIntreaga, 8) && ValidSequence(ghindaJumatate, 8) && ValidSequence(ghindaShadow, 8) && ture >= 1 && ture <= 8;
        if (ok)
        {
            foreach (SpriteRenderer heart in lifeHUD.hearts) ok &= heart != null;
            int backgrounds = boxBackgrounds[0] != null && boxBackgrounds[0].children != null ? boxBackgrounds[0].children.Length : 0;
            // Background sequences may have any count above zero, but every box must have the same
            // count as box 0. There must be one press effect per box and background.
            ok &= backgrounds > 0 && boxPressedEffects != null && boxPressedEffects.Length == 3 * backgrounds;
            for (int i = 0; i < 3; i++)
                ok &= boxes[i] != null && boxes[i].GetComponent<Collider2D>() != null && ValidSequence(boxGhinde[i], 8) && ValidSequence(boxBackgrounds[i], backgrounds, false);
            if (boxPressedEffects != null) foreach (GameObject effect in boxPressedEffects) ok &= effect != null;
            foreach (string state in new[] { "idle", "idle_2", "happy", "happy2", "bad", "bad2" })
                ok &= veveritaAnimator.HasState(0, Animator.StringToHash(state));
        }
        if (!ok) Debug.LogError("cap4game2: verifică referințele din SCRIPT: 8 tipuri în fiecare ObjectSequence, 3 box-uri și efectele lor de apăsare, cele 6 animații ale veveriței.", this);
        return ok;
    }

    private static bool ValidSequence(ObjectSequence sequence, int count, bool needsSprite = true)
    {
        // Returns false for an empty sequence, for a null child, and, when needsSprite is set, for
        // a child without a sprite and material.
        if (sequence == null || sequence.children == null || sequence.children.Length != count || count == 0) return false;
        foreach (GameObject child in sequence.children)
        {
            if (child == null) return false;
            if (needsSprite)
            {
                SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();
                if (renderer == null || renderer.sprite == null || renderer.sharedMaterial == null) return false;
            }
        }
        return true;
    }

    private void OnDisable()
    {
        canClick = false;
        StopAllCoroutines();
        // Removes every tween that was created with SetTarget(this). Coroutines waiting on them
        // through AwaitTween would end, but StopAllCoroutines has already stopped them.
        DOTween.Kill(this);
    }

    private void OnDestroy()
    {
        foreach (var eventSystem in boxEvents) if (eventSystem != null) eventSystem.MouseEvent -= BoxClicked;
        // The sprite, mesh and material created at runtime belong to this component, so they are
        // destroyed with it. Unsubscribing means a box that outlives it will not call BoxClicked
        // on it.
        if (whiteSprite != null) Destroy(whiteSprite);
        if (rayMesh != null) Destroy(rayMesh);
        if (rayMaterial != null) Destroy(rayMaterial);
    }
}
