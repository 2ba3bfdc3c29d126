/*
 * Runs a two-level matching game: each level raises animal cards, their shadows and one more food
 * box than there are animals, flips the boxes to show foods, then plays a spoken request for one
 * animal at a time. The player taps the requested animal, which stays enlarged as the selection,
 * and then the box holding that animal's food; a wrong animal or a wrong box costs a life through
 * the LifeHUD. Start validates the inspector wiring, records each card's rest position and scale,
 * and hooks mouse events; DoStart builds a level, RevealLevel animates it and SpeakRequest unlocks
 * input. CompletePair moves to the next request, starts the second level or ends the game, while a
 * coroutine plays snow at random intervals and OnDestroy tears everything down.
 */
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cap.1 · Joc 3 — Prieteniile animalelor.
/// Două niveluri: 3, apoi 4 animale. Fiecare animal cere un singur aliment,
/// distribuit aleator în cutii; un aliment suplimentar rămâne în plus.
/// </summary>
public class Cap1Game3Script : MainGameScript
{
    /// <summary>
    /// Its decreaseLifes result decides whether a wrong answer ends the game.
    /// </summary>
    public LifeHUD lifeHUD;

    public AudioClip goodFX, badFX, cardTurnFX;
    /// <summary>
    /// Indexed by animal type, in the same order as requests; ValidateSetup requires exactly one
    /// clip per request.
    /// </summary>
    [Tooltip("In ordine: veverita, vulpe, caprioara, arici, iepure, urs, mistret.")]
    public AudioClip[] requestAudio;
    public ParticleSystemCleaner goodEffectPrefab;
    public ParticleSystem snowParticleSystem;
    /// <summary>
    /// Needed only when snow is assigned; its sprite becomes the mask that limits where snow is
    /// visible.
    /// </summary>
    [SerializeField] private SpriteRenderer animalsBackground;

    public GameObject[] levels;
    public ObjectSequence[] level1Boxes, level1Foods, level1Animals;
    public MultiDimensionalSpriteArray[] level1BoxCadre;
    public ObjectSequence[] level2Boxes, level2Foods, level2Animals;
    public MultiDimensionalSpriteArray[] level2BoxCadre;
    /// <summary>
    /// Shadows are paired with animals by index, rise with them and are hidden when their animal is
    /// fed.
    /// </summary>
    [SerializeField] private GameObject[] level1Shadows = new GameObject[3];
    [SerializeField] private GameObject[] level2Shadows = new GameObject[4];

    [Header("Animation timing")]
    [SerializeField] private float riseDuration = 0.45f;
    [SerializeField] private float cardDelay = 0.12f;
    [SerializeField] private float flipDuration = 0.4f;
    /// <summary>
    /// Distance, in local units, that cards start below their rest position; PrepareEntry uses at
    /// least 1.
    /// </summary>
    [SerializeField] private float entryOffset = 12f;

    [Header("Occasional snow")]
    [SerializeField] private Vector2 snowPauseSeconds = new Vector2(5f, 10f);
    [SerializeField] private Vector2 snowDurationSeconds = new Vector2(2f, 4f);

    public GameObject relistenButton;

    private bool canClick;
    private int levelIndex;

    private SoundManager sManager;
    private SoundClip goodFXClip, badFXClip, cardTurnFXClip;
    private SoundClip[] requestClips;

    /// <summary>
    /// Maps an animal type to its food type; the values are a permutation of 0..6, so no two
    /// animals share a food and each request has exactly one matching box.
    /// </summary>
    private readonly int[] foodForAnimal = { 5, 6, 3, 0, 1, 2, 4 };
    private readonly string[] requests =
    {
        "Veverița vrea alune.", "Vulpea mănâncă pești.", "Căprioara savurează iarbă proaspătă.",
        "Ariciul poftește câteva ciuperci.", "Iepurașul ronțăie trifoi.", "Ursul dorește fructe de pădure.",
        "Mistrețului îi plac ghindele."
    };

