/*
 * Runs a five-round phone game: each round shows an image, the player types up to three digits and
 * then calls or hangs up, and Cap5Game3Rules judges the answer. Start validates references, wires
 * twelve buttons to handlers and deals the rounds; DoStart resets per-round state and slides the
 * phone and image in. A right answer plays feedback, slides both out and advances roundIndex,
 * calling die(1) after the last round. A wrong one costs a life and shakes the phone, then reopens
 * input or calls die(0) when lives run out. canClick gates every handler while animations run.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using EduUtils.Events;
using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Sound;
using EduUtils.Visual;

public class Cap5Game3Script : MainGameScript {
	public int ture = 5;
	public LifeHUD lifeHUD;
	/// <summary>
	/// ValidateSetup requires at least three emergency and two ordinary indices, all within
	/// imagini's children and none shared or repeated.
	/// </summary>
	public int[] emergencyImageIndices = { 8, 9, 10, 11, 12, 13, 14, 15, 16 };
	public int[] nonEmergencyImageIndices = { 0, 1, 2, 3, 4, 5, 7 };
	public AudioClip goodFX, badFX, ringFX, buttonFX;
	public ParticleSystemCleaner goodEffectPrefab;
	public GameObject resetButton;
	public Transform telefonTransform;
	public GameObject sunaButton, inchideButton;
	public GameObject[] buttoaneTelefon, liniiTelefon;
	public ObjectSequence[] numereEcran;
	public ObjectSequence imagini;
	public GameObject sunaLight, inchideLight;
	private bool canClick;
	private SoundManager sManager; private SoundClip goodFXClip, badFXClip, ringFXClip, buttonFXClip; private AudibleSound playingRing;
	/// <summary>
	/// The twelve slots share one layout: 0-8 are keypad keys (key i types digit i+1), 9 is
	/// sunaButton, 10 inchideButton and 11 resetButton; Start, PulseButton and OnDestroy all rely
	/// on it.
	/// </summary>
	private readonly MouseEventSystem[] buttonEvents = new MouseEventSystem[12];
	private readonly GameObject[] buttons = new GameObject[12];
	private readonly Vector3[] buttonScales = new Vector3[12];
	private readonly Tween[] buttonTweens = new Tween[12];
	/// <summary>
	/// Numbers already called wrongly this round; calling one again is ignored, so a repeated wrong
	/// number costs only one life.
	/// </summary>
	private readonly HashSet<string> rejectedCalls = new HashSet<string>();
	private string enteredNumber = "";
	private bool rejectedHangup; private Cap5Game3Rules.Round[] rounds; private int roundIndex;
	private Vector3 phoneHome, imagesHome; private float cursorResetTime; private const float SlideDistance = 24f;
	void Start () {
		// Stops before touching any reference if the setup is incomplete.
		if (!ValidateSetup()) return;
		SoundManager.reset(); sManager = SoundManager.getInstance();
		goodFXClip = goodFX != null ? sManager.addSound(goodFX, "SFX") : null;
		badFXClip = badFX != null ? sManager.addSound(badFX, "SFX") : null;
		ringFXClip = ringFX != null ? sManager.addSound(ringFX, "SFX") : null;
		buttonFXClip = buttonFX != null ? sManager.addSound(buttonFX, "SFX") : null;
		for (int i = 0; i < buttons.Length; i++) {
			buttons[i] = i < 9 ? buttoaneTelefon[i] : i == 9 ? sunaButton : i == 10 ? inchideButton : resetButton;
			buttonScales[i] = buttons[i].transform.localScale;
			buttonEvents[i] = buttons[i].GetOrAddComponent<MouseEventSystem>();
			buttonEvents[i].hasDoubleClick = false;
			if (i < 9) buttonEvents[i].MouseEvent += ButonTelefonClicked;
			else if (i == 9) buttonEvents[i].MouseEvent += SunaButtonClicked;
			else if (i == 10) buttonEvents[i].MouseEvent += InchideButtonClicked;
			else buttonEvents[i].MouseEvent += ResetButtonClicked;
		}
		sunaLight.SetActive(false); inchideLight.SetActive(false);
		imagini.startRandom = false;
		foreach (ObjectSequence number in numereEcran) number.startRandom = false;
		// Home positions are captured first so the pieces can start offscreen and Slide can return
		// them exactly.
		phoneHome = telefonTransform.position; imagesHome = imagini.transform.position;
		telefonTransform.position = phoneHome + Vector3.left * SlideDistance;
		imagini.transform.position = imagesHome + Vector3.right * SlideDistance;
		// Seeds System.Random from Unity's Random so the round order varies between plays.
		rounds = Cap5Game3Rules.Build(emergencyImageIndices, nonEmergencyImageIndices, new System.Random(Random.Range(0, int.MaxValue)));
		StartCoroutine(DoStart());
	} // Start
	IEnumerator DoStart () {
		// Per-round state resets before sliding in, with input off until the slide ends.
		SetInput(false); enteredNumber = ""; rejectedCalls.Clear(); rejectedHangup = false;
		RefreshDisplay(); imagini.setCurrentChildIndex(rounds[roundIndex].ImageIndex);
		yield return Slide(true); SetInput(true);
	} // DoStart
	private void ResetButtonClicked (GameObject target, MouseEventType type) {
		if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
		PulseButton(11); enteredNumber = ""; RefreshDisplay();
	} // ResetButtonClicked
	private void SunaButtonClicked (GameObject target, MouseEventType type) {
		if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
		PulseButton(9);
		// Empty numbers and numbers already rejected this round do nothing beyond the button
		// pulse.
		if (enteredNumber.Length == 0 || rejectedCalls.Contains(enteredNumber)) return;
		bool correct = Cap5Game3Rules.IsCorrect(rounds[roundIndex].Emergency, enteredNumber, true);
		// Input stays off until GoodAnswer or BadAnswer finishes, blocking a second answer
		// meanwhile.
		SetInput(false);
		if (correct) StartCoroutine(GoodAnswer(true));
		else { rejectedCalls.Add(enteredNumber); StartCoroutine(BadAnswer()); }
	} // SunaButtonClicked
	private void InchideButtonClicked (GameObject target, MouseEventType type) {
		if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
		PulseButton(10);
		// A wrong hang-up is penalized only once per round.
		if (rejectedHangup) return;
		bool correct = Cap5Game3Rules.IsCorrect(rounds[roundIndex].Emergency, enteredNumber, false);
		SetInput(false);
		if (correct) StartCoroutine(GoodAnswer(false));
		else { rejectedHangup = true; StartCoroutine(BadAnswer()); }
	} // InchideButtonClicked
	private void ButonTelefonClicked (GameObject target, MouseEventType type) {
		if (type != MouseEventType.CLICK || !canClick || gameIsDead) return;
		// The key's position gives the digit: index 0 types 1, index 8 types 9.
		int index = System.Array.IndexOf(buttoaneTelefon, target);
		if (index < 0) return;
		PulseButton(index);
		enteredNumber = Cap5Game3Rules.AppendDigit(enteredNumber, index + 1);
		RefreshDisplay();
	} // ButonTelefonClicked
	private void RefreshDisplay () {
		cursorResetTime = Time.time;
		for (int i = 0; i < 3; i++) {
			bool filled = i < enteredNumber.Length;
			// Digits are '1' to '9', so subtracting '1' selects children 0 to 8; ValidateSetup
			// checks each display has at least nine.
			if (filled) numereEcran[i].setCurrentChildIndex(enteredNumber[i] - '1');
			numereEcran[i].gameObject.SetActive(filled);
			// The cursor line shows at the next empty slot only while input is open; with three
			// digits none shows.
			liniiTelefon[i].SetActive(canClick && i == enteredNumber.Length);
		}
	} // RefreshDisplay
	void Update () {
		if (!canClick || gameIsDead || enteredNumber.Length >= 3) return;
		// Blinks with a one-second period, visible for the first 0.55 s; e.g. 1.3 s after the last
		// reset gives 0.3, so it shows. The early return at three digits keeps the index inside
		// liniiTelefon.
		liniiTelefon[enteredNumber.Length].SetActive(Mathf.Repeat(Time.time - cursorResetTime, 1f) < .55f);
	} // Update
	private void SetInput (bool active) {
		// Once gameIsDead is set, input cannot reopen.
		canClick = active && !gameIsDead;
		foreach (MouseEventSystem button in buttonEvents) if (button != null) button.canProces = canClick;
		cursorResetTime = Time.time;
		if (liniiTelefon == null) return;
		for (int i = 0; i < liniiTelefon.Length; i++)
			if (liniiTelefon[i] != null) liniiTelefon[i].SetActive(canClick && i == enteredNumber.Length);
	} // SetInput
	private void PulseButton (int index) {
		// Reset (index 11) pulses without the click sound.
		if (index != 11 && buttonFXClip != null) buttonFXClip.Play();
		// Kill(false) skips the old tween's OnComplete, so the light stays on for the new pulse.
		if (buttonTweens[index] != null && buttonTweens[index].IsActive()) buttonTweens[index].Kill(false);
		GameObject light = index == 9 ? sunaLight : index == 10 ? inchideLight : null;
		if (light != null) light.SetActive(true);
		// Shrinks to 90% in 0.07 s, springs back to the stored scale in 0.15 s, then turns off the
		// call or hang-up light; targeting this lets OnDisable kill it.
		buttonTweens[index] = DOTween.Sequence().SetTarget(this)
			.Append(buttons[index].transform.DOScale(buttonScales[index] * .9f, .07f))
			.Append(buttons[index].transform.DOScale(buttonScales[index], .15f).SetEase(Ease.OutBack))
			.OnComplete(() => { if (light != null) light.SetActive(false); });
	} // PulseButton
	private IEnumerator Slide (bool entering) {
		// The image starts 0.06 s after the phone; entering moves both home, while leaving moves
		// them SlideDistance off to the left and right.
		Sequence movement = DOTween.Sequence().SetTarget(this)
			.Append(telefonTransform.DOMove(phoneHome + (entering ? Vector3.zero : Vector3.left * SlideDistance), .55f).SetEase(entering ? Ease.OutCubic : Ease.InCubic))
			.Insert(.06f, imagini.transform.DOMove(imagesHome + (entering ? Vector3.zero : Vector3.right * SlideDistance), .55f).SetEase(entering ? Ease.OutCubic : Ease.InCubic));
		while (movement.IsActive() && !movement.IsComplete()) yield return null;
	} // Slide
	private IEnumerator GoodAnswer (bool calling) {
		// A correct call plays the ring instead of the good sound.
		if (!calling && goodFXClip != null) goodFXClip.Play();
		if (goodEffectPrefab != null) Instantiate(goodEffectPrefab, calling ? sunaButton.transform.position : inchideButton.transform.position, Quaternion.identity);
		if (calling) {
			if (ringFXClip != null) playingRing = ringFXClip.Play();
			// Waits for the ring clip's length clamped to 1.1–2.5 s; e.g. a 4 s clip waits 2.5 s,
			// and with no clip it waits 1.1 s.
			yield return new WaitForSeconds(ringFXClip != null ? Mathf.Clamp(ringFXClip.Length, 1.1f, 2.5f) : 1.1f);
			if (playingRing != null) playingRing.Stop(); playingRing = null;
		}
		yield return new WaitForSeconds(.65f);
		yield return Slide(false);
		// After the fifth correct round roundIndex equals rounds.Length and the game ends;
		// otherwise the next round runs inside this coroutine.
		if (++roundIndex == rounds.Length) { yield return new WaitForSeconds(.3f); die(1); yield break; }
		yield return DoStart();
	} // GoodAnswer
	private IEnumerator BadAnswer () {
		if (badFXClip != null) badFXClip.Play();
		// A returned count of zero or less ends the game instead of reopening input.
		int lives = lifeHUD.decreaseLifes();
		Tween shake = telefonTransform.DOShakePosition(.5f, new Vector3(.16f, .04f, 0), 18).SetTarget(this);
		while (shake.IsActive() && !shake.IsComplete()) yield return null;
		// Puts the phone exactly back at phoneHome after the shake.
		telefonTransform.position = phoneHome;
		if (lives <= 0) die(0); else SetInput(true);
	} // BadAnswer
	private bool ValidateSetup () {
		// Requires ture to be 5, nine keys, three cursor lines and three digit displays, since the
		// fixed-size loops elsewhere index by these counts.
		bool valid = lifeHUD != null && telefonTransform != null && resetButton != null && sunaButton != null && inchideButton != null
			&& sunaLight != null && inchideLight != null && ture == 5
			&& ValidSequence(imagini, 1)
			&& buttoaneTelefon != null && buttoaneTelefon.Length == 9
			&& liniiTelefon != null && liniiTelefon.Length == 3
			&& numereEcran != null && numereEcran.Length == 3;
		if (valid) {
			// Each key and button must carry a Collider2D.
			foreach (GameObject button in buttoaneTelefon) valid &= button != null && button.GetComponent<Collider2D>() != null;
			valid &= resetButton.GetComponent<Collider2D>() != null && sunaButton.GetComponent<Collider2D>() != null && inchideButton.GetComponent<Collider2D>() != null;
			for (int i = 0; i < 3; i++) valid &= liniiTelefon[i] != null && ValidSequence(numereEcran[i], 9);
			valid &= Cap5Game3Rules.ValidPools(emergencyImageIndices, nonEmergencyImageIndices, imagini.children.Length);
		}
		if (!valid) Debug.LogError("Cap5Game3: verifica referintele SCRIPT, cele 9 taste, 3 pozitii de afisaj, luminile butoanelor si indicii imaginilor.", this);
		return valid;
	} // ValidateSetup
	private static bool ValidSequence (ObjectSequence sequence, int minimum) { return sequence != null && sequence.children != null && sequence.children.Length >= minimum && System.Array.TrueForAll(sequence.children, child => child != null); }
	/// <summary>
	/// Stops input, coroutines, tweens targeted at this and any ringing, and turns both lights off
	/// so neither stays lit mid-pulse.
	/// </summary>
	void OnDisable () { SetInput(false); StopAllCoroutines(); DOTween.Kill(this, false); if (playingRing != null) playingRing.Stop(); playingRing = null; if (sunaLight != null) sunaLight.SetActive(false); if (inchideLight != null) inchideLight.SetActive(false); }
	/// <summary>
	/// Unsubscribes by the same index layout Start used to subscribe.
	/// </summary>
	void OnDestroy () {
		for (int i = 0; i < buttonEvents.Length; i++) if (buttonEvents[i] != null) {
			if (i < 9) buttonEvents[i].MouseEvent -= ButonTelefonClicked;
			else if (i == 9) buttonEvents[i].MouseEvent -= SunaButtonClicked;
			else if (i == 10) buttonEvents[i].MouseEvent -= InchideButtonClicked;
			else buttonEvents[i].MouseEvent -= ResetButtonClicked;
		}
	} // OnDestroy
} // Cap5Game3Script
