/*
 * Runs a four-box game in which each round shows winter clothes in some boxes and summer clothes
 * in the rest, and the player must click every winter box. Start checks the inspector setup,
 * registers the sounds and click handlers, and fills the index pools; DoStart then deals a round.
 * Clicks go through BoxHainaClicked. Finding all winter boxes runs FinishRound, which shrinks the
 * boxes, plays the page animation and deals again until toAsk rounds end with die(1). A wrong
 * click costs a life, and at zero lives die(0) follows.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using EduUtils.GameUtil;
using EduUtils.Interface;
using EduUtils.Visual;
using EduUtils.Events;
using EduUtils.Sound;

public class Cap1Game1Script : MainGameScript {

    /// <summary>
    /// Number of rounds to play; ValidateSetup requires it to be positive and small enough for the
    /// clothing pools.
    /// </summary>
    public int toAsk = 4;
    public LifeHUD lifeHUD;
    public AudioClip goodFX;
    public AudioClip badFX;
    public AudioClip pageChangeFX;
    public ParticleSystemCleaner goodEffectPrefab;

    public GameObject[] boxHaine;
    public ObjectSequence[] haineIarnaSequence;
    public ObjectSequence[] haineVaraSequence;
    public Animator paginaAnimator;

    /// <summary>
    /// Hash of the full path of the page-turn state, replayed between rounds.
    /// </summary>
    private static readonly int PageState = Animator.StringToHash("Base Layer.page");

    private int asked;
    private List<GameObject> alreadyClicked;
    private bool canClick;
    private SoundManager sManager;
    private SoundClip goodFXClip;
    private SoundClip badFXClip;
    private SoundClip pageChangeFXClip;
    /// <summary>
    /// Winter boxes not yet clicked this round; the round ends when it reaches zero.
    /// </summary>
    private int remainingCorrect;
    /// <summary>
    /// Child indices not yet shown, shared by all four boxes, so no item index is dealt twice in a
    /// game.
    /// </summary>
    private readonly List<int> winterPool = new List<int>();
    private readonly List<int> summerPool = new List<int>();
    /// <summary>
    /// Marks which boxes hold winter clothes this round, indexed like boxHaine.
    /// </summary>
    private readonly bool[] winterSlots = new bool[4];
    private readonly MouseEventSystem[] mouseEvents = new MouseEventSystem[4];
    private Sequence scaleSequence;

   

    void Start() {

        // Boxes are hidden before validation, so they stay invisible if setup fails.
        if (boxHaine != null) {
            foreach (GameObject box in boxHaine) {
                if (box != null) {
                    box.transform.localScale = Vector3.zero;
                }
            }
        }
        if (paginaAnimator != null) {
            paginaAnimator.enabled = false;
            paginaAnimator.speed = 1f;
        }
        if (!ValidateSetup()) {
            enabled = false;
            return;
        }
        SoundManager.reset();
        sManager = SoundManager.getInstance();
        goodFXClip = sManager.addSound(goodFX, "SFX");
        badFXClip = sManager.addSound(badFX, "SFX");
        pageChangeFXClip = sManager.addSound(pageChangeFX, "SFX");
        for (int i = 0; i < boxHaine.Length; i++) {
            mouseEvents[i] = boxHaine[i].GetOrAddComponent<MouseEventSystem>();
            mouseEvents[i].MouseEvent += BoxHainaClicked;
            haineIarnaSequence[i].startRandom = false;
            haineVaraSequence[i].startRandom = false;
        }
        // Pool sizes come from the sequences at index 0, which is valid because ValidateSetup
        // requires equal child counts across boxes.
        for (int i = 0; i < haineIarnaSequence[0].children.Length; i++) {
            winterPool.Add(i);
        }
        for (int i = 0; i < haineVaraSequence[0].children.Length; i++) {
            summerPool.Add(i);
        }
        DoStart();

    }

    private void DoStart() {

        alreadyClicked = new List<GameObject>();
        canClick = false;
        int remainingRounds = toAsk - asked;
        // Bounds keep enough items for later rounds, each needing one to three winter boxes out of
        // four. With 4 rounds left and 8 items per pool: minTotalWinter = max(4, 16-8) = 8,
        // maxTotalWinter = min(12, 8) = 8, minCorrect = max(1, 8-9) = 1, maxCorrect = min(3, 8-3)
        // = 3, so 1 to 3 winter boxes.
        int minTotalWinter = Mathf.Max(remainingRounds, remainingRounds * 4 - summerPool.Count);
        int maxTotalWinter = Mathf.Min(remainingRounds * 3, winterPool.Count);
        int minCorrect = Mathf.Max(1, minTotalWinter - (remainingRounds - 1) * 3);
        int maxCorrect = Mathf.Min(3, maxTotalWinter - (remainingRounds - 1));
        minCorrect = Mathf.Max(minCorrect, boxHaine.Length - summerPool.Count);
        maxCorrect = Mathf.Min(maxCorrect, winterPool.Count);
        // Range's upper bound is exclusive, hence the +1.
        remainingCorrect = UnityEngine.Random.Range(minCorrect, maxCorrect + 1);
        int[] randomizedSlots = new int[] { 0, 1, 2, 3 };
        Array.Clear(winterSlots, 0, winterSlots.Length);
        // Fisher-Yates shuffle of the slots; the first remainingCorrect shuffled slots become
        // winter boxes.
        for (int i = boxHaine.Length - 1; i > 0; i--) {
            int swapIndex = UnityEngine.Random.Range(0, i + 1);
            int tmpSlot = randomizedSlots[i];
            randomizedSlots[i] = randomizedSlots[swapIndex];
            randomizedSlots[swapIndex] = tmpSlot;
        }
        for (int i = 0; i < remainingCorrect; i++) {
            winterSlots[randomizedSlots[i]] = true;
        }
        for (int i = 0; i < boxHaine.Length; i++) {
            bool winter = winterSlots[i];
            haineIarnaSequence[i].gameObject.SetActive(winter);
            haineVaraSequence[i].gameObject.SetActive(!winter);
            ObjectSequence chosenSequence = winter ? haineIarnaSequence[i] : haineVaraSequence[i];
            // Only the matching sequence stays active, and it shows an item taken from its pool.
            chosenSequence.setCurrentChildIndex(TakeClothing(winter ? winterPool : summerPool));
        }
        // Clicks are enabled only once the scale-in tween finishes.
        ScaleClothes(1f).OnComplete(delegate {
            canClick = true;
        });
    }

    private void BoxHainaClicked(GameObject target, MouseEventType type) {

        // Ignores anything other than a click, input during tweens, clicks after the game ends,
        // and repeat clicks on the same box.
        if (type != MouseEventType.CLICK || !canClick || gameIsDead || !isActiveAndEnabled || alreadyClicked.Contains(target)) {
            return;
        }
        int index = Array.IndexOf(boxHaine, target);
        if (index < 0) {
            return;
        }
        // Each box counts once per round, whether it was right or wrong.
        alreadyClicked.Add(target);
        if (winterSlots[index]) {
            sManager.Play(goodFXClip);
            Instantiate<ParticleSystemCleaner>(goodEffectPrefab, target.transform.position, Quaternion.identity);
            target.transform.DOPunchScale(Vector3.one * 0.12f, 0.3f, 3);
            remainingCorrect--;
            if (remainingCorrect == 0) {
                canClick = false;
                StartCoroutine(FinishRound());
            }
        } else {
            sManager.Play(badFXClip);
            target.transform.DOPunchScale(Vector3.one * -0.1f, 0.3f, 3);
            // decreaseLifes' return value is treated as the lives left.
            if (lifeHUD.decreaseLifes() <= 0) {
                canClick = false;
                StartCoroutine(FinishFailure());
            }
        }
    }

    /// <summary>
    /// Removes the chosen entry so later rounds cannot draw it again.
    /// </summary>
    private static int TakeClothing(List<int> pool) {
        int poolIndex = UnityEngine.Random.Range(0, pool.Count);
        int childIndex = pool[poolIndex];
        pool.RemoveAt(poolIndex);
        return childIndex;
    }

    /// <summary>
    /// DOKill stops any running punch tween first; OutBack is used when growing and InBack when
    /// shrinking.
    /// </summary>
    private Sequence ScaleClothes(float scale) {
        scaleSequence = DOTween.Sequence();
        foreach (GameObject box in boxHaine) {
            box.transform.DOKill();
            scaleSequence.Join(box.transform.DOScale(scale, 0.35f).SetEase(scale > 0f ? Ease.OutBack : Ease.InBack));
        }
        return scaleSequence;
    }

    private IEnumerator FinishRound() {
        // Lets the last punch and particle effect play before the boxes shrink.
        yield return new WaitForSeconds(0.55f);
        yield return ScaleClothes(0f).WaitForCompletion();
        asked++;
        if (asked >= toAsk) {
            die(1);
            yield break;
        }
        paginaAnimator.enabled = true;
        paginaAnimator.speed = 1f;
        sManager.Play(pageChangeFXClip);
        // Play from time 0 followed by Update(0) makes the state info report the new state before
        // the loop reads normalizedTime.
        paginaAnimator.Play(PageState, 0, 0f);
        paginaAnimator.Update(0f);
        while (paginaAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) {
            yield return null;
        }
        // Snaps to the end and disables the animator so the page keeps its final pose.
        paginaAnimator.Play(PageState, 0, 1f);
        paginaAnimator.Update(0f);
        paginaAnimator.enabled = false;
        DoStart();
    }

    private IEnumerator FinishFailure() {
        yield return new WaitForSeconds(0.55f);
        die(0);
    }

    /// <summary>
    /// Checks every reference and that each sequence array has exactly four entries, matching the
    /// fixed-size winterSlots and mouseEvents arrays.
    /// </summary>
    private bool ValidateSetup() {
        bool valid = lifeHUD != null
            && goodFX != null
            && badFX != null
            && goodEffectPrefab != null
            && paginaAnimator != null
            && paginaAnimator.runtimeAnimatorController != null
            && boxHaine != null
            && boxHaine.Length == 4
            && haineIarnaSequence != null
            && haineIarnaSequence.Length == 4
            && haineVaraSequence != null
            && haineVaraSequence.Length == 4
            && toAsk > 0;
        if (valid) {
            for (int i = 0; i < boxHaine.Length; i++) {
                valid &= boxHaine[i] != null && haineIarnaSequence[i] != null && haineVaraSequence[i] != null;
            }
        }
        if (valid) {
            int winterCount = haineIarnaSequence[0].children.Length;
            int summerCount = haineVaraSequence[0].children.Length;
            // Each round needs at least one winter and one summer item and four items in total, so
            // the pools must hold at least toAsk each and toAsk times four together.
            valid = winterCount >= toAsk && summerCount >= toAsk && winterCount + summerCount >= toAsk * boxHaine.Length;
            for (int i = 0; i < boxHaine.Length; i++) {
                valid &= haineIarnaSequence[i].children.Length == winterCount && haineVaraSequence[i].children.Length == summerCount;
            }
        }
        if (!valid) {
            Debug.LogError("Cap1Game1Script: verifica referintele SCRIPT, secventele de haine si animatia page.", this);
        }
        return valid;
    }

    /// <summary>
    /// Unsubscribes the handlers and kills the tweens so no callback runs on a destroyed object.
    /// </summary>
    void OnDestroy() {
        canClick = false;
        scaleSequence?.Kill();
        for (int i = 0; i < mouseEvents.Length; i++) {
            if (mouseEvents[i] != null) {
                mouseEvents[i].MouseEvent -= BoxHainaClicked;
            }
        }
        if (boxHaine != null) {
            foreach (GameObject box in boxHaine) {
                if (box != null) {
                    box.transform.DOKill();
                }
            }
        }
    }

}