    private const float SnowBottomInset = 0.15f;
    private EduUtils.Events.MouseEventSystem relistenEvent;
    private ObjectSequence[] activeBoxes, activeFoods, activeAnimals;
    private GameObject[] activeShadows;
    private SpriteMask snowMask;
    private MultiDimensionalSpriteArray[] activeCadre;
    private int[] animalTypes, foodTypes;
    /// <summary>
    /// Marks animal slots already fed; AnimalClicked ignores them.
    /// </summary>
    private bool[] matched;
    /// <summary>
    /// animalOrder is a shuffled list of all seven animal types, drawn once per game; requestOrder
    /// is the shuffled order in which the current level's animal slots are asked for.
    /// </summary>
    private List<int> animalOrder = new List<int>(), requestOrder = new List<int>();
    private int requestIndex, selectedAnimal = -1;
    private List<SequenceMouseEvent> boxEvents = new List<SequenceMouseEvent>(), animalEvents = new List<SequenceMouseEvent>();
    /// <summary>
    /// Rest local position and scale of each card and shadow, recorded before any entry animation
    /// moves them.
    /// </summary>
    private Dictionary<Transform, Vector3> positions = new Dictionary<Transform, Vector3>(), scales = new Dictionary<Transform, Vector3>();
    /// <summary>
    /// Every sequence or tween started here is kept so OnDestroy can kill it.
    /// </summary>
    private List<Tween> ownedTweens = new List<Tween>();

    void Start()
    {
        // Validation runs first because the steps below index the arrays it checks; a failed check
        // disables the component so nothing else runs.
        if (!ValidateSetup())
        {
            enabled = false;
            return;
        }

        Register(level1Boxes, boxEvents, BoxClicked); Register(level2Boxes, boxEvents, BoxClicked);
        Register(level1Animals, animalEvents, AnimalClicked); Register(level2Animals, animalEvents, AnimalClicked);
        // Shadows get rest values too, since PrepareEntry and RevealLevel look them up in the same
        // dictionaries.
        foreach (GameObject[] shadows in new[] { level1Shadows, level2Shadows })
            foreach (GameObject shadow in shadows) { positions[shadow.transform] = shadow.transform.localPosition; scales[shadow.transform] = shadow.transform.localScale; }
        // Food sequences get their child set explicitly in DoStart.
        foreach (var sequence in level1Foods) sequence.startRandom = false;
        foreach (var sequence in level2Foods) sequence.startRandom = false;
        // One shuffle for the whole game: level 1 takes the first three types and level 2 the next
        // four, so no animal appears twice.
        for (int i = 0; i < requests.Length; i++) animalOrder.Add(i);
        Shuffle(animalOrder);
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");
        cardTurnFXClip = sManager.addSound(cardTurnFX, "SFX");
        requestClips = sManager.addSounds(requestAudio, "VOICE").ToArray();
        relistenEvent = relistenButton.GetOrAddComponent<MouseEventSystem>();
        relistenEvent.MouseEvent += RelistenButtonClicked;
        levelIndex = 0;
        DoStart();

        // Snow is optional; without it no mask or coroutine is created.
        if (snowParticleSystem != null)
        {
            ConfigureSnowMask();
            var snowMain = snowParticleSystem.main;
            snowMain.playOnAwake = false;
            snowMain.loop = true;
            snowMain.stopAction = ParticleSystemStopAction.None;
            snowParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            StartCoroutine(OccasionalSnow());
        }
    }

    private void ConfigureSnowMask()
    {
        // Builds a mask from the background sprite so the snow shows only over it, minus a strip
        // at the bottom.
        var maskObject = new GameObject("Mască ninsoare");
        maskObject.transform.SetParent(animalsBackground.transform, false);
        float spriteHeight = animalsBackground.sprite.bounds.size.y;
        // With a sprite 3 units tall and a centered pivot, the scale is 1 - 0.15/3 = 0.95, giving
        // 2.85 units; shifting up by 0.075 keeps the top edge at 1.5 and raises the bottom edge
        // from -1.5 to -1.35.
        maskObject.transform.localScale = new Vector3(1f, 1f - SnowBottomInset / spriteHeight, 1f);
        maskObject.transform.localPosition = Vector3.up * (SnowBottomInset / 2f);
        snowMask = maskObject.AddComponent<SpriteMask>();
        snowMask.sprite = animalsBackground.sprite;
        snowMask.alphaCutoff = 0.01f;
        var renderer = snowParticleSystem.GetComponent<ParticleSystemRenderer>();
        // The custom range covers only sorting orders one either side of the snow renderer on its
        // layer, so the mask clips the snow and not other sprites.
        snowMask.isCustomRangeActive = true;
        snowMask.backSortingLayerID = renderer.sortingLayerID;
        snowMask.frontSortingLayerID = renderer.sortingLayerID;
        snowMask.backSortingOrder = renderer.sortingOrder - 1;
        snowMask.frontSortingOrder = renderer.sortingOrder + 1;
        renderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
    }

