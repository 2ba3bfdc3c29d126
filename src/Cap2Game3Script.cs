/*
 * Runs an eight-round game in which the player completes a repeating row of labelled jars. Start
 * checks the inspector setup and records every animated transform's starting pose. It then hooks
 * the mouse events and creates transparent placeholders, and DoStart builds a pattern and four
 * options for each round before RevealRound animates them in. Clicking a large jar runs PlaceJar,
 * which flies a copy into the next empty slot; OK runs CheckRow, and reset clears the placed jars.
 * Each handler clears canClick before starting its coroutine, and the coroutine sets it again when
 * its tween in roundTween finishes, so only one action runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Visual;
using UnityEngine;

public class Cap2Game3Script : EduUtils.Interface.MainGameScript
{
    /// <summary>
    /// The first GivenCount small slots show the pattern and the next MissingCount are filled by
    /// the player; ValidateSetup requires exactly eight small jars.
    /// </summary>
    private const int GivenCount = 5;
    private const int MissingCount = 3;
    private const int RoundCount = 8;
    /// <summary>
    /// A form index is shape * ColorCount + color over four shapes, so each form sequence has 28
    /// frames; for example, shape 2 with color 3 is frame 17.
    /// </summary>
    private const int ColorCount = 7;
    private const int JarVariantCount = 5;
    /// <summary>
    /// The small row drops in from this far above and the large jars slide in from this far to the
    /// left; element i starts i * EntranceStagger seconds later.
    /// </summary>
    private const float TopEntranceOffset = 12f;
    private const float LeftEntranceOffset = 24f;
    private const float EntranceStagger = 0.05f;
    [SerializeField] private float entranceDuration = 0.3f;
    [SerializeField] private float jarFlightDuration = 0.45f;
    [SerializeField] private float correctAnswerDelay = 1.2f;

    /// <summary>
    /// One entry per jar frame, indexed by the jar's current child index: x and y locate the label
    /// area's centre and z and w give its width and height, all as fractions of the sprite rect.
    /// </summary>
    private static readonly Vector4[] SmallLabelAreas =
    {
        new Vector4(.4734f, .3617f, .2979f, .1799f),
        new Vector4(.4693f, .3668f, .2948f, .1562f),
        new Vector4(.4788f, .3811f, .2571f, .1967f),
        new Vector4(.4566f, .3659f, .2934f, .1739f),
        new Vector4(.4537f, .4062f, .3009f, .1694f),
    };

    /// <summary>
    /// Same layout as SmallLabelAreas, used when the jar belongs to borcaneMari.
    /// </summary>
    private static readonly Vector4[] LargeLabelAreas =
    {
        new Vector4(.4981f, .3805f, .3096f, .1854f),
        new Vector4(.4983f, .3810f, .3108f, .1619f),
        new Vector4(.5000f, .3973f, .2705f, .2068f),
        new Vector4(.5202f, .3868f, .3347f, .1816f),
        new Vector4(.5072f, .4182f, .3370f, .1729f),
    };

    public LifeHUD lifeHUD;
    public AudioClip goodFX;
    public AudioClip badFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public ObjectSequence[] borcaneMici;
    public ObjectSequence[] formeMici;
    public ObjectSequence[] borcaneMari;
    public ObjectSequence[] formeMari;
    public Transform[] umbreBorcaneMari;
    public ObjectSequence borcaneTransparentPrefab;
    public GameObject okButton;
    public GameObject resetButton;

    /// <summary>
    /// Gates every input handler; it is false while any tween runs.
    /// </summary>
    private bool canClick;
    private int round;
    /// <summary>
    /// Number of missing slots already filled, which is also the index of the next placeholder; the
    /// next slot is GivenCount + selectedCount.
    /// </summary>
    private int selectedCount;
    /// <summary>
    /// Jar frame shared by labels whose Variant is -1 (rounds 0 to 3); chosen again each round.
    /// </summary>
    private int jarVariant;
    private EduUtils.Sound.SoundManager sManager;
    private EduUtils.Sound.SoundClip goodFXClip;
    private EduUtils.Sound.SoundClip badFXClip;
    private System.Random random;
    /// <summary>
    /// One period of the repeating row (2 to 4 labels); small slot i expects pattern[i %
    /// pattern.Length].
    /// </summary>
    private JarLabel[] pattern;
    /// <summary>
    /// The labels on the four large jars, by the same index as borcaneMari.
    /// </summary>
    private JarLabel[] options;
    private readonly JarLabel[] selected = new JarLabel[MissingCount];
    /// <summary>
    /// Canonical keys of the patterns already played, so no pattern, or rotation of one, appears
    /// twice.
    /// </summary>
    private readonly HashSet<string> usedPatterns = new HashSet<string>();
    private readonly ObjectSequence[] transparentJars = new ObjectSequence[MissingCount];
    /// <summary>
    /// Local pose of each animated transform as it was in Start. Lookups throw if a transform was
    /// not registered before ShowJar or RestorePositions reads it.
    /// </summary>
    private readonly Dictionary<Transform, OriginalPose> originalPoses = new Dictionary<Transform, OriginalPose>();
    private SequenceMouseEvent[] jarEvents;
    private MouseEventSystem okEvent;
    private MouseEventSystem resetEvent;
    /// <summary>
    /// The DOTween sequence of the current animation step; each step replaces it and OnDestroy
    /// kills it.
    /// </summary>
    private Sequence roundTween;
    /// <summary>
    /// Temporary parent of the cloned visuals during a flight.
    /// </summary>
    private GameObject flyingJar;

    void Start()
    {
        // When validation fails, the component disables itself before any event is subscribed.
        if (!ValidateSetup())
        {
            enabled = false;
            return;
        }

        random = new System.Random();
        CacheSequences(borcaneMici);
        CacheSequences(formeMici);
        CacheSequences(borcaneMari);
        CacheSequences(formeMari);
        foreach (Transform umbra in umbreBorcaneMari) originalPoses[umbra] = new OriginalPose(umbra);
        originalPoses[okButton.transform] = new OriginalPose(okButton.transform);
        originalPoses[resetButton.transform] = new OriginalPose(resetButton.transform);

        // The sound manager is reset before its instance is fetched, and both effects are
        // registered on the "SFX" channel.
        EduUtils.Sound.SoundManager.reset();
        sManager = EduUtils.Sound.SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");

        okEvent = okButton.GetOrAddComponent<MouseEventSystem>();
        okEvent.MouseEvent += OkButtonClicked;
        resetEvent = resetButton.GetOrAddComponent<MouseEventSystem>();
        resetEvent.MouseEvent += ResetButtonClicked;
        // Every large jar reports to FormaMareClicked, which finds the clicked option by its index
        // in borcaneMari.
        jarEvents = new SequenceMouseEvent[borcaneMari.Length];
        for (int i = 0; i < borcaneMari.Length; i++)
        {
            jarEvents[i] = borcaneMari[i].gameObject.GetOrAddComponent<SequenceMouseEvent>();
            jarEvents[i].MouseEvent += FormaMareClicked;
        }
        // Each placeholder is created under the missing slot's parent and copies its recorded
        // local pose. This needs CacheSequences(borcaneMici) to have run first.
        for (int i = 0; i < MissingCount; i++)
        {
            Transform slot = borcaneMici[GivenCount + i].transform;
            transparentJars[i] = Instantiate(borcaneTransparentPrefab, slot.parent);
            transparentJars[i].name = "Loc liber " + (GivenCount + i + 1);
            transparentJars[i].startRandom = false;
            OriginalPose pose = originalPoses[slot];
            transparentJars[i].transform.localPosition = pose.Position;
            transparentJars[i].transform.localRotation = pose.Rotation;
            transparentJars[i].transform.localScale = pose.Scale;
        }
        // DoStart comes last because it reads the poses, sounds and placeholders set up above.
        DoStart();
    }

    /// <summary>
    /// Records each pose and disables random start so frames are chosen only by code, starting at
    /// frame 0.
    /// </summary>
    void CacheSequences(ObjectSequence[] sequences)
    {
        foreach (ObjectSequence sequence in sequences)
        {
            originalPoses[sequence.transform] = new OriginalPose(sequence.transform);
            sequence.startRandom = false;
            sequence.setCurrentChildIndex(0);
        }
    }

    /// <summary>
    /// Entrance and exit tweens move transforms in world space, so every position is reset to its
    /// recorded pose before the new round animates.
    /// </summary>
    void DoStart()
    {
        canClick = false;
        RestorePositions(borcaneMici);
        RestorePositions(formeMici);
        RestorePositions(borcaneMari);
        RestorePositions(formeMari);
        foreach (Transform umbra in umbreBorcaneMari) umbra.localPosition = originalPoses[umbra].Position;
        selectedCount = 0;
        Array.Clear(selected, 0, selected.Length);

        // A new pattern is drawn until HashSet.Add accepts its key, which means no rotation of it
        // has been played yet.
        do pattern = CreatePattern(round, random);
        while (!usedPatterns.Add(PatternKey(pattern)));
        options = CreateOptions(pattern, round, random);
        jarVariant = random.Next(borcaneMici[0].children.Length);

        for (int i = 0; i < borcaneMari.Length; i++)
            ShowJar(borcaneMari[i], formeMari[i], options[i], true);
        // Given slots cycle through the pattern: with length 3, slots 0 to 4 show p0 p1 p2 p0 p1,
        // and the missing slots expect p2 p0 p1.
        for (int i = 0; i < GivenCount; i++)
            ShowJar(borcaneMici[i], formeMici[i], pattern[i % pattern.Length], true);
        ClearSelections();
        Debug.Log("Nivel " + (round / 2 + 1) + ", tura " + (round % 2 + 1) +
                 ": continuă șirul care se repetă din " + pattern.Length +
                 " în " + pattern.Length + ".", this);
        // Input stays closed until RevealRound's tween completes.
        StartCoroutine(RevealRound());
    }

    void RestorePositions(ObjectSequence[] sequences)
    {
        foreach (ObjectSequence sequence in sequences)
            sequence.transform.localPosition = originalPoses[sequence.transform].Position;
    }

    /// <summary>
    /// The jar frame is set first because AlignLabel reads the jar's current child and its label
    /// area. Scale and rotation are reset before alignment because AlignLabel may shrink the label
    /// and measures its rotated corners.
    /// </summary>
    void ShowJar(ObjectSequence jar, ObjectSequence label, JarLabel value, bool visible)
    {
        jar.setCurrentChildIndex(ResolveJarVariant(value));
        label.setCurrentChildIndex(value.FormIndex);
        jar.transform.localScale = originalPoses[jar.transform].Scale;
        label.transform.localScale = originalPoses[label.transform].Scale;
        // Adds the label's Angle in degrees about z on top of its original rotation.
        label.transform.localRotation = originalPoses[label.transform].Rotation * Quaternion.Euler(0f, 0f, value.Angle);
        AlignLabel(jar, label);
        jar.gameObject.SetActive(visible);
        label.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Picks the table by checking membership in borcaneMari; the frame must be 0 to 4.
    /// </summary>
    Vector4 LabelArea(ObjectSequence jar)
    {
        int frame = (int)jar.CurrentChildIndex;
        return Array.IndexOf(borcaneMari, jar) >= 0 ? LargeLabelAreas[frame] : SmallLabelAreas[frame];
    }

    /// <summary>
    /// A Variant of -1 falls back to the round's shared jarVariant.
    /// </summary>
    int ResolveJarVariant(JarLabel value)
    {
        return value.Variant >= 0 ? value.Variant : jarVariant;
    }

    /// <summary>
    /// Turns a fractional point of the sprite rect into sprite-local units. For example, with rect
    /// width 200, pivot x 100, 100 pixels per unit and area.x 0.5, x is (100 - 100) / 100 = 0.
    /// </summary>
    static Vector3 LabelCentre(Sprite sprite, Vector4 area)
    {
        return new Vector3(
            (area.x * sprite.rect.width - sprite.pivot.x) / sprite.pixelsPerUnit,
            (area.y * sprite.rect.height - sprite.pivot.y) / sprite.pixelsPerUnit,
            0);
    }

    /// <summary>
    /// Shifts the visual in world space so its local point lands on the world centre; z is zeroed
    /// to keep its depth.
    /// </summary>
    static void CentreVisual(Transform visual, Vector3 localCentre, Vector3 worldCentre)
    {
        Vector3 compensation = worldCentre - visual.TransformPoint(localCentre);
        compensation.z = 0;
        visual.position += compensation;
    }

    /// <summary>
    /// Centres the label sprite's bounds on the jar's label area, then shrinks the label if any
    /// corner lies too far out in area-normalised distance.
    /// </summary>
    void AlignLabel(ObjectSequence jar, ObjectSequence label)
    {
        SpriteRenderer jarVisual = jar.CurrentChild.GetComponent<SpriteRenderer>();
        SpriteRenderer labelVisual = label.CurrentChild.GetComponent<SpriteRenderer>();
        Vector4 area = LabelArea(jar);
        Vector3 localCentre = LabelCentre(jarVisual.sprite, area);
        Vector3 worldCentre = jarVisual.transform.TransformPoint(localCentre);
        // Bounds of the label sprite in its local units; their centre and corners drive both the
        // centring and the size check.
        Bounds ink = labelVisual.sprite.bounds;
        CentreVisual(label.transform,
            label.transform.InverseTransformPoint(labelVisual.transform.TransformPoint(ink.center)),
            worldCentre);

        float width = area.z * jarVisual.sprite.rect.width / jarVisual.sprite.pixelsPerUnit;
        float height = area.w * jarVisual.sprite.rect.height / jarVisual.sprite.pixelsPerUnit;
        float maximum = 0f;
        // Bit 0 of cornerIndex picks the x sign and bit 1 picks the y sign, giving all four
        // corners.
        for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
        {
            Vector3 corner = ink.center + new Vector3(
                (cornerIndex & 1) == 0 ? -ink.extents.x : ink.extents.x,
                (cornerIndex & 2) == 0 ? -ink.extents.y : ink.extents.y,
                0);
            // Corners are measured in the jar visual's space relative to the area centre, so the
            // label's rotation is included.
            Vector3 point = jarVisual.transform.InverseTransformPoint(labelVisual.transform.TransformPoint(corner)) - localCentre;
            // Each axis is divided by the full area size, so a point on the area's right edge
            // gives sx = 0.5.
            float sx = point.x / width, sy = point.y / height;
            maximum = Mathf.Max(maximum, Mathf.Sqrt(sx * sx + sy * sy));
        }
        // A largest distance of 1.72 scales the label by 0.5. Scaling about the label's pivot
        // shifts its bounds centre, so the label is centred again below.
        if (maximum > .86f) label.transform.localScale *= .86f / maximum;
        Vector3 correction = worldCentre - labelVisual.transform.TransformPoint(ink.center);
        correction.z = 0;
        label.transform.position += correction;
    }

    /// <summary>
    /// Empties the selection and, for each missing slot, hides the real jar and label, shows the
    /// placeholder and aligns it.
    /// </summary>
    void ClearSelections()
    {
        selectedCount = 0;
        Array.Clear(selected, 0, selected.Length);
        for (int i = 0; i < MissingCount; i++)
        {
            int slot = GivenCount + i;
            borcaneMici[slot].gameObject.SetActive(false);
            formeMici[slot].gameObject.SetActive(false);
            // The slot and its placeholder use the jar frame of the label that slot expects.
            int transparentVariant = ResolveJarVariant(pattern[slot % pattern.Length]);
            borcaneMici[slot].setCurrentChildIndex(transparentVariant);
            borcaneMici[slot].transform.localScale = originalPoses[borcaneMici[slot].transform].Scale;
            transparentJars[i].setCurrentChildIndex(transparentVariant);
            transparentJars[i].gameObject.SetActive(true);
            transparentJars[i].transform.localScale = originalPoses[borcaneMici[slot].transform].Scale;
            AlignPlaceholder(transparentJars[i], borcaneMici[slot]);
        }
    }

    /// <summary>
    /// Places the placeholder at the slot's pose, then lifts or lowers it so the bottoms of the two
    /// sprites' bounds match in world space.
    /// </summary>
    void AlignPlaceholder(ObjectSequence placeholder, ObjectSequence jar)
    {
        placeholder.transform.localPosition = originalPoses[jar.transform].Position;
        SpriteRenderer jarVisual = jar.CurrentChild.GetComponent<SpriteRenderer>();
        SpriteRenderer placeholderVisual = placeholder.CurrentChild.GetComponent<SpriteRenderer>();
        float jarMinimum = jarVisual.transform.TransformPoint(jarVisual.sprite.bounds.min).y;
        float placeholderMinimum = placeholderVisual.transform.TransformPoint(placeholderVisual.sprite.bounds.min).y;
        placeholder.transform.position += Vector3.up * (jarMinimum - placeholderMinimum);
    }

    /// <summary>
    /// Builds one sequence for the small row dropping in and the large jars, labels and shadows
    /// sliding in, then reopens input unless the game is dead.
    /// </summary>
    IEnumerator RevealRound()
    {
        roundTween = DOTween.Sequence();
        for (int i = 0; i < GivenCount + MissingCount; i++)
        {
            // The five given slots animate their jars, and the three missing slots animate their
            // placeholders instead.
            Transform incomingBody = i < GivenCount ? borcaneMici[i].transform : transparentJars[i - GivenCount].transform;
            AnimateEntrance(incomingBody, Vector3.up * TopEntranceOffset, i * EntranceStagger, Ease.OutBounce);
            if (i < GivenCount)
                AnimateEntrance(formeMici[i].transform, Vector3.up * TopEntranceOffset, i * EntranceStagger, Ease.OutBounce);
        }
        for (int i = 0; i < borcaneMari.Length; i++)
        {
            Vector3 offset = Vector3.left * LeftEntranceOffset;
            float delay = i * EntranceStagger;
            AnimateEntrance(borcaneMari[i].transform, offset, delay, Ease.OutCubic);
            AnimateEntrance(formeMari[i].transform, offset, delay, Ease.OutCubic);
            AnimateEntrance(umbreBorcaneMari[i], offset, delay, Ease.OutCubic);
        }
        yield return roundTween.WaitForCompletion();
        canClick = !gameIsDead;
    }

    /// <summary>
    /// The current position becomes the destination. This relies on DoStart having restored the
    /// element to its resting place first.
    /// </summary>
    void AnimateEntrance(Transform target, Vector3 offset, float delay, Ease ease)
    {
        Vector3 destination = target.position;
        target.position = destination + offset;
        roundTween.Insert(delay, target.DOMove(destination, entranceDuration).SetEase(ease));
    }

    /// <summary>
    /// Exit tweens last 0.25 s and are not undone here; DoStart's RestorePositions puts the
    /// elements back.
    /// </summary>
    void AnimateExit(Transform target, Vector3 offset, float delay)
    {
        roundTween.Insert(delay, target.DOMove(target.position + offset, .25f).SetEase(Ease.InCubic));
    }

    /// <summary>
    /// Accepts only mouse-down while input is open and a slot is free. The option index comes from
    /// the clicked jar's place in borcaneMari.
    /// </summary>
    void FormaMareClicked(ObjectSequence target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick || gameIsDead || selectedCount >= MissingCount) return;
        int option = Array.IndexOf(borcaneMari, target);
        if (option < 0 || !target.gameObject.activeSelf) return;
        canClick = false;
        StartCoroutine(PlaceJar(option));
    }

    IEnumerator PlaceJar(int option)
    {
        int slot = GivenCount + selectedCount;
        JarLabel value = options[option];
        // The slot is set up hidden with the chosen label so its final sprites and scale can serve
        // as the flight target.
        ShowJar(borcaneMici[slot], formeMici[slot], value, false);

        // The parent starts at the label-area centre of the source jar, and the clones are placed
        // under it at their current world poses.
        flyingJar = new GameObject("Borcan în mișcare");
        flyingJar.transform.SetParent(transform, false);
        Sprite sourceSprite = borcaneMari[option].CurrentChild.GetComponent<SpriteRenderer>().sprite;
        Vector3 sourceCentre = LabelCentre(sourceSprite, LargeLabelAreas[(int)borcaneMari[option].CurrentChildIndex]);
        flyingJar.transform.position = borcaneMari[option].CurrentChild.transform.TransformPoint(sourceCentre);
        Transform body = CloneVisual(borcaneMari[option].CurrentChild.transform);
        Transform label = CloneVisual(formeMari[option].CurrentChild.transform);
        // The source jar and label are hidden while their clones fly.
        borcaneMari[option].gameObject.SetActive(false);
        formeMari[option].gameObject.SetActive(false);
        Transform targetBody = borcaneMici[slot].CurrentChild.transform;
        Transform targetLabel = formeMici[slot].CurrentChild.transform;
        SpriteRenderer placeholder = transparentJars[selectedCount].CurrentChild.GetComponent<SpriteRenderer>();
        SpriteRenderer bodyVisual = body.GetComponent<SpriteRenderer>();
        SpriteRenderer labelVisual = label.GetComponent<SpriteRenderer>();
        // The clones draw on the placeholder's sorting layer, the body 10 orders above it and the
        // label one above the body.
        bodyVisual.sortingLayerID = placeholder.sortingLayerID;
        labelVisual.sortingLayerID = placeholder.sortingLayerID;
        bodyVisual.sortingOrder = placeholder.sortingOrder + 10;
        labelVisual.sortingOrder = bodyVisual.sortingOrder + 1;
        Sprite targetSprite = targetBody.GetComponent<SpriteRenderer>().sprite;
        Vector3 targetCentre = targetBody.TransformPoint(LabelCentre(targetSprite, SmallLabelAreas[(int)borcaneMici[slot].CurrentChildIndex]));
        // The target's world scale multiplied by the sprites' size ratio: a target 1.0 wide, a
        // source 2.0 wide and a lossy scale of 0.5 give 0.25.
        Vector3 targetJarScale = Vector3.Scale(targetBody.lossyScale, new Vector3(
            targetSprite.bounds.size.x / sourceSprite.bounds.size.x,
            targetSprite.bounds.size.y / sourceSprite.bounds.size.y,
            1f));

        roundTween = DOTween.Sequence();
        roundTween.Append(flyingJar.transform.DOMove(targetCentre, jarFlightDuration).SetEase(Ease.InOutQuad));
        roundTween.Join(body.DOScale(targetJarScale, jarFlightDuration).SetEase(Ease.InOutQuad));
        roundTween.Join(label.DOScale(targetLabel.lossyScale, jarFlightDuration).SetEase(Ease.InOutQuad));
        roundTween.Join(label.DORotateQuaternion(targetLabel.rotation, jarFlightDuration).SetEase(Ease.InOutQuad));
        // Scaling and rotating about the clones' own pivots would drift them, so every update
        // re-centres the body's label point and the label's bounds on the moving parent.
        roundTween.OnUpdate(() =>
        {
            CentreVisual(body, sourceCentre, flyingJar.transform.position);
            CentreVisual(label, labelVisual.sprite.bounds.center, flyingJar.transform.position);
        });
        yield return roundTween.WaitForCompletion();
        Destroy(flyingJar);
        flyingJar = null;

        // After the flight, the placeholder is hidden, the real slot is shown and the label is
        // recorded in slot order.
        transparentJars[selectedCount].gameObject.SetActive(false);
        borcaneMici[slot].gameObject.SetActive(true);
        formeMici[slot].gameObject.SetActive(true);
        selected[selectedCount] = value;
        selectedCount++;
        // The source option is shown again and pops up from zero scale, so the same option can be
        // chosen more than once.
        ShowJar(borcaneMari[option], formeMari[option], options[option], true);
        Vector3 optionLabelScale = formeMari[option].transform.localScale;
        borcaneMari[option].transform.localScale = Vector3.zero;
        formeMari[option].transform.localScale = Vector3.zero;
        roundTween = DOTween.Sequence();
        roundTween.Append(borcaneMari[option].transform.DOScale(originalPoses[borcaneMari[option].transform].Scale, entranceDuration).SetEase(Ease.OutBack));
        roundTween.Join(formeMari[option].transform.DOScale(optionLabelScale, entranceDuration).SetEase(Ease.OutBack));
        yield return roundTween.WaitForCompletion();
        canClick = !gameIsDead;
    }

    /// <summary>
    /// Makes a clone at the source's world position and rotation under flyingJar, with its local
    /// scale set to the source's world scale.
    /// </summary>
    Transform CloneVisual(Transform source)
    {
        Transform clone = Instantiate(source, source.position, source.rotation, flyingJar.transform);
        clone.localScale = source.lossyScale;
        clone.gameObject.SetActive(true);
        return clone;
    }

    /// <summary>
    /// Answers are checked only once all three missing slots are filled.
    /// </summary>
    void OkButtonClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick || gameIsDead || selectedCount != MissingCount) return;
        canClick = false;
        StartCoroutine(CheckRow());
    }

    IEnumerator CheckRow()
    {
        bool correct = IsCorrectCompletion(pattern, selected);
        sManager.Play(correct ? goodFXClip : badFXClip);
        // A correct answer sets lives to 1 so the check below never applies; a wrong answer uses
        // the count returned by decreaseLifes.
        int lives = correct ? 1 : lifeHUD.decreaseLifes();
        roundTween = PressButton(okButton.transform);
        if (correct)
        {
            // Index 7 is the last missing slot, since validation requires eight small jars.
            Instantiate(goodEffectPrefab, borcaneMici[7].transform.position, Quaternion.identity);
            for (int i = 0; i < borcaneMici.Length; i++)
            {
                // The punches join the button-press sequence so they play together.
                roundTween.Join(borcaneMici[i].transform.DOPunchScale(originalPoses[borcaneMici[i].transform].Scale * .06f, .3f, 3, .5f));
                roundTween.Join(formeMici[i].transform.DOPunchScale(formeMici[i].transform.localScale * .06f, .3f, 3, .5f));
            }
        }
        else
        {
            // Only the three player-filled slots shake on a wrong answer.
            for (int i = GivenCount; i < borcaneMici.Length; i++)
            {
                roundTween.Join(borcaneMici[i].transform.DOShakePosition(.3f, new Vector3(.12f, 0, 0), 8, 0f));
                roundTween.Join(formeMici[i].transform.DOShakePosition(.3f, new Vector3(.12f, 0, 0), 8, 0f));
            }
        }
        yield return roundTween.WaitForCompletion();
        if (!correct)
        {
            // The shake can leave offsets, so the filled slots go back to their poses before the
            // selection is cleared.
            for (int i = GivenCount; i < borcaneMici.Length; i++)
            {
                borcaneMici[i].transform.localPosition = originalPoses[borcaneMici[i].transform].Position;
                formeMici[i].transform.localPosition = originalPoses[formeMici[i].transform].Position;
            }
            ClearSelections();
            RestoreChoices();
            // At zero lives die is called with 0; otherwise the same round continues.
            if (lives <= 0) die(0);
            else canClick = !gameIsDead;
            yield break;
        }

        yield return new WaitForSeconds(correctAnswerDelay);
        roundTween = DOTween.Sequence();
        for (int i = 0; i < borcaneMici.Length; i++)
        {
            Vector3 offset = Vector3.up * TopEntranceOffset;
            float delay = i * EntranceStagger;
            AnimateExit(borcaneMici[i].transform, offset, delay);
            AnimateExit(formeMici[i].transform, offset, delay);
        }
        for (int i = 0; i < borcaneMari.Length; i++)
        {
            Vector3 offset = Vector3.right * LeftEntranceOffset;
            float delay = i * EntranceStagger;
            AnimateExit(borcaneMari[i].transform, offset, delay);
            AnimateExit(formeMari[i].transform, offset, delay);
            AnimateExit(umbreBorcaneMari[i], offset, delay);
        }
        yield return roundTween.WaitForCompletion();
        // After the eighth round die is called with 1; otherwise the next round starts from
        // DoStart.
        round++;
        if (round >= RoundCount) die(1);
        else DoStart();
    }

    /// <summary>
    /// Does nothing when no jar has been placed yet.
    /// </summary>
    void ResetButtonClicked(GameObject target, MouseEventType type)
    {
        if (type != MouseEventType.DOWN || !canClick || gameIsDead || selectedCount == 0) return;
        canClick = false;
        ClearSelections();
        RestoreChoices();
        StartCoroutine(ResetFeedback());
    }

    void RestoreChoices()
    {
        for (int i = 0; i < borcaneMari.Length; i++)
            ShowJar(borcaneMari[i], formeMari[i], options[i], true);
    }

    IEnumerator ResetFeedback()
    {
        roundTween = PressButton(resetButton.transform);
        yield return roundTween.WaitForCompletion();
        canClick = !gameIsDead;
    }

    /// <summary>
    /// Shrinks the button to 90% of its recorded scale over 0.08 s, then returns over 0.16 s with
    /// an overshoot.
    /// </summary>
    Sequence PressButton(Transform button)
    {
        Vector3 scale = originalPoses[button].Scale;
        Sequence tween = DOTween.Sequence();
        tween.Append(button.DOScale(scale * .9f, .08f).SetEase(Ease.OutQuad));
        tween.Append(button.DOScale(scale, .16f).SetEase(Ease.OutBack));
        return tween;
    }

    /// <summary>
    /// Rounds 0 and 1 use length 2, rounds 2 to 5 length 3 and rounds 6 and 7 length 4. Rounds 0 to
    /// 3 use distinct shapes and colours, and rounds 4 and 5 use distinct shapes in one colour.
    /// </summary>
    static JarLabel[] CreatePattern(int roundIndex, System.Random rng)
    {
        int[] shapes = ShuffledIndices(4, rng);
        int[] colors = ShuffledIndices(ColorCount, rng);
        int length = roundIndex < 2 ? 2 : roundIndex < 6 ? 3 : 4;
        JarLabel[] result = new JarLabel[length];
        if (roundIndex < 4)
        {
            for (int i = 0; i < length; i++)
                result[i] = new JarLabel(shapes[i] * ColorCount + colors[i]);
        }
        else if (roundIndex < 6)
        {
            for (int i = 0; i < length; i++)
                result[i] = new JarLabel(shapes[i] * ColorCount + colors[0]);
        }
        else
        {
            int color = colors[0];
            // Rounds 6 and 7 alternate shapes 1 and 2 in one colour with set angles: round 6 uses
            // 0, 0, 180, 90 and round 7 uses 90, 0, 270, 90, in shuffled order.
            int firstAngle = roundIndex == 6 ? 0 : 90;
            result[0] = new JarLabel(ColorCount + color, firstAngle);
            result[1] = new JarLabel(2 * ColorCount + color, 0);
            result[2] = new JarLabel(ColorCount + color, firstAngle + 180);
            result[3] = new JarLabel(2 * ColorCount + color, 90);
            Shuffle(result, rng);
        }
        // From round 4 on, each label gets its own jar frame, drawn from a shuffle of the five
        // variants.
        if (roundIndex >= 4)
        {
            int[] variants = ShuffledIndices(JarVariantCount, rng);
            for (int i = 0; i < result.Length; i++)
                result[i] = new JarLabel(result[i].FormIndex, result[i].Angle, variants[i]);
        }
        return result;
    }

    /// <summary>
    /// Starts from the pattern labels. A length-4 pattern already gives four options; otherwise
    /// labels of shapes not yet used are added until there are four.
    /// </summary>
    static JarLabel[] CreateOptions(JarLabel[] values, int roundIndex, System.Random rng)
    {
        List<JarLabel> choices = new List<JarLabel>(values);
        if (values.Length < 4)
        {
            int[] shapeOrder = ShuffledIndices(4, rng);
            int[] colorOrder = ShuffledIndices(ColorCount, rng);
            foreach (int shape in shapeOrder)
            {
                if (!choices.Exists(value => value.FormIndex / ColorCount == shape))
                {
                    // From round 4 the added label takes the pattern's colour; earlier rounds take
                    // the colour at the current option count in a shuffled order.
                    int color = roundIndex >= 4 ? values[0].FormIndex % ColorCount : colorOrder[choices.Count];
                    choices.Add(new JarLabel(shape * ColorCount + color));
                    if (choices.Count == 4) break;
                }
            }
        }
        JarLabel[] result = choices.ToArray();

        // Added options get the first shuffled variant that no option uses yet, so all jar frames
        // stay distinct.
        if (roundIndex >= 4)
        {
            int[] variants = ShuffledIndices(JarVariantCount, rng);
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i].Variant >= 0) continue;
                foreach (int variant in variants)
                {
                    if (!Array.Exists(result, choice => choice.Variant == variant))
                    {
                        result[i] = new JarLabel(result[i].FormIndex, result[i].Angle, variant);
                        break;
                    }
                }
            }
        }
        Shuffle(result, rng);
        return result;
    }

    /// <summary>
    /// Compares each answer with the label expected at slots 5, 6 and 7; with a length-2 pattern
    /// those are indices 1, 0 and 1.
    /// </summary>
    static bool IsCorrectCompletion(JarLabel[] values, JarLabel[] answers)
    {
        if (answers.Length != MissingCount) return false;
        for (int i = 0; i < MissingCount; i++)
            if (!answers[i].SameAs(values[(GivenCount + i) % values.Length])) return false;
        return true;
    }

    /// <summary>
    /// Returns 0 to count - 1 in a random order.
    /// </summary>
    static int[] ShuffledIndices(int count, System.Random rng)
    {
        int[] values = new int[count];
        for (int i = 0; i < count; i++) values[i] = i;
        Shuffle(values, rng);
        return values;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place: each position from the end swaps with a random index at or
    /// before it.
    /// </summary>
    static void Shuffle<T>(T[] values, System.Random rng)
    {
        for (int i = values.Length - 1; i > 0; i--)
        {
            int other = rng.Next(i + 1);
            T value = values[i];
            values[i] = values[other];
            values[other] = value;
        }
    }

    /// <summary>
    /// Serializes every rotation of the pattern and keeps the ordinally smallest one, so [A, B] and
    /// [B, A] give the same key.
    /// </summary>
    static string PatternKey(JarLabel[] values)
    {
        string key = null;
        for (int offset = 0; offset < values.Length; offset++)
        {
            string rotation = "";
            for (int i = 0; i < values.Length; i++)
            {
                JarLabel value = values[(offset + i) % values.Length];
                rotation += value.FormIndex + ":" + value.Angle + ":" + value.Variant + ";";
            }
            if (key == null || string.CompareOrdinal(rotation, key) < 0) key = rotation;
        }
        return key;
    }

    /// <summary>
    /// One label: a form index, a rotation angle in degrees, and a jar frame, where -1 means the
    /// round's shared frame.
    /// </summary>
    private struct JarLabel
    {
        public readonly int FormIndex;
        public readonly int Angle;
        public readonly int Variant;
        public JarLabel(int formIndex, int angle = 0, int variant = -1)
        {
            FormIndex = formIndex;
            Angle = angle;
            Variant = variant;
        }
        public bool SameAs(JarLabel other)
        {
            return FormIndex == other.FormIndex && Angle == other.Angle && Variant == other.Variant;
        }
    }

    /// <summary>
    /// Checks the counts the code indexes by: 8 small jars, 4 large jars with colliders and
    /// shadows, 5 jar frames and 28 form frames with sprites, valid durations and non-null hearts.
    /// </summary>
    bool ValidateSetup()
    {
        if (lifeHUD == null || lifeHUD.hearts == null || lifeHUD.hearts.Length == 0 ||
            goodFX == null || badFX == null || goodEffectPrefab == null ||
            okButton == null || resetButton == null || borcaneMici == null || borcaneMici.Length != GivenCount + MissingCount ||
            formeMici == null || formeMici.Length != borcaneMici.Length ||
            borcaneMari == null || borcaneMari.Length != 4 ||
            formeMari == null || formeMari.Length != borcaneMari.Length ||
            umbreBorcaneMari == null || umbreBorcaneMari.Length != borcaneMari.Length ||
            !ValidSequence(borcaneTransparentPrefab, JarVariantCount) ||
            entranceDuration <= 0 || jarFlightDuration <= 0 || correctAnswerDelay < 0)
            return SetupError();
        for (int i = 0; i < borcaneMici.Length; i++)
            if (!ValidSequence(borcaneMici[i], JarVariantCount) ||
                !ValidSequence(formeMici[i], ColorCount * 4))
                return SetupError();
        for (int i = 0; i < borcaneMari.Length; i++)
            if (!ValidSequence(borcaneMari[i], JarVariantCount) ||
                !ValidSequence(formeMari[i], ColorCount * 4) ||
                umbreBorcaneMari[i] == null ||
                borcaneMari[i].GetComponent<Collider2D>() == null)
                return SetupError();
        // Every form sequence must show the same sprite for each frame, so a form index means the
        // same picture everywhere.
        for (int i = 0; i < ColorCount * 4; i++)
        {
            Sprite shape = formeMici[0].children[i].GetComponent<SpriteRenderer>().sprite;
            foreach (ObjectSequence form in formeMici)
                if (form.children[i].GetComponent<SpriteRenderer>().sprite != shape) return SetupError();
            foreach (ObjectSequence form in formeMari)
                if (form.children[i].GetComponent<SpriteRenderer>().sprite != shape) return SetupError();
        }
        foreach (SpriteRenderer heart in lifeHUD.hearts)
            if (heart == null) return SetupError();
        return true;
    }

    static bool ValidSequence(ObjectSequence sequence, int count)
    {
        if (sequence == null || sequence.children == null || sequence.children.Length != count) return false;
        foreach (GameObject child in sequence.children)
            if (child == null || child.GetComponent<SpriteRenderer>() == null || child.GetComponent<SpriteRenderer>().sprite == null)
                return false;
        return true;
    }

    /// <summary>
    /// Logs the setup message and returns false so a caller can return its result directly.
    /// </summary>
    bool SetupError()
    {
        Debug.LogError("Cap2Game3: verifică referințele din SCRIPT: 8 borcane mici cu 28 de forme fiecare, 4 borcane mari cu aceleași forme în aceeași ordine, 5 variante de borcane/borcane transparente, collidere și cele 4 umbre ale borcanelor mari, LifeHUD, bifa, reset, sunete și efect.", this);
        return false;
    }

    /// <summary>
    /// Stops the coroutines and tweens, removes the flight clone and placeholders, unsubscribes the
    /// handlers and restores every recorded pose.
    /// </summary>
    void OnDestroy()
    {
        canClick = false;
        StopAllCoroutines();
        if (roundTween != null) roundTween.Kill();
        if (flyingJar != null) Destroy(flyingJar);
        if (okEvent != null) okEvent.MouseEvent -= OkButtonClicked;
        if (resetEvent != null) resetEvent.MouseEvent -= ResetButtonClicked;
        if (jarEvents != null)
            foreach (SequenceMouseEvent evt in jarEvents)
                if (evt != null) evt.MouseEvent -= FormaMareClicked;
        foreach (ObjectSequence sequence in transparentJars)
            if (sequence != null) Destroy(sequence.gameObject);
        foreach (KeyValuePair<Transform, OriginalPose> entry in originalPoses)
            if (entry.Key != null) entry.Value.Restore(entry.Key);
    }

    /// <summary>
    /// A transform's local position, scale and rotation and its active flag, captured on
    /// construction and put back by Restore.
    /// </summary>
    private struct OriginalPose
    {
        public Vector3 Position;
        public Vector3 Scale;
        public Quaternion Rotation;
        public bool Active;
        public OriginalPose(Transform target)
        {
            Position = target.localPosition;
            Scale = target.localScale;
            Rotation = target.localRotation;
            Active = target.gameObject.activeSelf;
        }
        public void Restore(Transform target)
        {
            target.localPosition = Position;
            target.localScale = Scale;
            target.localRotation = Rotation;
            target.gameObject.SetActive(Active);
        }
    }
}
