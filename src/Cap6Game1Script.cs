/*
 * Runs a sorting puzzle: seven of the nine animale are dealt in shuffled order, measured and laid
 * out along one row, and the player clicks one animal to lift it, then another to swap them with
 * arcing tweens. The OK button compares the row's ranks. A wrong row costs a life and keeps OK
 * disabled until another swap changes the arrangement. A right row plays cheers and effects, then
 * calls die(1). All tweens target this component so OnDisable can kill them together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using EduUtils.Events;
using EduUtils.Interface;
using UnityEngine;
using UnityEngine.Rendering;

public class Cap6Game1Script : MainGameScript {
	/// <summary>
	/// Root is a runtime parent at the animal's collider bottom centre, so Home, scaling and the
	/// highlight all work from the feet.
	/// </summary>
	private sealed class Animal { public Transform Root; public MouseEventSystem Events; public Animator Animator; public SortingGroup Sorting; public SpriteRenderer Highlight; public AnimationClip Idle, Good; public Vector3 Home; public float Width, Height; public int Rank; public Tween SelectionTween; }
	[Header("Mișcare"), Min(0.2f)] public float swapDuration = 0.7f; [Min(0.1f)] public float swapArcHeight = 0.8f; [Min(0f)] public float selectionLift = 0.18f;
	private readonly List<Animal> order = new List<Animal>();
	private readonly Dictionary<GameObject, Animal> animalsByObject = new Dictionary<GameObject, Animal>();
	private EduUtils.Sound.SoundManager sManager;
	private EduUtils.Sound.SoundClip goodFXClip, badFXClip, clickFXClip, swapFXClip;
	private bool canClick;
	private Animal selected;
	private MouseEventSystem okEvents;
	private Vector3 okScale;
	private Texture2D highlightTexture;
	private Sprite highlightSprite;
	private float rowLeft, rowRight, baseline;
	/// <summary>
	/// Bumped after each finished swap. When it equals rejectedVersion, the current row was already
	/// rejected, and -1 lets the first check through.
	/// </summary>
	private int arrangementVersion;
	private int rejectedVersion = -1;
	public EduUtils.GameUtil.LifeHUD lifeHUD; public AudioClip goodFX, badFX, clickFX, swapFX;
	public EduUtils.Visual.ParticleSystemCleaner goodEffectPrefab;
	public GameObject[] animale; public GameObject okButton;

	private void Start(){
		// With a missing reference nothing is set up and the puzzle never starts.
		if(!ValidateSetup())return;
		EduUtils.Sound.SoundManager.reset();sManager=EduUtils.Sound.SoundManager.getInstance();
		goodFXClip=goodFX!=null?sManager.addSound(goodFX,"SFX"):null;badFXClip=badFX!=null?sManager.addSound(badFX,"SFX"):null;
		clickFXClip=clickFX!=null?sManager.addSound(clickFX,"SFX"):null;swapFXClip=swapFX!=null?sManager.addSound(swapFX,"SFX"):null;
		okScale=okButton.transform.localScale;okEvents=okButton.GetOrAddComponent<MouseEventSystem>();okEvents.hasDoubleClick=false;okEvents.MouseEvent+=OkButtonClicked;DoStart();
	}
	private void DoStart(){
		CreateHighlightSprite();
		int[] animalParade=Cap6Game1Rules.BuildOrder(new System.Random(UnityEngine.Random.Range(0,int.MaxValue)));
		// Baza este calculată după geometria runtime reală, înainte de scalarea parăzii.
		Bounds measured=default(Bounds);baseline=float.PositiveInfinity;
		// The dealt animals are activated and transforms synced so collider bounds are current.
		// Their union gives the row span, and the lowest bottom becomes the shared baseline.
		for(int i=0;i<animalParade.Length;i++)animale[animalParade[i]].SetActive(true);Physics2D.SyncTransforms();
		for(int i=0;i<animalParade.Length;i++){Bounds b=animale[animalParade[i]].GetComponent<Collider2D>().bounds;if(i==0)measured=b;else measured.Encapsulate(b);baseline=Mathf.Min(baseline,b.min.y);}
		rowLeft=measured.min.x;rowRight=measured.max.x;
		// All nine are hidden, and only the dealt ones come back below, one at a time for
		// per-animal bounds.
		for(int i=0;i<animale.Length;i++)animale[i].SetActive(false);
		for(int i=0;i<animalParade.Length;i++){
			int index=animalParade[i];GameObject child=animale[index];child.SetActive(true);Physics2D.SyncTransforms();
			Bounds b=child.GetComponent<Collider2D>().bounds;
			// The child is reparented keeping its world position, so the root's scale later
			// shrinks it about its feet.
			Transform root=new GameObject("Poziție animal").transform;root.SetParent(transform,false);root.position=new Vector3(b.center.x,b.min.y,child.transform.position.z);child.transform.SetParent(root,true);
			Animal a=new Animal{Root=root,Width=b.size.x,Height=b.size.y,Rank=Cap6Game1Rules.Rank(index),Animator=child.GetComponent<Animator>(),Events=child.GetOrAddComponent<MouseEventSystem>(),Sorting=root.gameObject.AddComponent<SortingGroup>()};
			// The highest sorting layer among the sprites is used for both the group and the
			// highlight.
			SpriteRenderer[] sprites=child.GetComponentsInChildren<SpriteRenderer>(true);int layer=sprites[0].sortingLayerID;foreach(SpriteRenderer s in sprites)if(SortingLayer.GetLayerValueFromID(s.sortingLayerID)>SortingLayer.GetLayerValueFromID(layer))layer=s.sortingLayerID;
			// Width is at least 0.8, padded by 8%, in units before the root's scale.
			a.Sorting.sortingLayerID=layer;Transform marker=new GameObject("Selecție").transform;marker.SetParent(root,false);marker.localPosition=new Vector3(0,0.04f,0);marker.localScale=new Vector3(Mathf.Max(b.size.x,0.8f)*1.08f,0.32f,1);
			a.Highlight=marker.gameObject.AddComponent<SpriteRenderer>();a.Highlight.sprite=highlightSprite;a.Highlight.color=new Color(1,0.95f,0.45f,0.9f);a.Highlight.sortingLayerID=layer;a.Highlight.sortingOrder=-20;marker.gameObject.SetActive(false);
			CacheClips(a);Play(a,a.Idle);a.Events.hasDoubleClick=false;a.Events.MouseEvent+=AnimalClicked;order.Add(a);animalsByObject.Add(child,a);
		}
		// Sum of widths plus 0.12 per gap. E.g. span 10, widths 11 and six gaps give 11.72 and
		// scale about 0.853. It never enlarges.
		float total=0.12f*(order.Count-1);foreach(Animal a in order)total+=a.Width;float scale=Mathf.Min(1f,(rowRight-rowLeft)/total);
		foreach(Animal a in order){a.Root.localScale*=scale;a.Width*=scale;a.Height*=scale;}Layout();foreach(Animal a in order)a.Root.position=a.Home;SetInput(true);
	}
	/// <summary>
	/// Repeated OK on an already rejected row does nothing.
	/// </summary>
	private void OkButtonClicked(GameObject target,MouseEventType type){if(type==MouseEventType.CLICK&&canClick){if(arrangementVersion==rejectedVersion)return;SetInput(false);ClearSelection();StartCoroutine(CheckAnswer());}}
	private void AnimalClicked(GameObject target,MouseEventType type){
		if(type!=MouseEventType.CLICK||!canClick)return;Animal touched;if(!animalsByObject.TryGetValue(target,out touched))return;
		// The click sound plays only for selecting or deselecting, because a swap plays its own
		// sound.
		if((selected==null||selected==touched)&&clickFXClip!=null)sManager.Play(clickFXClip);
		if(selected==touched){ClearSelection();return;}
		if(selected==null){
			selected=touched;touched.Highlight.gameObject.SetActive(true);touched.Sorting.sortingOrder=5;
			// Rises 0.24 past the lift, then bounces back down. Stored so a later swap or
			// deselection can kill it.
			Sequence s=DOTween.Sequence().SetTarget(this);s.Append(touched.Root.DOMoveY(touched.Home.y+selectionLift+0.24f,0.16f).SetEase(Ease.OutQuad));s.Append(touched.Root.DOMoveY(touched.Home.y+selectionLift,0.18f).SetEase(Ease.OutBounce));touched.SelectionTween=s;return;
		}
		Animal first=selected;selected=null;SetInput(false);StartCoroutine(Swap(first,touched));
	}
	private void Layout(){
		// Spare span is split evenly over the gaps. E.g. span 10 and widths 8.5 give 0.25. When
		// the widths exceed the span, spacing is 0 and the row runs past rowRight.
		float total=0;foreach(Animal a in order)total+=a.Width;float spacing=Mathf.Max(0,(rowRight-rowLeft-total)/(order.Count-1)),left=rowLeft;
		foreach(Animal a in order){a.Home=new Vector3(left+a.Width*0.5f,baseline,a.Root.position.z);left+=a.Width+spacing;}
	}
	private IEnumerator Swap(Animal first,Animal second){
		if(swapFXClip!=null)sManager.Play(swapFXClip);
		StopSelection(first);StopSelection(second);first.Highlight.gameObject.SetActive(false);
		int firstIndex=order.IndexOf(first),secondIndex=order.IndexOf(second);
		// Order is swapped before Layout so Homes reflect the new row. Different widths shift the
		// other animals too, which is why they tween as well.
		order[firstIndex]=second;order[secondIndex]=first;Layout();
		Vector3 firstStart=first.Root.position,secondStart=second.Root.position;first.Sorting.sortingOrder=10;second.Sorting.sortingOrder=11;
		Sequence movement=DOTween.Sequence().SetTarget(this);
		movement.Append(DOVirtual.Float(0,1,swapDuration,t=>{
			// Sine arcs peak at mid-swap. The second animal rises only 55% as high, e.g. 0.44
			// against 0.8, so the two paths separate.
			first.Root.position=Vector3.Lerp(firstStart,first.Home,t)+Vector3.up*(Mathf.Sin(t*Mathf.PI)*swapArcHeight);
			second.Root.position=Vector3.Lerp(secondStart,second.Home,t)+Vector3.up*(Mathf.Sin(t*Mathf.PI)*swapArcHeight*0.55f);
		}).SetEase(Ease.InOutSine));
		foreach(Animal other in order)if(other!=first&&other!=second)movement.Join(other.Root.DOMove(other.Home,swapDuration).SetEase(Ease.InOutSine));
		while(movement.IsActive()&&!movement.IsComplete())yield return null;
		// Snap to exact Homes and drop the temporary draw order used during the swap.
		first.Root.position=first.Home;second.Root.position=second.Home;first.Sorting.sortingOrder=second.Sorting.sortingOrder=0;
		// The new version reopens OK after a rejection.
		arrangementVersion++;SetInput(true);
	}
	private IEnumerator CheckAnswer(){
		Sequence button=DOTween.Sequence().SetTarget(this);button.Append(okButton.transform.DOScale(okScale*0.92f,0.08f));button.Append(okButton.transform.DOScale(okScale,0.16f).SetEase(Ease.OutBack));
		int[] ranks=new int[order.Count];for(int i=0;i<order.Count;i++)ranks[i]=order[i].Rank;
		if(!Cap6Game1Rules.IsOrdered(ranks)){
			// The rejected version stays recorded, so SetInput keeps OK off until a swap.
			rejectedVersion=arrangementVersion;if(badFXClip!=null)sManager.Play(badFXClip);int lives=lifeHUD.decreaseLifes();
			foreach(Animal a in order)a.Root.DOPunchRotation(new Vector3(0,0,4),0.4f,5,0.4f).SetTarget(this);
			// Zero lives left calls die(0); otherwise clicks resume.
			yield return new WaitForSeconds(0.6f);if(lives<=0)die(0);else SetInput(true);yield break;
		}
		if(goodFXClip!=null)sManager.Play(goodFXClip);float cheerDuration=1.5f;
		for(int i=0;i<order.Count;i++){
			// The wait covers at least 1.5 s or the longest cheer clip. Animals without one jump
			// instead, staggered by 0.06 s.
			Animal a=order[i];Play(a,a.Good);if(a.Good!=null)cheerDuration=Mathf.Max(cheerDuration,a.Good.length);else a.Root.DOJump(a.Home,0.28f,1,0.5f).SetDelay(i*0.06f).SetTarget(this);
			if(goodEffectPrefab!=null)UnityEngine.Object.Instantiate(goodEffectPrefab,a.Home+Vector3.up*a.Height*0.55f,Quaternion.identity,transform).GetComponent<ParticleSystem>().Play(true);
		}
		yield return new WaitForSeconds(cheerDuration+0.5f);die(1);
	}
	/// <summary>
	/// Deselecting stops the lift and returns the animal to its Home.
	/// </summary>
	private void ClearSelection(){if(selected==null)return;Animal a=selected;selected=null;StopSelection(a);a.Highlight.gameObject.SetActive(false);a.Sorting.sortingOrder=0;a.SelectionTween=a.Root.DOMove(a.Home,0.16f).SetEase(Ease.OutQuad).SetTarget(this);}
	private static void StopSelection(Animal animal){if(animal.SelectionTween!=null&&animal.SelectionTween.IsActive())animal.SelectionTween.Kill();animal.SelectionTween=null;}
	/// <summary>
	/// OK also stays off while the current arrangement is the rejected one.
	/// </summary>
	private void SetInput(bool value){canClick=value;if(okEvents!=null)okEvents.canProces=value&&arrangementVersion!=rejectedVersion;foreach(Animal a in order)a.Events.canProces=value;}
	private static void CacheClips(Animal animal){if(animal.Animator==null||animal.Animator.runtimeAnimatorController==null)return;foreach(AnimationClip clip in animal.Animator.runtimeAnimatorController.animationClips){
		// Clips are matched by name suffix, and the last match wins.
		if(clip.name.EndsWith("_idle",StringComparison.Ordinal))animal.Idle=clip;if(clip.name.EndsWith("_ok",StringComparison.Ordinal))animal.Good=clip;}}
	/// <summary>
	/// Update(0) applies the clip's first frame at once instead of next frame.
	/// </summary>
	private static void Play(Animal animal,AnimationClip clip){if(clip==null)return;animal.Animator.Play(clip.name,0,0f);animal.Animator.Update(0);}
	private void CreateHighlightSprite(){
		highlightTexture=new Texture2D(64,64,TextureFormat.RGBA32,false);Color[] pixels=new Color[64*64];
		// r is the distance from the centre scaled to 0 to 1. Alpha is full between 0.65 and 0.9
		// and fades to zero at 0.55 and 1, giving a ring. E.g. r=0.6 gives 0.5.
		for(int y=0;y<64;y++)for(int x=0;x<64;x++){float r=new Vector2((x+0.5f)*2/64-1,(y+0.5f)*2/64-1).magnitude;pixels[y*64+x]=new Color(1,1,1,Mathf.Clamp01((1-r)*10)*Mathf.Clamp01((r-0.55f)*10));}
		// 64 pixels per unit makes the sprite one unit across, so the marker's scale sets its size
		// directly.
		highlightTexture.SetPixels(pixels);highlightTexture.Apply();highlightSprite=Sprite.Create(highlightTexture,new Rect(0,0,64,64),new Vector2(0.5f,0.5f),64);
	}
	private bool ValidateSetup(){
		// Exactly nine animale are needed because BuildOrder yields indices 0 to 8.
		if(okButton==null||okButton.GetComponent<Collider2D>()==null||lifeHUD==null||lifeHUD.hearts==null||lifeHUD.hearts.Length==0||animale==null||animale.Length!=9){
			Debug.LogError("Cap6Game1: verifică referințele SCRIPT (bifa, LifeHUD și cele 9 animale).",this);return false;
		}
		HashSet<GameObject> animals=new HashSet<GameObject>();
		// HashSet.Add returns false on a repeat, so the same object listed twice fails setup.
		foreach(GameObject animal in animale)if(animal==null||!animals.Add(animal)||animal.GetComponent<Collider2D>()==null||animal.GetComponentsInChildren<SpriteRenderer>(true).Length==0){
			Debug.LogError("Cap6Game1: fiecare animal trebuie legat o singură dată și să aibă Collider2D și sprite.",this);return false;
		}
		return true;
	}
	/// <summary>
	/// Unsubscribes handlers and kills every tween targeted at this, stopping any swap or check in
	/// progress.
	/// </summary>
	private void OnDisable(){SetInput(false);StopAllCoroutines();DOTween.Kill(this);if(okEvents!=null)okEvents.MouseEvent-=OkButtonClicked;foreach(Animal a in order)if(a.Events!=null)a.Events.MouseEvent-=AnimalClicked;}
	/// <summary>
	/// The texture and sprite were created at runtime, so they are destroyed here.
	/// </summary>
	private void OnDestroy(){if(highlightSprite!=null)Destroy(highlightSprite);if(highlightTexture!=null)Destroy(highlightTexture);}
}