    private IEnumerator OccasionalSnow()
    {
        // Each cycle waits a random pause, snows for a random duration, stops emitting, then waits
        // for the remaining particles to finish before the next pause.
        while (!gameIsDead && snowParticleSystem != null)
        {
            yield return new WaitForSeconds(RandomSnowTime(snowPauseSeconds));
            // The game may end during the pause, so the state is checked again before playing.
            if (gameIsDead || snowParticleSystem == null) yield break;
            snowParticleSystem.Play();
            yield return new WaitForSeconds(RandomSnowTime(snowDurationSeconds));
            if (snowParticleSystem == null) yield break;
            snowParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            while (!gameIsDead && snowParticleSystem != null && snowParticleSystem.IsAlive(true)) yield return null;
        }
    }

    /// <summary>
    /// The lower bound is the smaller end clamped to at least 0.1 and the upper bound is never
    /// below it, so reversed or negative ranges still work: (10, 5) gives a value in 5..10 and (-1,
    /// 0) always gives 0.1.
    /// </summary>
    private static float RandomSnowTime(Vector2 range)
        => Random.Range(Mathf.Max(.1f, Mathf.Min(range.x, range.y)), Mathf.Max(Mathf.Max(.1f, Mathf.Min(range.x, range.y)), Mathf.Max(range.x, range.y)));

    private void DoStart()
    {
        // Input stays locked until SpeakRequest finishes the first request.
        canClick = false;
        foreach (GameObject level in levels) level.SetActive(false);
        activeBoxes = levelIndex == 0 ? level1Boxes : level2Boxes;
        activeFoods = levelIndex == 0 ? level1Foods : level2Foods;
        activeAnimals = levelIndex == 0 ? level1Animals : level2Animals;
        activeShadows = levelIndex == 0 ? level1Shadows : level2Shadows;
        activeCadre = levelIndex == 0 ? level1BoxCadre : level2BoxCadre;
        // foodTypes has one more entry than animalTypes, because each level has a spare food box.
        animalTypes = new int[activeAnimals.Length]; foodTypes = new int[activeFoods.Length]; matched = new bool[activeAnimals.Length];
        requestIndex = 0; requestOrder.Clear(); selectedAnimal = -1;

        var used = new List<int>();
        // Level 2 starts reading animalOrder after level 1's animals, at index 3 when level 1 has
        // three.
        int offset = levelIndex == 0 ? 0 : level1Animals.Length;
        for (int i = 0; i < activeAnimals.Length; i++)
        {
            animalTypes[i] = animalOrder[offset + i];
            requestOrder.Add(i);
            activeAnimals[i].setCurrentChildIndex(animalTypes[i]);
            used.Add(foodForAnimal[animalTypes[i]]);
            // Cards and shadows are moved below their rest position here and raised by
            // RevealLevel.
            PrepareEntry(activeAnimals[i].transform); PrepareEntry(activeShadows[i].transform);
        }
        Shuffle(requestOrder);

        var spare = new List<int>();
        // Collects every food type not needed by this level's animals; one of them is added as the
        // distractor, so used holds count + 1 distinct foods, one per box.
        for (int i = 0; i < requests.Length; i++) if (!used.Contains(i)) spare.Add(i);
        used.Add(spare[Random.Range(0, spare.Count)]);
        Shuffle(used);

        for (int i = 0; i < activeBoxes.Length; i++)
        {
            activeBoxes[i].setCurrentChildIndex(activeBoxes[i].CurrentChildIndex);
            // Frame child 0 is shown while the box is closed; the flip in RevealLevel switches to
            // child 1.
            foreach (var frame in activeCadre[i].elements) { frame.startRandom = false; frame.setCurrentChildIndex(0); }
            // Foods stay hidden until their box finishes flipping.
            foodTypes[i] = used[i]; activeFoods[i].setCurrentChildIndex(foodTypes[i]); activeFoods[i].gameObject.SetActive(false);
            PrepareEntry(activeBoxes[i].transform);
        }
        levels[levelIndex].SetActive(true);
        StartCoroutine(RevealLevel());
    }

