/*
 * Runs a left/right listening game. A voice clip names a side, and the player clicks one of two
 * arrow buttons. Start checks the inspector references, registers sounds, and draws the side
 * sequence and both hole orders from one seeded System.Random. It then hooks the mouse events and
 * starts the first round. A correct click sends the castor to the next hole on that side, hammers
 * a plank over it, returns it home and moves to the next round, and it calls die(1) after the last
 * one. A wrong click disables that button for the round and costs a life, with die(0) at zero
 * lives. canClick, set only through SetInput, gates all input. castorPosition is re-applied after
 * every animator Play and every LateUpdate.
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
using Random = UnityEngine.Random;

public class Cap4Game3Script : MainGameScript {
    /// <summary>
    /// ValidateSetup rejects any value other than 8.
    /// </summary>
    public int ture = 8;
    public LifeHUD lifeHUD;

    public AudioClip goodFX;
    public AudioClip badFX;
    public AudioClip angryFX;
    public AudioClip ciocanFX;
    public ParticleSystemCleaner goodEffectPrefab;
    public GameObject reListenButton;
    /// <summary>
    /// Side 0 is left, matching the directions value that SpeakDirection announces as "stânga".
    /// Each side must have exactly 4 distinct holes with sprites.
    /// </summary>
    public GameObject[] gauriLeft;
    public GameObject[] gauriRight;
    /// <summary>
    /// A button's index is compared directly with the directions value, so index 0 answers left.
    /// Each light must be a child of its button.
    /// </summary>
    public GameObject[] buttons;
    public GameObject[] buttonLights;
    public Animator castorAnimator;
    public GameObject lemnPrefab;
    public SpriteRenderer castorBody;
    public Transform angryEffect;
    public ParticleSystem workCloudPrefab;
    public AudioClip leftFX;
    public AudioClip rightFX;

    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip;
    private SoundClip badFXClip;
    private SoundClip angryFXClip;
    private SoundClip ciocanFXClip;
    /// <summary>
    /// Indexed by side. An entry is null when its clip is unassigned, and SpeakDirection then waits
    /// a fixed 0.8s.
    /// </summary>
    private readonly SoundClip[] directionClips = new SoundClip[2];
    private MouseEventProccessor mouseProcessor;
    private bool previousMouseMoveCapture;
    private MouseEventSystem reListenEvents;
    private Vector3 reListenScale;
    private readonly MouseEventSystem[] buttonEvents = new MouseEventSystem[2];
    /// <summary>
    /// Cleared in DoStart, so a wrongly clicked button stays disabled only until the next round.
    /// </summary>
    private readonly bool[] rejectedAnswers = new bool[2];
    private readonly Vector3[] buttonScales = new Vector3[2];
    private readonly bool[] buttonHovered = new bool[2];
    private readonly Tween[] buttonTweens = new Tween[2];
    private ParticleSystem[] angryParticles;
    private SpriteRenderer[][] holeSprites;
    /// <summary>
    /// Per side, the order in which hole indices are repaired. It is read at repairedCounts[side],
    /// so no side may be named more times than its order has entries.
    /// </summary>
    private int[][] holeOrder;
    private int[] directions;
    private readonly int[] repairedCounts = new int[2];
    private int roundIndex;
    private AudibleSound directionVoice;
    private AudibleSound angryVoice;
    private AudibleSound hammerVoice;
    private readonly List<ParticleSystem> workClouds = new List<ParticleSystem>();
    private Coroutine hammerSounds;
    /// <summary>
    /// castorPosition is the position every write goes through, clamped in Y. The ready flag gates
    /// its re-application and is false before setup succeeds and after OnDisable.
    /// </summary>
    private Vector3 castorPosition;
    private Vector3 castorHome;
    private bool castorPositionReady;

    private void Start() {
        // On failed validation nothing is registered or started, so the game stays idle.
        if (!ValidateSetup()) {
            return;
        }

        // Set before DoStart so that PlayCastor re-applies the stored position.
        castorPositionReady = true;
        SetCastorPosition(castorAnimator.transform.position);
        castorHome = castorPosition;
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = RegisterSound(goodFX);
        badFXClip = RegisterSound(badFX);
        angryFXClip = RegisterSound(angryFX);
        ciocanFXClip = RegisterSound(ciocanFX);
        if (ciocanFXClip != null) {
            ciocanFXClip.RelativeVolume = 0.5f;
        }
        directionClips[0] = leftFX != null ? sManager.addSound(leftFX, "VOICE") : null;
        directionClips[1] = rightFX != null ? sManager.addSound(rightFX, "VOICE") : null;

        // The Unity Random only supplies the seed. The three calls below share one stream, so
        // their order determines the results.
        System.Random random = new System.Random(Random.Range(0, int.MaxValue));
        directions = Cap4Game3Rules.BuildDirections(random);
        holeOrder = new int[][] {
            Cap4Game3Rules.BuildHoleOrder(random),
            Cap4Game3Rules.BuildHoleOrder(random)
        };
        holeSprites = new SpriteRenderer[][] {
            new SpriteRenderer[4],
            new SpriteRenderer[4]
        };
        for (int i = 0; i < 4; i++) {
            holeSprites[0][i] = gauriLeft[i].GetComponent<SpriteRenderer>();
            holeSprites[1][i] = gauriRight[i].GetComponent<SpriteRenderer>();
            gauriLeft[i].SetActive(true);
            gauriRight[i].SetActive(true);
        }

        // The true argument includes inactive children, since SetAngryEffect keeps the effect
        // object hidden between uses.
        angryParticles = angryEffect.GetComponentsInChildren<ParticleSystem>(true);
        SetAngryEffect(false);

        reListenScale = reListenButton.transform.localScale;
        reListenEvents = reListenButton.GetOrAddComponent<MouseEventSystem>();
        reListenEvents.hasDoubleClick = false;
        reListenEvents.MouseEvent += ReListenButtonClicked;
        for (int i = 0; i < buttons.Length; i++) {
            buttonScales[i] = buttons[i].transform.localScale;
            buttonLights[i].SetActive(false);
            buttonEvents[i] = buttons[i].GetOrAddComponent<MouseEventSystem>();
            buttonEvents[i].hasDoubleClick = false;
            buttonEvents[i].MouseEvent += ButtonClicked;
        }
        mouseProcessor = MouseEventProccessor.Instance;
        previousMouseMoveCapture = mouseProcessor.captureMouseMouveEvents;
        // Move capture is enabled so ENTER/OVER/EXIT events arrive for button hover. The previous
        // setting is restored in OnDisable.
        mouseProcessor.captureMouseMouveEvents = true;

        DoStart();
    }

    /// <summary>
    /// Starts a round. Input stays off until SpeakDirection finishes.
    /// </summary>
    private void DoStart() {
        Array.Clear(rejectedAnswers, 0, rejectedAnswers.Length);
        PlayCastor("idle");
        StartCoroutine(SpeakDirection());
    }

    private void ReListenButtonClicked(GameObject target, MouseEventType type) {
        // Re-plays the current side's clip. Input is closed until the clip ends.
        if (type == MouseEventType.CLICK && canClick && !gameIsDead) {
            SetInput(false);
            PulseButton(reListenButton.transform, reListenScale);
            StartCoroutine(SpeakDirection());
        }
    }

    private void ButtonClicked(GameObject target, MouseEventType type) {
        int index = Array.IndexOf(buttons, target);
        if (index < 0) {
            return;
        }
        // EXIT is handled before the input gate, so a hover scale is undone even while input is
        // blocked.
        if (type == MouseEventType.EXIT) {
            SetButtonHover(index, false);
            return;
        }
        if (!canClick || gameIsDead || rejectedAnswers[index]) {
            return;
        }
        if (type == MouseEventType.ENTER || type == MouseEventType.OVER) {
            SetButtonHover(index, true);
            return;
        }
        if (type != MouseEventType.CLICK) {
            return;
        }
        // Input closes on every click and reopens only through SpeakDirection (next round) or
        // BadAnswer.
        SetInput(false);
        StartCoroutine(FlashButton(index));
        if (index == directions[roundIndex]) {
            StartCoroutine(GoodAnswer());
        } else {
            // The rejected flag keeps this button off in SetInput, so only the other button
            // remains clickable for the rest of the round.
            rejectedAnswers[index] = true;
            StartCoroutine(BadAnswer());
        }
    }

    private IEnumerator SpeakDirection() {
        SetInput(false);
        int side = directions[roundIndex];
        Debug.Log("cerinta: " + (side == 0 ? "stânga" : "dreapta"));
        SoundClip clip = directionClips[side];
        directionVoice = clip != null ? clip.Play() : null;
        // Waits for the clip plus 0.1s before accepting answers.
        yield return new WaitForSeconds(clip != null ? clip.Length + 0.1f : 0.8f);
        directionVoice = null;
        SetInput(true);
    }

    private IEnumerator GoodAnswer() {
        Play(goodFXClip);
        // The speed makes the happy clip fit the 0.55s wait. A 1.1s clip plays at speed 2.
        PlayCastor("happy", ClipLength("happy") / 0.55f);
        yield return new WaitForSeconds(0.55f);

        int side = directions[roundIndex];
        // repairedCounts is incremented only at the end of this coroutine, so the same hole is
        // used throughout.
        int holeIndex = holeOrder[side][repairedCounts[side]];
        SpriteRenderer hole = holeSprites[side][holeIndex];
        yield return MoveToHole(hole);

        Bounds holeBounds = hole.bounds;
        Vector3 cloudCenter = holeBounds.center;
        // The cloud is 1.6 times the hole's larger bound. A 0.5×0.3 hole gives a diameter of 0.8.
        ParticleSystem workCloud = CreateWorkCloud(cloudCenter,
            Mathf.Max(holeBounds.size.x, holeBounds.size.y) * 1.6f);
        PlayCastor("ciocan", 0.6f);
        if (ciocanFXClip != null) {
            hammerSounds = StartCoroutine(PlayHammerSounds());
        }
        // Three star bursts 0.32s apart. The plank appears on the second burst, in the middle of
        // the hammering.
        for (int burst = 0; burst < 3; burst++) {
            SpawnStars(cloudCenter);
            if (burst == 1) {
                CoverHole(hole);
            }
            yield return new WaitForSeconds(0.32f);
        }
        // The hammer loop is stopped before PlayCastor leaves the ciocan state, and its sound is
        // cut.
        StopHammerSounds();
        PlayCastor("idle");
        // The cloud stops emitting but keeps its live particles, which fade during the 0.5s wait
        // before ClearWorkClouds destroys it.
        workCloud.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        yield return new WaitForSeconds(0.5f);
        ClearWorkClouds();
        yield return MoveCastor(castorHome);

        repairedCounts[side]++;
        roundIndex++;
        // After the last direction the castor cheers for one happy clip plus 0.3s and the game
        // ends as won. Otherwise the next round starts.
        if (roundIndex >= directions.Length) {
            PlayCastor("happy");
            yield return new WaitForSeconds(ClipLength("happy") + 0.3f);
            die(1);
            yield break;
        }
        DoStart();
    }

    /// <summary>
    /// Each frame, floor(normalizedTime) counts passes through the ciocan clip. Whenever it
    /// changes, including the first frame (0 versus -1), the hammer sound restarts. The loop ends
    /// when the animator is no longer in ciocan.
    /// </summary>
    private IEnumerator PlayHammerSounds() {
        int lastStroke = -1;
        while (true) {
            AnimatorStateInfo state = castorAnimator.GetCurrentAnimatorStateInfo(0);
            if (!state.IsName("ciocan")) {
                break;
            }
            int stroke = Mathf.FloorToInt(state.normalizedTime);
            if (stroke != lastStroke) {
                if (hammerVoice == null) {
                    hammerVoice = ciocanFXClip.Play();
                } else {
                    hammerVoice.Stop();
                    hammerVoice.Play();
                }
                lastStroke = stroke;
            }
            yield return null;
        }
        if (hammerVoice != null) {
            hammerVoice.Stop();
        }
        hammerVoice = null;
    }

    /// <summary>
    /// Stops the hammer coroutine and its sound. It does nothing harmful when neither is running,
    /// and both fields end up null.
    /// </summary>
    private void StopHammerSounds() {
        if (hammerSounds != null) {
            StopCoroutine(hammerSounds);
        }
        hammerSounds = null;
        if (hammerVoice != null) {
            hammerVoice.Stop();
        }
        hammerVoice = null;
    }

    private IEnumerator MoveToHole(SpriteRenderer hole) {
        PlayCastor("idle");
        // The offset runs from the castor root to the body sprite's centre. Subtracting it puts
        // the body, not the pivot, over the hole. A body centre 1 unit above the root puts the
        // root 1 unit below the hole centre.
        Vector3 bodyOffset = castorBody.bounds.center - castorPosition;
        Vector3 destination = hole.bounds.center - bodyOffset;
        yield return MoveCastor(destination);
    }

    private IEnumerator MoveCastor(Vector3 destination) {
        // Y is clamped and Z kept, so the tween never leaves the allowed band or changes depth.
        destination.y = Cap4Game3Rules.ClampCastorY(destination.y);
        destination.z = castorPosition.z;
        // Moves at 6 units per second with a 0.25s minimum. A distance of 3 takes 0.5s, and 0.9
        // takes 0.25s.
        float duration = Mathf.Max(0.25f, Vector3.Distance(castorPosition, destination) / 6f);
        // Every tween step goes through SetCastorPosition. SetTarget(this) lets DOTween.Kill(this)
        // in OnDisable stop it.
        Tween move = DOVirtual.Vector3(castorPosition, destination, duration, SetCastorPosition)
            .SetEase(Ease.InOutSine)
            .SetTarget(this);
        // The loop also ends if the tween is killed, then the castor is snapped to the
        // destination.
        while (move.IsActive() && !move.IsComplete()) {
            yield return null;
        }
        SetCastorPosition(destination);
    }

    private void SetCastorPosition(Vector3 position) {
        position.y = Cap4Game3Rules.ClampCastorY(position.y);
        castorPosition = position;
        castorAnimator.transform.position = position;
    }

    /// <summary>
    /// Runs after the animator has updated this frame, so any transform motion from the clips is
    /// overwritten by the stored position.
    /// </summary>
    private void LateUpdate() {
        if (castorPositionReady && castorAnimator != null) {
            SetCastorPosition(castorPosition);
        }
    }

    private IEnumerator BadAnswer() {
        Play(badFXClip);
        // decreaseLifes returns the remaining lives, and zero or fewer ends the game.
        int lives = lifeHUD.decreaseLifes();
        string state = Random.value < 0.5f ? "angry" : "angry2";
        // One of two angry states is picked at random. Its clip is sped to last 1.2s for "angry"
        // or 0.9s for "angry2", matching the wait below.
        float targetDuration = state == "angry" ? 1.2f : 0.9f;
        PlayCastor(state, ClipLength(state) / targetDuration);
        SetAngryEffect(true);
        angryVoice = angryFXClip != null ? angryFXClip.Play() : null;
        yield return new WaitForSeconds(targetDuration);
        SetAngryEffect(false);
        if (angryVoice != null) {
            angryVoice.Stop();
        }
        angryVoice = null;
        // After die(0) input stays closed.
        if (lives <= 0) {
            die(0);
            yield break;
        }
        PlayCastor("idle");
        SetInput(true);
    }

    private void CoverHole(SpriteRenderer hole) {
        GameObject plank = Instantiate(lemnPrefab, hole.transform.position, hole.transform.rotation, transform);
        // The plank gets the prefab's scale multiplied by the hole's world scale and is sorted one
        // step above the hole.
        plank.transform.localScale = Vector3.Scale(lemnPrefab.transform.localScale, hole.transform.lossyScale);
        SpriteRenderer plankSprite = plank.GetComponent<SpriteRenderer>();
        plankSprite.sortingLayerID = hole.sortingLayerID;
        plankSprite.sortingOrder = hole.sortingOrder + 1;
        // Moves the plank so its sprite's bounds centre, which may be away from the pivot, sits on
        // the hole's visual centre. The hole is then hidden.
        plank.transform.position = hole.bounds.center
            - plank.transform.TransformVector(plankSprite.sprite.bounds.center);
        hole.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reconfigures every relevant module of the prefab copy, so the prefab's own settings do not
    /// matter. Sizes scale with diameter: at 0.8 the start size is 0.44–0.56, speed 0.096 and
    /// radius 0.144.
    /// </summary>
    private ParticleSystem CreateWorkCloud(Vector3 point, float diameter) {
        ParticleSystem cloud = Instantiate(workCloudPrefab, point, Quaternion.identity, transform);
        cloud.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        cloud.transform.localScale = Vector3.one;
        ParticleSystem.MainModule main = cloud.main;
        main.loop = true;
        main.playOnAwake = false;
        main.stopAction = ParticleSystemStopAction.None;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.startLifetime = 0.45f;
        main.startSpeed = diameter * 0.12f;
        main.startSize = new ParticleSystem.MinMaxCurve(diameter * 0.55f, diameter * 0.7f);
        main.startColor = new Color(0.97f, 0.95f, 0.9f, 1f);
        main.maxParticles = 64;
        ParticleSystem.EmissionModule emission = cloud.emission;
        emission.enabled = true;
        // Clearing the bursts leaves only the 48 per second stream. With a 0.45s lifetime that is
        // about 22 live particles, under the 64 cap.
        emission.SetBursts(new ParticleSystem.Burst[0]);
        emission.rateOverTime = 48f;
        ParticleSystem.ShapeModule shape = cloud.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = diameter * 0.18f;
        ParticleSystemRenderer renderer = cloud.GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.alignment = ParticleSystemRenderSpace.View;
        renderer.sortingLayerID = castorBody.sortingLayerID;
        // Order 100 in the castor body's layer. The stars use 110, so they draw over the cloud.
        renderer.sortingOrder = 100;
        // Pre-simulates 0.25s so the cloud is already full when it appears.
        cloud.Simulate(0.25f, true, true, true);
        cloud.Play(true);
        workClouds.Add(cloud);
        return cloud;
    }

    private void SpawnStars(Vector3 point) {
        // Stars are not tracked in workClouds, so ClearWorkClouds does not remove them.
        Component star = Instantiate(goodEffectPrefab, point, goodEffectPrefab.transform.rotation, transform);
        star.transform.localScale *= 0.7f;
        ParticleSystemRenderer[] renderers = star.GetComponentsInChildren<ParticleSystemRenderer>(true);
        foreach (ParticleSystemRenderer renderer in renderers) {
            renderer.sortingLayerID = castorBody.sortingLayerID;
            renderer.sortingOrder = 110;
        }
    }

    private void SetAngryEffect(bool show) {
        if (angryEffect == null) {
            return;
        }
        // The object is activated before particles are played and deactivated only after they are
        // stopped and cleared. Each call therefore restarts the effect from empty.
        if (show) {
            angryEffect.gameObject.SetActive(true);
        }
        if (angryParticles != null) {
            foreach (ParticleSystem particle in angryParticles) {
                if (particle == null) {
                    continue;
                }
                particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                if (show) {
                    particle.Play(true);
                }
            }
        }
        if (!show) {
            angryEffect.gameObject.SetActive(false);
        }
    }

    private void ClearWorkClouds() {
        foreach (ParticleSystem cloud in workClouds) {
            if (cloud != null) {
                Destroy(cloud.gameObject);
            }
        }
        workClouds.Clear();
    }

    /// <summary>
    /// Resets animated properties, restarts the state from time 0 and evaluates it at once. The
    /// stored position is then re-applied because that first frame may move the transform.
    /// </summary>
    private void PlayCastor(string state, float speed = 1f) {
        castorAnimator.WriteDefaultValues();
        castorAnimator.speed = speed;
        castorAnimator.Play(state, 0, 0f);
        castorAnimator.Update(0f);
        if (castorPositionReady) {
            SetCastorPosition(castorPosition);
        }
    }

    /// <summary>
    /// Matches by clip name, not state name. The 0.05 floor keeps speed divisions finite, and 0.5
    /// is returned when no clip matches.
    /// </summary>
    private float ClipLength(string state) {
        foreach (AnimationClip clip in castorAnimator.runtimeAnimatorController.animationClips) {
            if (clip.name == state) {
                return Mathf.Max(0.05f, clip.length);
            }
        }
        return 0.5f;
    }

    private void SetInput(bool ready) {
        // Input never reopens once the game is dead. A rejected button stays off, and any button
        // that is turned off loses its hover scale.
        canClick = ready && !gameIsDead;
        for (int i = 0; i < buttonEvents.Length; i++) {
            buttonEvents[i].canProces = canClick && !rejectedAnswers[i];
            if (!buttonEvents[i].canProces) {
                SetButtonHover(i, false);
            }
        }
        reListenEvents.canProces = canClick;
    }

    private void SetButtonHover(int index, bool hovered) {
        // Repeated OVER events with an unchanged state return early instead of restarting the 1.08
        // scale tween.
        if (buttonHovered[index] == hovered) {
            return;
        }
        buttonHovered[index] = hovered;
        if (buttonTweens[index] != null && buttonTweens[index].IsActive()) {
            buttonTweens[index].Kill();
        }
        Vector3 target = buttonScales[index] * (hovered ? 1.08f : 1f);
        buttonTweens[index] = buttons[index].transform.DOScale(target, 0.12f)
            .SetEase(Ease.OutSine)
            .SetTarget(this);
    }

    /// <summary>
    /// Lights the button for 0.16s alongside the press animation.
    /// </summary>
    private IEnumerator FlashButton(int index) {
        buttonLights[index].SetActive(true);
        PlayButtonPress(index);
        yield return new WaitForSeconds(0.16f);
        buttonLights[index].SetActive(false);
    }

    private void PlayButtonPress(int index) {
        if (buttonTweens[index] != null && buttonTweens[index].IsActive()) {
            buttonTweens[index].Kill();
        }
        // The press (0.9 scale, then back over 0.24s total) is stored as the button's tween, so a
        // later hover change kills it instead of fighting it.
        Sequence press = DOTween.Sequence().SetTarget(this);
        buttonTweens[index] = press;
        press.Append(buttons[index].transform.DOScale(buttonScales[index] * 0.9f, 0.07f));
        press.Append(buttons[index].transform.DOScale(buttonScales[index], 0.17f).SetEase(Ease.OutBack));
    }

    private void PulseButton(Transform button, Vector3 scale) {
        // Not stored per button. It is only stopped by DOTween.Kill(this).
        Sequence pulse = DOTween.Sequence().SetTarget(this);
        pulse.Append(button.DOScale(scale * 0.9f, 0.07f));
        pulse.Append(button.DOScale(scale, 0.17f).SetEase(Ease.OutBack));
    }

    private SoundClip RegisterSound(AudioClip clip) {
        if (clip == null) {
            return null;
        }
        // Effects go to the "SFX" group. Direction clips are added under "VOICE" in Start.
        return sManager.addSound(clip, "SFX");
    }

    private static void Play(SoundClip clip) {
        if (clip != null) {
            clip.Play();
        }
    }

    private bool ValidateSetup() {
        // Basic references and counts are checked first. The element checks below run only if
        // those pass, since they index the arrays.
        bool ready = ture == 8
            && lifeHUD != null && lifeHUD.hearts != null && lifeHUD.hearts.Length > 0
            && reListenButton != null
            && reListenButton.GetComponent<Collider2D>() != null
            && buttons != null && buttons.Length == 2
            && buttonLights != null && buttonLights.Length == 2
            && castorAnimator != null && castorAnimator.runtimeAnimatorController != null
            && gauriLeft != null && gauriLeft.Length == 4
            && gauriRight != null && gauriRight.Length == 4
            && lemnPrefab != null && lemnPrefab.GetComponent<SpriteRenderer>() != null
            && lemnPrefab.GetComponent<SpriteRenderer>().sprite != null
            && castorBody != null && castorBody.sprite != null
            && angryEffect != null
            && workCloudPrefab != null && workCloudPrefab.GetComponent<ParticleSystemRenderer>() != null
            && goodEffectPrefab != null;
        if (ready) {
            foreach (SpriteRenderer heart in lifeHUD.hearts) {
                ready &= heart != null;
            }
            foreach (GameObject button in buttons) {
                ready &= button != null && button.GetComponent<Collider2D>() != null;
            }
            for (int i = 0; i < buttons.Length; i++) {
                ready &= buttons[i] != null && buttonLights[i] != null
                    && buttonLights[i].transform.parent == buttons[i].transform;
            }
            // Array.IndexOf returns the first match, so the same object in both slots would make
            // index 1 unreachable.
            ready &= buttons[0] != buttons[1] && angryEffect.GetComponentsInChildren<ParticleSystem>(true).Length > 0;
            HashSet<GameObject> holes = new HashSet<GameObject>();
            foreach (GameObject[] side in new[] { gauriLeft, gauriRight }) {
                foreach (GameObject hole in side) {
                    // HashSet.Add returns false for an object already seen, so the same hole
                    // listed twice, on either side, fails.
                    ready &= hole != null && holes.Add(hole) && hole.GetComponent<SpriteRenderer>() != null
                        && hole.GetComponent<SpriteRenderer>().sprite != null;
                }
            }
            // Each state must exist both as a clip name, for ClipLength, and as an animator state,
            // for Play.
            string[] states = { "idle", "happy", "ciocan", "angry", "angry2" };
            foreach (string state in states) {
                bool found = false;
                foreach (AnimationClip clip in castorAnimator.runtimeAnimatorController.animationClips) {
                    found |= clip.name == state;
                }
                ready &= found && castorAnimator.HasState(0, Animator.StringToHash(state));
            }
        }
        if (!ready) {
            Debug.LogError("cap4game3: verifică referințele din SCRIPT (4 găuri stânga, 4 dreapta, 2 săgeți și color_light, reascultă, castor, foc, nori și lemn).", this);
        }
        return ready;
    }

    private void OnDisable() {
        // Clearing the ready flag stops LateUpdate and PlayCastor from moving the castor after
        // shutdown.
        canClick = false;
        castorPositionReady = false;
        StopHammerSounds();
        StopAllCoroutines();
        // Kills the castor move, button tweens and pulses, all of which use this component as
        // their target.
        DOTween.Kill(this);
        if (mouseProcessor != null) {
            mouseProcessor.captureMouseMouveEvents = previousMouseMoveCapture;
        }
        for (int i = 0; i < buttonEvents.Length; i++) {
            buttonHovered[i] = false;
            // buttonEvents[i] is set only once Start has passed validation, so buttonScales[i]
            // holds a recorded scale here.
            if (buttonEvents[i] != null && buttons[i] != null) {
                buttons[i].transform.localScale = buttonScales[i];
            }
            if (buttonLights != null && i < buttonLights.Length && buttonLights[i] != null) {
                buttonLights[i].SetActive(false);
            }
        }
        if (directionVoice != null) {
            directionVoice.Stop();
        }
        if (angryVoice != null) {
            angryVoice.Stop();
        }
        SetAngryEffect(false);
        ClearWorkClouds();
    }

    /// <summary>
    /// Removes the handlers added in Start from the button event components.
    /// </summary>
    private void OnDestroy() {
        if (reListenEvents != null) {
            reListenEvents.MouseEvent -= ReListenButtonClicked;
        }
        foreach (MouseEventSystem buttonEvent in buttonEvents) {
            if (buttonEvent != null) {
                buttonEvent.MouseEvent -= ButtonClicked;
            }
        }
    }
}
