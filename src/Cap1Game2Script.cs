/*
 * A counting game: each round picks one or two item types, speaks a request built from audio
 * pieces, and lets the player move items from six boxes into up to five basket slots before
 * confirming. Start checks the inspector setup, saves slot transforms and button scales, registers
 * sounds and mouse handlers, then DoStart builds the first request. Input is gated by canClick:
 * each coroutine that speaks or animates calls LockInput first and ResumeInput at the end, which
 * also restarts the idle loop. OK compares the selected counts with the requested counts per type.
 * A match drops the items into the basket and starts the next round, a mismatch costs a life, and
 * die is called after the last round or at zero lives.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

public class Cap1Game2Script : EduUtils.Interface.MainGameScript
{
    /// <summary>
    /// The first toAskLevel1 rounds ask for one type and later rounds ask for two. Types are drawn
    /// from unusedTypes and never returned, so ValidateSetup requires toAskLevel1 + 2 * toAskLevel2
    /// ≤ 6; for example 2 + 2*2 = 6 uses all six types.
    /// </summary>
    public int toAskLevel1 = 2;
    public int toAskLevel2 = 2;
    public LifeHUD lifeHUD;
    public AudioClip goodFX;
    public AudioClip badFX;
    [Header("Sunete cerinte")]
    [Tooltip("In ordine: doua, trei, patru, cinci.")]
    public AudioClip[] quantityAudio;
    [Tooltip("In ordine: o aluna de padure, o frunza, o bucata de scoarta, un con, o ghinda, o crenguta.")]
    public AudioClip[] singleItemAudio;
    [Tooltip("In ordine: alune de padure, frunze, bucati de scoarta, conuri, ghinde, crengute.")]
    public AudioClip[] multipleItemsAudio;
    public ParticleSystemCleaner goodEffectPrefab;
    public ObjectSequence[] boxes;
    public Animator castorAnimator;
    public GameObject cos;
    public ObjectSequence[] obiecteCos;
    public GameObject okButton, reloadButton, relistenButton;
    [Header("Animation timing")]
    [SerializeField] private float itemFlightDuration = 0.65f;
    [SerializeField] private float basketDropDuration = 0.65f;
    [SerializeField] private float completedBasketDuration = 1.5f;
    /// <summary>
    /// Local point in the cos transform around which completed items are laid out.
    /// </summary>
    [SerializeField] private Vector2 basketLandingOffset = new Vector2(0f, -0.25f);

    /// <summary>
    /// Indexed by type; used only to build cerintaText, which is logged, not spoken.
    /// </summary>
    readonly string[] singular = { "alună de pădure", "frunză", "bucată de scoarță", "con", "ghindă", "crenguță" };
    readonly string[] plural = { "alune de pădure", "frunze", "bucăți de scoarță", "conuri", "ghinde", "crenguțe" };
    /// <summary>
    /// Both are indexed by type, and OK succeeds only if all six entries are equal.
    /// </summary>
    readonly int[] requested = new int[6], selected = new int[6];
    /// <summary>
    /// unusedTypes is the pool of types not yet asked in this game; requestOrder holds the current
    /// round's types in the order they are spoken.
    /// </summary>
    readonly List<int> unusedTypes = new(), requestOrder = new();
    /// <summary>
    /// Copies left in the basket across rounds; their count raises later rows and OnDestroy removes
    /// them.
    /// </summary>
    readonly List<SpriteRenderer> depositedItems = new();
    /// <summary>
    /// Rest scale of each button, so repeated presses always animate from it instead of from a
    /// half-shrunk scale.
    /// </summary>
    readonly Dictionary<Transform, Vector3> buttonScales = new();
    readonly Dictionary<Transform, Sequence> buttonTweens = new();

    int asked, selectedCount;
    bool canClick;
    SoundManager sManager;
    SoundClip goodFXClip, badFXClip;
    SoundClip[] quantityClips, singleItemClips, multipleItemsClips;
    /// <summary>
    /// Snapshot of each slot's transform, restored by ResetSelection after CompleteRound moves and
    /// tilts the slots.
    /// </summary>
    Vector3[] slotPositions, slotScales; Quaternion[] slotRotations;
    SequenceMouseEvent[] boxEvents;
    MouseEventSystem okEvent, reloadEvent, relistenEvent;
    string cerintaText;
    Coroutine idleRoutine;
    GameObject flyingItem;
    Sequence movement;

    /// <summary>
    /// Animator state names on the base layer, played through PlayCastor.
    /// </summary>
    const string TalkState = "talk", LookState = "castor_look up", IdleState = "castor_idle";

    void Start()
    {
        // On a failed check the component disables itself before any handler is registered, so the
        // game never starts.
        if (!ValidateSetup()) { enabled = false; return; }
        foreach (var box in boxes) buttonScales[box.transform] = box.transform.localScale;
        buttonScales[okButton.transform] = okButton.transform.localScale;
        buttonScales[reloadButton.transform] = reloadButton.transform.localScale;
        buttonScales[relistenButton.transform] = relistenButton.transform.localScale;
        // Taken before any slot is moved, so this is the layout ResetSelection returns to.
        slotPositions = new Vector3[obiecteCos.Length]; slotScales = new Vector3[obiecteCos.Length]; slotRotations = new Quaternion[obiecteCos.Length];
        for (int i = 0; i < obiecteCos.Length; i++)
        {
            slotPositions[i] = obiecteCos[i].transform.position; slotScales[i] = obiecteCos[i].transform.localScale; slotRotations[i] = obiecteCos[i].transform.localRotation;
            // startRandom is turned off so the shown child comes only from setCurrentChildIndex;
            // slots stay hidden until filled.
            obiecteCos[i].startRandom = false; obiecteCos[i].gameObject.SetActive(false);
        }
        SoundManager.reset(); sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX"); badFXClip = sManager.addSound(badFX, "SFX");
        quantityClips = sManager.addSounds(quantityAudio, "VOICE").ToArray();
        singleItemClips = sManager.addSounds(singleItemAudio, "VOICE").ToArray();
        multipleItemsClips = sManager.addSounds(multipleItemsAudio, "VOICE").ToArray();
        boxEvents = new SequenceMouseEvent[boxes.Length];
        for (int i = 0; i < boxes.Length; i++)
        {
            // Box i shows child i, so a box's index in boxes is its item type; every type starts
            // in the pool.
            boxes[i].startRandom = false; boxes[i].setCurrentChildIndex(i); unusedTypes.Add(i);
            boxEvents[i] = boxes[i].gameObject.GetOrAddComponent<SequenceMouseEvent>();
            boxEvents[i].MouseEvent += BoxClicked;
        }
        okEvent = okButton.GetOrAddComponent<MouseEventSystem>();
        reloadEvent = reloadButton.GetOrAddComponent<MouseEventSystem>();
        relistenEvent = relistenButton.GetOrAddComponent<MouseEventSystem>();
        okEvent.MouseEvent += OkButtonClicked;
        reloadEvent.MouseEvent += ReloadButtonClicked;
        relistenEvent.MouseEvent += RelistenButtonClicked;
        DoStart();
    }

    void DoStart()
    {
        ResetSelection();
        // Clearing requested stops counts from the previous round from affecting the comparison.
        System.Array.Clear(requested, 0, requested.Length); requestOrder.Clear();
        int type = TakeType(); requestOrder.Add(type);
        // Random.Range with ints excludes the maximum, so a single type asks for 1 to 5 items,
        // which fits the five slots.
        if (asked < toAskLevel1) { requested[type] = Random.Range(1, 6); cerintaText = "Pune în coș " + Describe(type, requested[type]) + "."; }
        else
        {
            int type2 = TakeType(); requestOrder.Add(type2);
            // total is 2 to 5, and the first count is 1 to total - 1, so both types get at least
            // one; total 4 with first 3 gives 3 and 1.
            int total = Random.Range(2, 6);
            requested[type] = Random.Range(1, total);
            requested[type2] = total - requested[type];
            cerintaText = "Pune în coș " + Describe(type, requested[type]) + " și " + Describe(type2, requested[type2]) + ".";
        }
        StartCoroutine(SpeakRequest());
    }

    void RelistenButtonClicked(GameObject target, MouseEventType type)
    { if (type == MouseEventType.CLICK && canClick) { AnimateButton(target.transform); StartCoroutine(SpeakRequest()); } }
    void ReloadButtonClicked(GameObject target, MouseEventType type)
    { if (type == MouseEventType.CLICK && canClick) { AnimateButton(target.transform); ResetSelection(); } }

    void OkButtonClicked(GameObject target, MouseEventType type)
    {
        // Nothing happens with an empty basket or while input is locked.
        if (type != MouseEventType.CLICK || !canClick || selectedCount <= 0) return;
        AnimateButton(target.transform);
        // Picking any unrequested type leaves a nonzero selected entry against a zero requested
        // one, so the answer fails.
        bool correct = true; for (int i = 0; i < requested.Length; i++) correct &= requested[i] == selected[i];
        StartCoroutine(correct ? CompleteRound() : WrongAnswer());
    }

    void BoxClicked(ObjectSequence target, MouseEventType type)
    {
        if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
        int index = System.Array.IndexOf(boxes, target);
        // Clicks are ignored once all five slots are filled.
        if (index < 0 || selectedCount >= obiecteCos.Length) return;
        StartCoroutine(AddItem(index)); AnimateButton(target.transform);
    }

    void AnimateButton(Transform button)
    {
        // Kill(false) stops the old press without finishing it, and the scale is reset so each
        // press starts from rest.
        if (buttonTweens.TryGetValue(button, out var old)) old.Kill(false);
        Vector3 scale = buttonScales[button]; button.localScale = scale;
        var sequence = DOTween.Sequence();
        // Shrinks to 90% in 0.08 s, then returns in 0.22 s with an overshoot.
        sequence.Append(button.DOScale(scale * 0.9f, 0.08f).SetEase(Ease.OutQuad));
        sequence.Append(button.DOScale(scale, 0.22f).SetEase(Ease.OutBack));
        buttonTweens[button] = sequence;
    }

    /// <summary>
    /// Removes the drawn type from the pool, so no type repeats within a game.
    /// </summary>
    int TakeType() { int position = Random.Range(0, unusedTypes.Count); int value = unusedTypes[position]; unusedTypes.RemoveAt(position); return value; }
    /// <summary>
    /// Count 1 gives an article and the singular ("un " for type 3, "o " otherwise); count 3 of
    /// type 1 gives "3 frunze".
    /// </summary>
    string Describe(int type, int count) { return count == 1 ? (type == 3 ? "un " : "o ") + singular[type] : count + " " + plural[type]; }

    float PlayCastor(string state)
    {
        // Playing from time 0 and calling Update(0) makes the state info describe the new state at
        // once, so its length can be read; the result is at least 0.1 s.
        castorAnimator.speed = 1f; castorAnimator.Play("Base Layer." + state, 0, 0f); castorAnimator.Update(0f);
        return Mathf.Max(0.1f, castorAnimator.GetCurrentAnimatorStateInfo(0).length);
    }

    void LockInput()
    {
        canClick = false;
        // Stops the idle loop so it does not override the animation the caller is about to play.
        if (idleRoutine != null) StopCoroutine(idleRoutine);
        idleRoutine = null;
    }

    void ResumeInput()
    {
        // After the game ends, input stays locked.
        if (gameIsDead) return;
        canClick = true;
        idleRoutine = StartCoroutine(Idle());
    }

    IEnumerator Idle()
    {
        while (canClick && !gameIsDead)
        {
            // Picks one of two idle states at random and waits for its full length before the next
            // pick.
            string state = Random.Range(0, 2) == 0 ? "castor_idle" : "castor_idle1";
            yield return new WaitForSeconds(PlayCastor(state));
        }
    }

    IEnumerator SpeakRequest()
    {
        LockInput();
        Debug.Log("cerinta: " + cerintaText);
        PlayCastor(TalkState);
        for (int i = 0; i < requestOrder.Count; i++)
        {
            // A 0.25 s idle pause between the first and second requested type.
            if (i > 0) yield return SpeechGap(0.25f);
            int type = requestOrder[i];
            int count = requested[type];
            if (count == 1)
            {
                yield return PlayRequestClip(singleItemClips[type]);
            }
            else
            {
                // Count 3 uses quantityClips[1], followed by the plural noun clip after a 0.18 s
                // pause.
                yield return PlayRequestClip(quantityClips[count - 2]);
                yield return SpeechGap(0.18f);
                yield return PlayRequestClip(multipleItemsClips[type]);
            }
        }

        ResumeInput();
    }

    IEnumerator SpeechGap(float duration)
    {
        PlayCastor(IdleState);
        yield return new WaitForSeconds(duration);
        PlayCastor(TalkState);
    }

    IEnumerator PlayRequestClip(SoundClip clip)
    {
        // The wait uses the clip's length rather than polling playback.
        sManager.Play(clip, gameObject, true);
        yield return new WaitForSeconds(clip.Length);
    }

    IEnumerator AddItem(int type)
    {
        LockInput();

        // Animator speed is scaled so the look-up animation lasts as long as the flight: a 1.3 s
        // look with a 0.65 s flight gives speed 2.
        float placeDuration = Mathf.Max(0.1f, itemFlightDuration);
        float lookDuration = PlayCastor(LookState);
        castorAnimator.speed = lookDuration / placeDuration;

        // Slots fill in order, because slot index is the number of items already placed.
        ObjectSequence slot = obiecteCos[selectedCount];
        slot.setCurrentChildIndex(type);
        SpriteRenderer source = boxes[type].CurrentChild.GetComponent<SpriteRenderer>();
        SpriteRenderer destination = slot.CurrentChild.GetComponent<SpriteRenderer>();
        // A temporary sprite copy flies to the slot; the real slot object is shown only when it
        // lands.
        flyingItem = new GameObject("Obiect in zbor");
        var renderer = flyingItem.AddComponent<SpriteRenderer>();
        renderer.sprite = source.sprite;
        renderer.sharedMaterial = source.sharedMaterial;
        renderer.sortingLayerID = destination.sortingLayerID;
        // The +5 keeps the flying copy drawn above the hidden destination.
        renderer.sortingOrder = destination.sortingOrder + 5;
        flyingItem.transform.position = source.transform.position;
        flyingItem.transform.rotation = source.transform.rotation;
        // The new object has no parent, so setting localScale to the source's world scale matches
        // its size on screen.
        flyingItem.transform.localScale = source.transform.lossyScale;
        var endLocalScale=destination.transform.lossyScale;
        // Corrects for different sprite sizes: if the source bounds are 2 wide and the
        // destination's are 1, the end x scale is halved.
        if (source.sprite != null && destination.sprite != null)
        {
            var spriteSize=source.sprite.bounds.size;
            var destinationSize=destination.sprite.bounds.size;
            endLocalScale.x*=destinationSize.x/spriteSize.x;
            endLocalScale.y*=destinationSize.y/spriteSize.y;
        }

        movement = DOTween.Sequence();
        movement.Join(flyingItem.transform.DOMove(destination.transform.position, placeDuration).SetEase(Ease.InOutQuad));
        movement.Join(flyingItem.transform.DOScale(endLocalScale, placeDuration));
        yield return movement.WaitForCompletion();
        Destroy(flyingItem); flyingItem = null;

        slot.gameObject.SetActive(true);

        // The counts change only after landing, so OK sees only items already shown in the basket.
        selected[type]++; selectedCount++;
        UpdateOkButtonState();
        ResumeInput();
    }

    void UpdateOkButtonState()
    {
        // Keeps the OK button's canProces flag in line with whether anything is selected.
        if (okEvent != null) okEvent.canProces = selectedCount > 0;
    }

    void ResetSelection()
    {
        selectedCount = 0; System.Array.Clear(selected, 0, selected.Length);
        UpdateOkButtonState();
        for (int i = 0; i < obiecteCos.Length; i++)
        {
            // Restores each slot's stored position, scale and rotation and hides it.
            Transform t = obiecteCos[i].transform; t.position = slotPositions[i]; t.localScale = slotScales[i]; t.localRotation = slotRotations[i];
            obiecteCos[i].gameObject.SetActive(false);
        }
    }

    IEnumerator WrongAnswer()
    {
        LockInput();
        sManager.Play(badFXClip);
        // The value returned by decreaseLifes is taken as the remaining lives.
        int lives = lifeHUD.decreaseLifes();
        ResetSelection();
        // The selection is cleared at once, then the sad animation plays for its full length
        // before the lives check.
        yield return new WaitForSeconds(PlayCastor("castor_sad"));
        if (lives <= 0) { die(0); yield break; }
        ResumeInput();
    }

    IEnumerator CompleteRound()
    {
        LockInput();
        sManager.Play(goodFXClip);
        float happyDuration = PlayCastor("castor_happy");
        Instantiate(goodEffectPrefab, cos.transform.position, Quaternion.identity);
        movement = DOTween.Sequence();
        for (int i = 0; i < selectedCount; i++)
        {
            ObjectSequence item = obiecteCos[i];
            SpriteRenderer renderer = item.CurrentChild.GetComponent<SpriteRenderer>();
            renderer.sortingLayerName = "Foreground7"; renderer.sortingOrder = 1;

            // Centres the items horizontally: with 3 items the offsets are -0.65, 0 and 0.65.
            float xOffset = (i - (selectedCount - 1) * 0.5f) * 0.65f;
            // Odd items sit 0.15 higher, and every five items already deposited raise the layout
            // by 0.12 through integer division.
            float yOffset = (i % 2) * 0.15f + (depositedItems.Count / 5) * 0.12f;
            Vector3 landing = new Vector3(basketLandingOffset.x + xOffset, basketLandingOffset.y + yOffset, 0f);
            // Keeps the slot's original z so depth ordering does not change.
            Vector3 position = cos.transform.TransformPoint(landing); position.z = slotPositions[i].z;
            // Each item starts 0.1 s after the previous one and tilts alternately by -12 and 12
            // degrees as it falls.
            movement.Insert(i * 0.1f, item.transform.DOMove(position, Mathf.Max(0.1f, basketDropDuration)).SetEase(Ease.InQuad));
            movement.Insert(i * 0.1f, item.transform.DOLocalRotate(new Vector3(0f, 0f, i % 2 == 0 ? -12f : 12f), Mathf.Max(0.1f, basketDropDuration)));
        }

        // The total length including the stagger is subtracted from the happy animation's
        // remaining wait.
        float dropTime = movement.Duration(true);
        yield return movement.WaitForCompletion();

        for (int i = 0; i < selectedCount; i++)
        {
            // A clone is parented to cos, keeping its world pose, and stays there; the slot itself
            // is hidden for reuse.
            var renderer = Instantiate(obiecteCos[i].CurrentChild.GetComponent<SpriteRenderer>(), cos.transform, true);
            renderer.name = "Obiect depus " + (depositedItems.Count + 1);
            depositedItems.Add(renderer);
            obiecteCos[i].gameObject.SetActive(false);
        }

        // Waits at least completedBasketDuration, or longer if the happy animation is still
        // playing after the drop.
        yield return new WaitForSeconds(Mathf.Max(completedBasketDuration, happyDuration - dropTime));

        // asked counts finished rounds and switches DoStart to two-type requests once it reaches
        // toAskLevel1.
        asked++;
        if (asked >= toAskLevel1 + toAskLevel2)
        {
            die(1);
            yield break;
        }
        DoStart();
    }

    bool ValidateSetup()
    {
        if (!ValidAudio(quantityAudio, 4) || !ValidAudio(singleItemAudio, 6) || !ValidAudio(multipleItemsAudio, 6))
        { Debug.LogError("Cap1Game2Script: leaga sunetele de cerinta: 4 cantitati, 6 forme de singular si 6 forme de plural.", this); return false; }
        // Requires every reference, exactly 6 boxes and 5 slots, at least one round, and a type
        // budget of at most six.
        if (lifeHUD == null || goodFX == null || badFX == null || goodEffectPrefab == null || castorAnimator == null || castorAnimator.runtimeAnimatorController == null || cos == null || okButton == null || reloadButton == null || relistenButton == null || boxes == null || boxes.Length != 6 || obiecteCos == null || obiecteCos.Length != 5 || toAskLevel1 < 0 || toAskLevel2 < 0 || toAskLevel1 + toAskLevel2 <= 0 || toAskLevel1 + toAskLevel2 * 2 > 6)
        { Debug.LogError("Cap1Game2Script: leaga cele 6 boxes si 5 obiecteCos in SCRIPT; maximum 6 cereri de tip in total.", this); return false; }
        foreach (var box in boxes) if (!ValidSequence(box)) return false;
        foreach (var slot in obiecteCos) if (!ValidSequence(slot)) return false;
        return true;
    }

    static bool ValidAudio(AudioClip[] clips, int count)
    {
        if (clips != null && clips.Length == count) return System.Array.TrueForAll(clips, clip => clip != null);
        return false;
    }

    bool ValidSequence(ObjectSequence sequence)
    {
        // Each sequence needs six children with SpriteRenderers, ordered by type, because type
        // indices select children directly.
        if (sequence != null && sequence.children != null && sequence.children.Length == 6)
        {
            foreach (var child in sequence.children) if (child == null || child.GetComponent<SpriteRenderer>() == null) { Debug.LogError("Cap1Game2Script: fiecare element din secventa trebuie sa aiba SpriteRenderer.", this); return false; }
            return true;
        }
        Debug.LogError("Cap1Game2Script: fiecare ObjectSequence trebuie sa contina cele 6 tipuri in aceeasi ordine.", this); return false;
    }

    void OnDestroy()
    {
        // Stops coroutines and tweens, restores button scales, removes the basket copies, and
        // unsubscribes so the event components do not call back into a destroyed script.
        canClick = false;
        StopAllCoroutines();
        movement?.Kill(false);
        foreach (var tween in buttonTweens.Values) tween.Kill(false);
        foreach (var item in buttonScales) if (item.Key != null) item.Key.localScale = item.Value;
        if (flyingItem != null) Destroy(flyingItem);
        foreach (var item in depositedItems) if (item != null) Destroy(item.gameObject);
        if (boxEvents != null) foreach (var item in boxEvents) if (item != null) item.MouseEvent -= BoxClicked;
        if (okEvent != null) okEvent.MouseEvent -= OkButtonClicked;
        if (reloadEvent != null) reloadEvent.MouseEvent -= ReloadButtonClicked;
        if (relistenEvent != null) relistenEvent.MouseEvent -= RelistenButtonClicked;
    }
}