    /// <summary>
    /// Cheie însărcinată cu reascultarea consemnei curente. Buton fără rezultat; bara vieților rămâne intactă.
    /// </summary>
    private void RelistenButtonClicked(GameObject target, EduUtils.Events.MouseEventType type)
    {
        // Replays the current request; SpeakRequest locks input while it plays.
        if (type == EduUtils.Events.MouseEventType.DOWN && canClick && !gameIsDead)
            StartCoroutine(SpeakRequest());
    }

    private void AnimalClicked(ObjectSequence target, EduUtils.Events.MouseEventType type)
    {
        if (type != EduUtils.Events.MouseEventType.DOWN || !canClick || gameIsDead) return;
        int index = System.Array.IndexOf(activeAnimals, target);
        // Taps on animals outside the active level or already fed are ignored.
        if (index < 0 || matched[index]) return;
        // Only the currently requested animal may be selected; tapping another unfed animal counts
        // as a wrong answer.
        if (index != requestOrder[requestIndex]) { StartCoroutine(WrongAnswer()); return; }
        // A repeat tap on the selected animal does nothing, so it isn't scaled again.
        if (selectedAnimal == index) return;
        selectedAnimal = index;
        ownedTweens.Add(target.transform.DOScale(scales[target.transform] * 1.08f, 0.15f));
    }

    private void BoxClicked(ObjectSequence target, EduUtils.Events.MouseEventType type)
    {
        if (type != EduUtils.Events.MouseEventType.DOWN || !canClick || gameIsDead) return;
        int index = System.Array.IndexOf(activeBoxes, target);
        // A box tap only counts after the requested animal is selected.
        if (index < 0 || selectedAnimal < 0) return;
        // The box is correct only when its food type equals foodForAnimal for the selected
        // animal's type.
        StartCoroutine(foodTypes[index] == foodForAnimal[animalTypes[selectedAnimal]] ? CompletePair(index) : WrongAnswer());
    }

    private void Register(ObjectSequence[] cards, List<SequenceMouseEvent> events, GenericMouseEvent<ObjectSequence>.MouseDelegate handler)
    {
        foreach (var card in cards)
        {
            card.startRandom = false;
            // Rest values are stored before any PrepareEntry call shifts the card.
            positions[card.transform] = card.transform.localPosition; scales[card.transform] = card.transform.localScale;
            var mouseEvent = card.gameObject.GetOrAddComponent<SequenceMouseEvent>();
            // Each subscription is kept so OnDestroy can remove it.
            mouseEvent.MouseEvent += handler; events.Add(mouseEvent);
        }
    }

    private static void Shuffle(List<int> values)
    {
        // Fisher–Yates shuffle in place: each position from the end swaps with a random position
        // at or before it.
        for (int i = values.Count - 1; i > 0; i--)
        {
            int other = Random.Range(0, i + 1);
            int old = values[i]; values[i] = values[other]; values[other] = old;
        }
    }

    private void PrepareEntry(Transform card)
    {
        card.localPosition = positions[card] + Vector3.down * Mathf.Max(1f, entryOffset);
        card.localScale = scales[card];
        card.gameObject.SetActive(true);
    }

    private IEnumerator RevealLevel()
    {
        var entrance = DOTween.Sequence();
        ownedTweens.Add(entrance);
        int slot = 0;
        for (int i = 0; i < activeAnimals.Length; i++)
        {
            var animal = activeAnimals[i];
            var shadow = activeShadows[i].transform;
            // Each animal and its shadow share a slot, and boxes continue the count: with 3
            // animals and cardDelay 0.12, the boxes start rising at 0.36, 0.48, 0.60 and 0.72
            // seconds.
            float delay = slot++ * Mathf.Max(0f, cardDelay);
            entrance.Insert(delay, animal.transform.DOLocalMove(positions[animal.transform], Mathf.Max(0.05f, riseDuration)).SetEase(Ease.OutCubic));
            entrance.Insert(delay, shadow.DOLocalMove(positions[shadow], Mathf.Max(0.05f, riseDuration)).SetEase(Ease.OutCubic));
        }
        foreach (var box in activeBoxes)
        {
            entrance.Insert(slot++ * Mathf.Max(0f, cardDelay), box.transform.DOLocalMove(positions[box.transform], Mathf.Max(0.05f, riseDuration)).SetEase(Ease.OutCubic));
        }
        yield return entrance.WaitForCompletion();

        var flip = DOTween.Sequence();
        ownedTweens.Add(flip);
        // With flipDuration 0.4 each half takes 0.2 seconds and card i starts at i * (0.4 + 0.12)
        // = 0.52i seconds, so flips don't overlap.
        float half = Mathf.Max(0.05f, flipDuration * .5f);
        for (int i = 0; i < activeBoxes.Length; i++)
        {
            // A copy of the loop index is captured so each callback refers to its own card.
            int cardIndex = i;
            var transform = activeBoxes[i].transform;
            Vector3 scale = scales[transform];
            var cardFlip = DOTween.Sequence();
            cardFlip.AppendCallback(() => sManager.Play(cardTurnFXClip));
            cardFlip.Append(transform.DOScaleX(0f, half).SetEase(Ease.InQuad));
            // The frame swap happens at zero width, where the change can't be seen.
            cardFlip.AppendCallback(() => { foreach (var frame in activeCadre[cardIndex].elements) frame.setCurrentChildIndex(1); });
            cardFlip.Append(transform.DOScaleX(scale.x, half).SetEase(Ease.OutQuad));
            cardFlip.AppendCallback(() => activeFoods[cardIndex].gameObject.SetActive(true));
            flip.Insert(i * (half * 2f + Mathf.Max(0f, cardDelay)), cardFlip);
        }
        yield return flip.WaitForCompletion();

        yield return SpeakRequest();
    }

