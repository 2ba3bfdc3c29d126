/*
 * Runs seven rounds in which the player dresses Perla by choosing one of four boxes. Start
 * validates the scene references, caches positions and sprites, and takes the round list from
 * Cap5Game1Rules. DoStart sets each box's kind, color and sign for the current round and slides
 * the boxes in; BoxClicked sends a click to GoodAnswer or BadAnswer. A correct pick flies a copy
 * of the item to Perla's matching slot, records its color in equippedColors and advances
 * roundIndex, while a wrong pick blocks that box, costs a life and may end the game. LateUpdate
 * pins Perla's pose and reapplies equipment each frame; OnDisable stops coroutines, tweens and
 * clicks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;
using UnityEngine;

/// <summary>
///     Scena 5.1: îmbracă Perla cu echipamentul de protecție ales din cutii.
/// </summary>
public class Cap5Game1Script : MainGameScript
{
    /// <summary>
    /// Links one of Perla's seven equipment pieces to its five color variants; ApplyEquipment shows
    /// at most one variant per slot.
    /// </summary>
    [Serializable]
    public class EquipmentSlot
    {
        public GameObject root;
        public SpriteRenderer[] colors;
    }

    /// <summary>
    /// Must stay 7; ValidateSetup rejects any other value, matching the seven rounds built by
    /// Cap5Game1Rules.
    /// </summary>
    public new int ture = 7;
    public LifeHUD lifeHUD;
    public AudioClip goodFX;
    public AudioClip badFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public Animator perlaAnimator;
    public GameObject[] boxes;
    public ObjectSequence[] elements;
    public MultiDimensionalSpriteArray[] elementColors;
    public MultiDimensionalSpriteArray[] elementSigns;
    public GameObject[] boxLights;
    public EquipmentSlot[] perlaEquipment;

    private bool canClick;
    private readonly MouseEventSystem[] boxEvents = new MouseEventSystem[4];
    private readonly bool[] rejectedAnswers = new bool[4];
    private readonly Vector3[] boxPositions = new Vector3[4];
    private readonly Vector3[] boxScales = new Vector3[4];
    private readonly Tween[] pressTweens = new Tween[4];
    /// <summary>
    /// Indexed [box, kind, color]: the five color renderers of every equipment kind inside each
    /// box, cached once in Start.
    /// </summary>
    private readonly SpriteRenderer[,,] optionSprites = new SpriteRenderer[4, 4, 5];
    /// <summary>
    /// Indexed [box, kind, sign set]; set 0 holds the 24 signs used on the correct box, set 1 the
    /// 22 distractor signs.
    /// </summary>
    private readonly ObjectSequence[,,] signChoices = new ObjectSequence[4, 4, 2];
    /// <summary>
    /// Authored local scales, so each round multiplies the original scale instead of compounding
    /// the previous round's factor.
    /// </summary>
    private readonly Vector3[,,] signScales = new Vector3[4, 4, 2];
    /// <summary>
    /// Color shown on each of Perla's seven slots, -1 meaning the slot is hidden; every slot starts
    /// hidden.
    /// </summary>
    private readonly int[] equippedColors = { -1, -1, -1, -1, -1, -1, -1 };
    private SoundManager sManager;
    private SoundClip goodFXClip;
    private SoundClip badFXClip;
    private Cap5Game1Rules.Round[] rounds;
    private int roundIndex;
    private bool initialized;
    private bool allowAnimationMovement;
    private Vector3 perlaPosition;
    private Vector3 perlaScale;
    private Quaternion perlaRotation;
    private GameObject flyingItem;
    /// <summary>
    /// World-unit offset to the right where boxes wait before sliding in and after sliding out.
    /// </summary>
    private const float BoxTravel = 24f;
    /// <summary>
    /// Animator speed during the final celebration; it also triples that clip's length when the
    /// game waits for it.
    /// </summary>
    private const float FinalAnimationSpeed = 1f / 3f;

    private void Start()
    {
        // With an invalid scene nothing is hooked up and the game never starts.
        if (!ValidateSetup())
            return;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = goodFX != null ? sManager.addSound(goodFX, "SFX") : null;
        badFXClip = badFX != null ? sManager.addSound(badFX, "SFX") : null;
        // Remembered so LateUpdate can put Perla back to this pose whenever movement is not
        // allowed.
        perlaPosition = perlaAnimator.transform.position;
        perlaRotation = perlaAnimator.transform.rotation;
        perlaScale = perlaAnimator.transform.localScale;
        // The whole seven-round sequence is fixed here from one seeded System.Random.
        rounds = Cap5Game1Rules.Build(new System.Random(UnityEngine.Random.Range(0, int.MaxValue)));
        for (int i = 0; i < boxes.Length; i++)
        {
            boxPositions[i] = boxes[i].transform.position;
            boxScales[i] = boxes[i].transform.localScale;
            boxLights[i].SetActive(false);
            boxEvents[i] = boxes[i].GetOrAddComponent<MouseEventSystem>();
            boxEvents[i].hasDoubleClick = false;
            boxEvents[i].MouseEvent += BoxClicked;
            elements[i].startRandom = false;
            // Caches the color and sign renderers of every kind so later rounds only index arrays.
            for (int kind = 0; kind < 4; kind++)
            {
                ObjectSequence colors = elementColors[i][kind];
                ObjectSequence signs = elementSigns[i][kind];
                colors.startRandom = signs.startRandom = false;
                for (int color = 0; color < 5; color++)
                    optionSprites[i, kind, color] = colors.children[color].GetComponent<SpriteRenderer>();
                for (int position = 0; position < 2; position++)
                {
                    ObjectSequence sign = signs.children[position].GetComponent<ObjectSequence>();
                    sign.startRandom = false;
                    signChoices[i, kind, position] = sign;
                    signScales[i, kind, position] = sign.transform.localScale;
                }
            }
            // Parks each box off-screen to the right so the first DoStart slides it in.
            boxes[i].transform.position = boxPositions[i] + Vector3.right * BoxTravel;
        }
        // Set before PlayPerla because PlayPerla calls LateUpdate, which does nothing until this
        // flag is true.
        initialized = true;
        ApplyEquipment();
        PlayPerla("idle");
        StartCoroutine(DoStart());
    }

    private IEnumerator DoStart()
    {
        // Input stays off while the boxes are rearranged and sliding in.
        SetInput(false);
        // Rejections apply only within a round, so each new round reopens all four boxes.
        Array.Clear(rejectedAnswers, 0, rejectedAnswers.Length);
        Cap5Game1Rules.Round round = rounds[roundIndex];
        for (int i = 0; i < 4; i++)
        {
            boxes[i].transform.localScale = boxScales[i];
            boxes[i].transform.position = boxPositions[i] + Vector3.right * BoxTravel;
            boxLights[i].SetActive(false);
            elements[i].gameObject.SetActive(true);
            // Each box shows this round's equipment kind, tinted with that box's own color.
            elements[i].setCurrentChildIndex(round.Kind);
            elementColors[i][round.Kind].setCurrentChildIndex(round.Colors[i]);
            // The correct box draws from sign set 0 (24 signs) and the others from set 1 (22
            // signs), matching the index ranges Cap5Game1Rules produces.
            int signSet = i == round.Correct ? 0 : 1;
            elementSigns[i][round.Kind].setCurrentChildIndex(signSet);
            ObjectSequence sign = signChoices[i, round.Kind, signSet];
            sign.setCurrentChildIndex(round.Signs[i]);
            sign.transform.localScale =
                signScales[i, round.Kind, signSet] * round.SignScales[i];
            sign.transform.localRotation = Quaternion.Euler(0, 0, round.SignAngles[i]);
        }
        yield return MoveBoxes(true);
        SetInput(true);
    }

    private void BoxClicked(GameObject target, MouseEventType type)
    {
        // Ignores non-click events, clicks while input is off and clicks after the game has ended.
        if (type != MouseEventType.CLICK || !canClick || gameIsDead)
            return;
        int index = Array.IndexOf(boxes, target);
        // A box already rejected this round cannot be picked again.
        if (index < 0 || rejectedAnswers[index])
            return;
        // All input closes until the answer coroutine reopens it; the press animation runs
        // alongside either outcome.
        SetInput(false);
        StartCoroutine(PressBox(index));
        if (index == rounds[roundIndex].Correct)
            StartCoroutine(GoodAnswer(index));
        else
        {
            rejectedAnswers[index] = true;
            StartCoroutine(BadAnswer());
        }
    }

    private IEnumerator MoveBoxes(bool entering)
    {
        // Tweens target this component so DOTween.Kill(this) in OnDisable stops them.
        Sequence movement = DOTween.Sequence().SetTarget(this);
        for (int i = 0; i < 4; i++)
        {
            Vector3 target = boxPositions[i] + (entering ? Vector3.zero : Vector3.right * BoxTravel);
            // Boxes start 0.07 s apart and each move takes 0.48 s, so the whole slide lasts about
            // 0.69 s.
            movement.Insert(i * 0.07f, boxes[i].transform.DOMove(target, 0.48f)
                .SetEase(entering ? Ease.OutCubic : Ease.InCubic));
        }
        // The loop also ends if the sequence is killed, not only when it completes.
        while (movement.IsActive() && !movement.IsComplete())
            yield return null;
    }

    private IEnumerator PressBox(int index)
    {
        boxLights[index].SetActive(true);
        // A second click on the same box restarts the press, so two scale tweens do not fight over
        // it.
        if (pressTweens[index] != null && pressTweens[index].IsActive())
            pressTweens[index].Kill(false);
        Sequence press = DOTween.Sequence().SetTarget(this);
        pressTweens[index] = press;
        // Squashes to 94% in 0.07 s, then springs back over 0.16 s; the light turns off after 0.16
        // s, before the spring ends.
        press.Append(boxes[index].transform.DOScale(boxScales[index] * 0.94f, 0.07f));
        press.Append(boxes[index].transform.DOScale(boxScales[index], 0.16f)
            .SetEase(Ease.OutBack));
        yield return new WaitForSeconds(0.16f);
        boxLights[index].SetActive(false);
    }

    private IEnumerator BadAnswer()
    {
        if (badFXClip != null)
            badFXClip.Play();
        // The remaining life count decides whether the game ends once the sad animation has
        // played.
        int lives = lifeHUD.decreaseLifes();
        PlayPerla("sad");
        yield return new WaitForSeconds(ClipLength("sad"));
        if (lives <= 0)
        {
            die(0);
            yield break;
        }
        PlayPerla("idle");
        // Input returns, but SetInput keeps rejected boxes blocked.
        SetInput(true);
    }

    private IEnumerator GoodAnswer(int index)
    {
        if (goodFXClip != null)
            goodFXClip.Play();
        Cap5Game1Rules.Round round = rounds[roundIndex];
        // The source is the clicked box's current color sprite; the destination is the same color
        // variant on Perla's slot for this round.
        SpriteRenderer targetColor = optionSprites[index, round.Kind, round.Colors[index]];
        SpriteRenderer slotColor = perlaEquipment[round.Slot].colors[round.Colors[index]];
        // Sign set 0 is the set DoStart shows only on the correct box, so its current child is the
        // sign on display.
        SpriteRenderer targetSign =
            signChoices[index, round.Kind, 0].CurrentChild.GetComponent<SpriteRenderer>();
        // Temporary parent for copies of the color and sign sprites, so both fly and scale
        // together.
        flyingItem = new GameObject("Obiect protectie in zbor");
        flyingItem.transform.SetParent(transform, false);
        Vector3 start = SpriteCenter(targetColor);
        flyingItem.transform.position = start;
        CopyFlyingSprite(targetColor, 20);
        CopyFlyingSprite(targetSign, 21);
        // Ratio of the slot sprite's world size to the clicked sprite's rendered size; the copy
        // scales from 1 to this ratio, so it lands at the slot's size. Example: slot width 2,
        // clicked width 4 gives an x factor of 0.5.
        Vector3 destinationScale = new Vector3(
            Mathf.Abs(slotColor.transform.lossyScale.x * slotColor.sprite.bounds.size.x /
                      targetColor.bounds.size.x),
            Mathf.Abs(slotColor.transform.lossyScale.y * slotColor.sprite.bounds.size.y /
                      targetColor.bounds.size.y),
            1f);
        // Hides the box's item so only the flying copy is visible.
        elements[index].gameObject.SetActive(false);
        // Follows a straight line plus an arc that is 0.8 units high at the midpoint and zero at
        // both ends.
        Tween flight = DOVirtual.Float(0f, 1f, 0.7f, delegate(float progress)
        {
            flyingItem.transform.position = Vector3.Lerp(start, SpriteCenter(slotColor),
                                                        progress) +
                Vector3.up * (Mathf.Sin(progress * Mathf.PI) * 0.8f);
            flyingItem.transform.localScale = Vector3.Lerp(Vector3.one, destinationScale, progress);
        }).SetEase(Ease.InOutSine).SetTarget(this);
        while (flight.IsActive() && !flight.IsComplete())
            yield return null;
        // Perla shows the new piece only after the flight lands; the temporary copy is removed
        // afterwards.
        equippedColors[round.Slot] = round.Colors[index];
        ApplyEquipment();
        Destroy(flyingItem);
        flyingItem = null;
        SpawnStars(SpriteCenter(slotColor));
        string happy = UnityEngine.Random.value < 0.5f ? "happy" : "happy2";
        PlayPerla(happy);
        yield return new WaitForSeconds(ClipLength(happy));
        PlayPerla("idle");
        yield return MoveBoxes(false);
        // Rounds advance only here, after the boxes have left.
        roundIndex++;
        if (roundIndex == rounds.Length)
        {
            PlayPerla("happy.final");
            SpawnStars(perlaAnimator.transform.position + Vector3.up);
            // Waits for the slowed final clip plus 0.75 s, and at least 2.5 s; a 1 s clip gives 3
            // s + 0.75 s = 3.75 s.
            yield return new WaitForSeconds(
                Mathf.Max(2.5f, ClipLength("happy.final") / FinalAnimationSpeed + 0.75f));
            die(1);
            yield break;
        }
        // Continues in the same coroutine chain with the next round's setup.
        yield return DoStart();
    }

    /// <summary>
    /// Copies only what is needed to draw the sprite in world space, on the hearts' sorting layer;
    /// order 21 for the sign puts it over the color at 20.
    /// </summary>
    private void CopyFlyingSprite(SpriteRenderer source, int order)
    {
        GameObject copy = new GameObject("Imagine obiect");
        copy.transform.SetParent(flyingItem.transform, false);
        copy.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
        copy.transform.localScale = source.transform.lossyScale;
        SpriteRenderer image = copy.AddComponent<SpriteRenderer>();
        image.sprite = source.sprite;
        image.sharedMaterial = source.sharedMaterial;
        image.color = source.color;
        image.flipX = source.flipX;
        image.flipY = source.flipY;
        image.sortingLayerID = lifeHUD.hearts[0].sortingLayerID;
        image.sortingOrder = order;
    }

    /// <summary>
    /// Uses the center of the sprite's own bounds, mirrored for flips and converted to world space,
    /// so pivots that are not centered still give the visual middle.
    /// </summary>
    private static Vector3 SpriteCenter(SpriteRenderer sprite)
    {
        Vector3 center = sprite.sprite.bounds.center;
        if (sprite.flipX) center.x = -center.x;
        if (sprite.flipY) center.y = -center.y;
        return sprite.transform.TransformPoint(center);
    }

    /// <summary>
    /// Shows a slot's root only when something is equipped there and, inside it, only the equipped
    /// color; active state is written only when it changes.
    /// </summary>
    private void ApplyEquipment()
    {
        for (int slotIndex = 0; slotIndex < perlaEquipment.Length; slotIndex++)
        {
            EquipmentSlot slot = perlaEquipment[slotIndex];
            bool visible = equippedColors[slotIndex] >= 0;
            if (slot.root.activeSelf != visible)
                slot.root.SetActive(visible);
            for (int colorIndex = 0; colorIndex < slot.colors.Length; colorIndex++)
            {
                GameObject colorObject = slot.colors[colorIndex].gameObject;
                bool colorVisible = colorIndex == equippedColors[slotIndex];
                if (colorObject.activeSelf != colorVisible)
                    colorObject.SetActive(colorVisible);
            }
        }
    }

    private void PlayPerla(string state)
    {
        // Only the final celebration may move Perla, and it plays at a third of normal speed.
        allowAnimationMovement = state == "happy.final";
        // Resets animated properties to their defaults, restarts the state at time 0 and evaluates
        // it at once; LateUpdate then pins the pose again in the same frame.
        perlaAnimator.WriteDefaultValues();
        perlaAnimator.speed = allowAnimationMovement ? FinalAnimationSpeed : 1f;
        perlaAnimator.Play(state, 0, 0f);
        perlaAnimator.Update(0f);
        LateUpdate();
    }

    /// <summary>
    /// Runs after the animation update each frame: pins Perla's transform except during the final
    /// celebration, and reapplies equipment visibility over anything the Animator wrote.
    /// </summary>
    private void LateUpdate()
    {
        // Before Start finishes or after OnDisable, nothing is enforced.
        if (!initialized)
            return;
        if (!allowAnimationMovement)
        {
            perlaAnimator.transform.SetPositionAndRotation(perlaPosition, perlaRotation);
            perlaAnimator.transform.localScale = perlaScale;
        }
        ApplyEquipment();
    }

    private float ClipLength(string state)
    {
        // Looks up the clip named like the state; if none matches the result is 1 s, and very
        // short clips count as 0.1 s.
        foreach (AnimationClip clip in perlaAnimator.runtimeAnimatorController.animationClips)
            if (clip.name == state)
                return Mathf.Max(0.1f, clip.length);
        return 1f;
    }

    private void SpawnStars(Vector3 position)
    {
        Instantiate(goodEffectPrefab, position, goodEffectPrefab.transform.rotation, transform);
    }

    private void SetInput(bool ready)
    {
        // A dead game never takes input, and each rejected box stays blocked even while input is
        // open.
        canClick = ready && !gameIsDead;
        for (int i = 0; i < 4; i++)
            boxEvents[i].canProces = canClick && !rejectedAnswers[i];
    }

    /// <summary>
    /// A sequence passes only with exactly count children, all of them direct children, and a
    /// current index in range.
    /// </summary>
    private static bool ValidSequence(ObjectSequence sequence, int count)
    {
        if (sequence == null || sequence.children == null || sequence.children.Length != count)
            return false;
        foreach (GameObject child in sequence.children)
            if (child == null || child.transform.parent != sequence.transform)
                return false;
        return sequence.CurrentChildIndex >= 0 && sequence.CurrentChildIndex < count;
    }

    private bool ValidateSetup()
    {
        // The counts mirror the data: 4 boxes, 7 equipment slots for Round.Slot 0–6, 5 colors per
        // kind, and sign sets of 24 and 22.
        bool valid = ture == 7 && lifeHUD != null && lifeHUD.hearts != null &&
            lifeHUD.hearts.Length != 0 && perlaAnimator != null &&
            perlaAnimator.runtimeAnimatorController != null && goodEffectPrefab != null &&
            boxes != null && boxes.Length == 4 && elements != null && elements.Length == 4 &&
            elementColors != null && elementColors.Length == 4 && elementSigns != null &&
            elementSigns.Length == 4 && boxLights != null && boxLights.Length == 4 &&
            perlaEquipment != null && perlaEquipment.Length == 7;
        if (valid)
        {
            foreach (SpriteRenderer icon in lifeHUD.hearts)
                valid &= icon != null;
            HashSet<GameObject> uniqueBoxes = new HashSet<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                valid &= boxes[i] != null && uniqueBoxes.Add(boxes[i]) &&
                    boxes[i].GetComponent<Collider2D>() != null && boxLights[i] != null &&
                    boxLights[i].transform.parent == boxes[i].transform &&
                    ValidSequence(elements[i], 4) && elementColors[i] != null &&
                    elementColors[i].Length == 4 && elementSigns[i] != null &&
                    elementSigns[i].Length == 4;
                // Stops before later checks index arrays that may be missing or short.
                if (!valid) break;
                for (int kind = 0; kind < 4; kind++)
                {
                    ObjectSequence colors = elementColors[i][kind];
                    ObjectSequence signs = elementSigns[i][kind];
                    valid &= ValidSequence(colors, 5) && ValidSequence(signs, 2) &&
                        colors.gameObject == elements[i].children[kind];
                    if (!valid) break;
                    foreach (GameObject child in colors.children)
                        valid &= child.GetComponent<SpriteRenderer>() != null &&
                            child.GetComponent<SpriteRenderer>().sprite != null;
                    for (int position = 0; position < 2; position++)
                    {
                        ObjectSequence sign =
                            signs.children[position].GetComponent<ObjectSequence>();
                        valid &= ValidSequence(sign, position == 0 ? 24 : 22);
                        if (!valid) break;
                        foreach (GameObject child in sign.children)
                            valid &= child.GetComponent<SpriteRenderer>() != null &&
                                child.GetComponent<SpriteRenderer>().sprite != null;
                    }
                }
            }
            HashSet<GameObject> uniqueSlots = new HashSet<GameObject>();
            foreach (EquipmentSlot slot in perlaEquipment)
            {
                // Each slot needs its own root inside Perla's hierarchy and exactly five color
                // variants parented directly under it.
                valid &= slot != null && slot.root != null && uniqueSlots.Add(slot.root) &&
                    slot.root.transform.IsChildOf(perlaAnimator.transform) &&
                    slot.colors != null && slot.colors.Length == 5;
                if (!valid) break;
                foreach (SpriteRenderer color in slot.colors)
                    valid &= color != null && color.sprite != null &&
                        color.transform.parent == slot.root.transform;
            }
            // Every state PlayPerla is asked to play must exist on layer 0.
            foreach (string state in new[] { "idle", "sad", "happy", "happy2", "happy.final" })
                valid &= perlaAnimator.HasState(0, Animator.StringToHash(state));
        }
        if (!valid)
            Debug.LogError("cap5game1: verifică referințele din SCRIPT: 4 box-uri, culori/semne, 7 piese Perla și animațiile.", this);
        return valid;
    }

    private void OnDisable()
    {
        // Stops rounds, tweens and clicks; with initialized false, LateUpdate stops pinning Perla
        // and applying equipment.
        canClick = false;
        initialized = false;
        StopAllCoroutines();
        DG.Tweening.DOTween.Kill(this, false);
        for (int i = 0; i < boxEvents.Length; i++)
        {
            if (pressTweens[i] != null && pressTweens[i].IsActive())
                pressTweens[i].Kill(false);
            if (boxEvents[i] != null)
                boxEvents[i].canProces = false;
            if (boxLights != null && i < boxLights.Length && boxLights[i] != null)
                boxLights[i].SetActive(false);
        }
        // A flight cut off mid-air leaves its copy behind unless it is destroyed here.
        if (flyingItem != null)
            Destroy(flyingItem);
    }

    private void OnDestroy()
    {
        // Detaches the handler that Start added to each box's event component.
        foreach (MouseEventSystem boxEvent in boxEvents)
            if (boxEvent != null)
                boxEvent.MouseEvent -= BoxClicked;
    }
}