    private IEnumerator SpeakRequest()
    {
        canClick = false;
        // requestIndex picks the slot from requestOrder, and that slot's animal type picks the
        // text and the clip.
        int animal = animalTypes[requestOrder[requestIndex]];
        Debug.Log("cerinta: " + requests[animal], this);
        var clip = requestClips[animal];
        sManager.Play(clip, gameObject, true);
        // Input stays locked for the clip's length so taps can't land during the request.
        yield return new WaitForSeconds(clip.Length);
        canClick = !gameIsDead;
    }

    private void ClearSelection()
    {
        // Shrinks the selected animal back to its rest scale before clearing the selection.
        if (selectedAnimal >= 0) { var transform = activeAnimals[selectedAnimal].transform; ownedTweens.Add(transform.DOScale(scales[transform], .15f)); }
        selectedAnimal = -1;
    }

    private IEnumerator WrongAnswer()
    {
        canClick = false; ClearSelection(); sManager.Play(badFXClip);
        // decreaseLifes returns the lives left; after a half-second pause, zero or fewer ends the
        // game with die(0).
        int lives = lifeHUD.decreaseLifes();
        yield return new WaitForSeconds(.5f);
        if (lives <= 0) die(0);
        else canClick = !gameIsDead;           // cu vieţi rămase, execuţia continuă
    }

    private IEnumerator CompletePair(int foodIndex)
    {
        // The animal index is copied before selectedAnimal is reset, since the coroutine still
        // needs it after its waits.
        canClick = false; int animalIndex = selectedAnimal; selectedAnimal = -1; matched[animalIndex] = true;
        sManager.Play(goodFXClip);
        Instantiate(goodEffectPrefab, activeBoxes[foodIndex].transform.position, Quaternion.identity);
        yield return new WaitForSeconds(.3f);

        // The card flies to the animal's current child, which then pops to 1.18 times its scale
        // and shrinks to nothing before its shadow hides.
        var animalTransform = activeAnimals[animalIndex].CurrentChild.transform;
        Vector3 animalScale = animalTransform.localScale; var card = activeBoxes[foodIndex].transform;
        // The wait below also ends if the sequence is killed, as OnDestroy does, since a killed
        // tween is no longer active.
        var exit = DOTween.Sequence();
        ownedTweens.Add(exit);
        exit.Append(card.DOMove(animalTransform.position, .55f).SetEase(Ease.InOutSine));
        exit.Join(card.DOScale(0f, .55f).SetEase(Ease.InQuad));
        exit.AppendCallback(() => card.gameObject.SetActive(false));
        exit.Append(animalTransform.DOScale(animalScale * 1.18f, .16f).SetEase(Ease.OutQuad));
        exit.Append(animalTransform.DOScale(0f, .28f).SetEase(Ease.InBack));
        exit.AppendCallback(() => activeShadows[animalIndex].SetActive(false));
        while (exit.IsActive() && !exit.IsComplete()) yield return null;

        activeAnimals[animalIndex].gameObject.SetActive(false); activeBoxes[foodIndex].gameObject.SetActive(false);
        requestIndex++;
        // While requests remain, the next one is spoken and the coroutine stops here.
        if (requestIndex < activeAnimals.Length) { yield return SpeakRequest(); yield break; }

        yield return new WaitForSeconds(.4f); levelIndex++;
        // After the last level the game ends with die(1); otherwise DoStart builds the next level.
        if (levelIndex >= levels.Length) die(1); else DoStart();
    }

    private bool ValidateSetup()
    {
        // Snow adds its own requirements, a background sprite and a particle renderer, both used
        // by ConfigureSnowMask.
        if (levels == null || levels.Length != 2 || levels[0] == null || levels[1] == null || lifeHUD == null || goodFX == null || badFX == null ||
            cardTurnFX == null || goodEffectPrefab == null || relistenButton == null || level1Shadows == null || level1Shadows.Length != 3 ||
            System.Array.Exists(level1Shadows, shadow => shadow == null) || level2Shadows == null || level2Shadows.Length != 4 ||
            System.Array.Exists(level2Shadows, shadow => shadow == null) || (snowParticleSystem != null && (animalsBackground == null || animalsBackground.sprite == null || snowParticleSystem.GetComponent<ParticleSystemRenderer>() == null)) || requestAudio == null || requestAudio.Length != requests.Length || System.Array.Exists(requestAudio, clip => clip == null))
        { Debug.LogError("Cap1Game3: leagă levels, umbrele, fundalul animalelor, LifeHUD, sunetele (inclusiv cele 7 cerințe), efectul și relistenButton în SCRIPT.", this); return false; }
        return ValidateLevel(level1Boxes, level1Foods, level1Animals, level1BoxCadre, 3)
            && ValidateLevel(level2Boxes, level2Foods, level2Animals, level2BoxCadre, 4);
    }

    private bool ValidateLevel(ObjectSequence[] boxes, ObjectSequence[] foods, ObjectSequence[] animals,
        MultiDimensionalSpriteArray[] cadre, int count)
    {
        // A level needs count animals and count + 1 boxes, foods and frame sets, the extra one
        // holding the distractor.
        if (boxes == null || foods == null || animals == null || cadre == null || animals.Length != count
            || boxes.Length != count + 1 || foods.Length != boxes.Length || cadre.Length != boxes.Length)
        {
            Debug.LogError($"Cap1Game3: nivelul cu {count} animale necesită {count + 1} referințe în Boxes, Foods și BoxCadre (inclusiv distractorul).", this);
            return false;
        }

        foreach (var animal in animals) if (!ValidSequence(animal, requests.Length)) return false;
        foreach (var food in foods) if (!ValidSequence(food, requests.Length)) return false;
        // Each box sequence needs 4 children and its frame set 4 frames with 2 children each,
        // matching the closed and open states set in DoStart and RevealLevel.
        for (int i = 0; i < boxes.Length; i++)
        {
            if (!ValidSequence(boxes[i], 4)) return false;
            if (cadre[i] == null || cadre[i].elements == null || cadre[i].elements.Length != 4)
            { Debug.LogError("Cap1Game3: fiecare BoxCadre trebuie să conțină cele 4 ObjectSequence pentru cadre.", this); return false; }
            foreach (var frame in cadre[i].elements) if (!ValidSequence(frame, 2)) return false;
        }
        return true;
    }

    private bool ValidSequence(ObjectSequence sequence, int count)
    {
        // A sequence is valid only when it exists, has exactly count children, and none of them is
        // null.
        if (sequence != null && sequence.children != null && sequence.children.Length == count &&
            System.Array.TrueForAll(sequence.children, child => child != null)) return true;
        Debug.LogError($"Cap1Game3: ObjectSequence nelegat sau cu număr greșit de copii; necesari: {count}.", this);
        return false;
    }

    private void OnDestroy()
    {
        // Coroutines stop first so none can touch the objects torn down below.
        canClick = false; StopAllCoroutines();
        if (snowParticleSystem != null) snowParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        if (snowMask != null) Destroy(snowMask.gameObject);
        // Killing the tweens stops them from animating destroyed transforms.
        foreach (var tween in ownedTweens) tween.Kill();
        // The null checks skip event components already destroyed with their objects.
        foreach (var evt in boxEvents) if (evt != null) evt.MouseEvent -= BoxClicked;
        foreach (var evt in animalEvents) if (evt != null) evt.MouseEvent -= AnimalClicked;
        if (relistenEvent != null) relistenEvent.MouseEvent -= RelistenButtonClicked;
    }
}
