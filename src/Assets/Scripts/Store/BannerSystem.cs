/*
 * Lays out up to three banners in the first three child slots of this object, drawing them from a
 * hidden pool under the "Banners" child. Callers register banners with AddBanner after Awake and
 * then call FillComplete. That lets the earn group take up to one slot, the spend group up to one
 * more and promo the rest, before AnimateEntry reveals the filled slots one after another. The
 * three groups are static, so their shuffled order and rotation position carry over from one fill
 * to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BannerSystem : MonoBehaviour {
	private const int NUM_BANNER_SLOTS = 3;
	public enum BannerType {
		Earn,
		Spend, 
		Promo 
	}
	public class Banner {
		public Transform root;
		public Action onClick;
		public Func<Banner, bool> eligibilityCheck;

		GameObject onAppear;
		GameObject onConsume;
		Text onAppearTxt;
		Text onConsumeTxt;

		Button button;

		/// <summary>
		/// The ID names a child of the static bannerRoot, so Awake must already have run.
		/// </summary>
		public Banner(string ID, Action onClick = null, Func<Banner, bool> eligibilityCheck = null){
			root = bannerRoot.Find(ID);
			button = root.GetComponent<Button>();
			this.onClick = onClick;
			button.onClick.AddListener(OnClick);
			onAppear = root.Find("OnAppear").gameObject;
			onAppearTxt = onAppear.transform.Find("Text").GetComponent<Text>();
			Transform t = root.Find("OnConsume");
			if(t != null){
				onConsume = t.gameObject;
				onConsumeTxt = onConsume.transform.Find("Text").GetComponent<Text>();
			}
			this.eligibilityCheck = eligibilityCheck;
		}
		public bool eligible {
			get { return eligibilityCheck == null ? true : eligibilityCheck(this); }
		}
		/// <summary>
		/// A banner counts as shown while it is parented to a slot rather than to the pool.
		/// </summary>
		public bool active {
			get { return root.parent != bannerRoot; }
		}
		/// <summary>
		/// The button is clickable only when there is appear text. When there is no consume object,
		/// the consume message is ignored.
		/// </summary>
		public void SetFillState(string onAppearMessage = "", string onConsumeMessage = ""){
			bool hasAppearText = !string.IsNullOrEmpty( onAppearMessage );
			bool hasConsumeText = !string.IsNullOrEmpty( onConsumeMessage );

			onAppear.SetActive(hasAppearText);
			if(hasAppearText)
				onAppearTxt.text = onAppearMessage;
			if(onConsume != null){
				onConsume.SetActive(hasConsumeText);
				if(hasConsumeText)
					onConsumeTxt.text = onConsumeMessage;
			}
			button.interactable = hasAppearText;
		}
		/// <summary>
		/// Only one of the appear and consume objects is shown, and the button follows the appear
		/// state.
		/// </summary>
		public void SetVisibleState(bool showOnAppear){
			onAppear.SetActive(showOnAppear);
			if(onConsume != null){
				onConsume.SetActive(!showOnAppear);
			}
			button.interactable = showOnAppear;
		}
		public void Flash(){
			if(!active)
				return;
			// In order to re-animate the entry, we deactivate and re-activate it.
			SetActive(false);
			SetActive(true);
		}
		public void SetActive(bool on){
			root.gameObject.SetActive(on);
		}
		void OnClick(){
			this.onClick?.Invoke();
		}
	}
	/// <summary>
	/// Keeps a banner array plus a shuffled index order and a cursor into it, so repeated
	/// evaluations rotate through the banners.
	/// </summary>
	private class BannerGroup {
		Banner[] banners;
		int[] indices;
		int lastBannerIndex;
		public BannerGroup(){}
		public void Setup(Banner[] banners){
			this.banners = banners;
			// The order is rebuilt only when the banner count changes, so a refill with the same
			// count keeps the rotation position.
			if(indices == null || indices.Length != banners.Length){
				indices = Enumerable.Range(0,banners.Length).ToArray();
				Shuffle();
			}
		}
		/// <summary>
		/// Walks the order from the saved cursor and adds each eligible banner not already shown.
		/// It stops when all slots are counted, when requestedAmount reaches 0, or after one full
		/// lap back to the start index. A requestedAmount of -1 only goes further negative and
		/// never reaches 0, so it fills until one of the other limits.
		/// </summary>
		public void Evaluate(ref int bannerTally, Action<Banner> addBanner, int requestedAmount = -1){
			int indexGuard = lastBannerIndex;
			while(bannerTally < NUM_BANNER_SLOTS){
				if(indices.Length < 1 || banners.Length < 1)
					return;
				Banner banner;
				banner = banners[indices[lastBannerIndex]];
				if(banner.eligible && !banner.active){
					addBanner(banner);
					bannerTally++;
					requestedAmount--;
				}
				lastBannerIndex = (lastBannerIndex+1)%banners.Length;
				// Each completed pass over the order reshuffles it.
				if(lastBannerIndex == 0){
					Shuffle();
				}
				// Either we evaluated everything or we teh right amount of banners
				if(requestedAmount == 0 || lastBannerIndex == indexGuard)
					break;
			}
		}
		private void Shuffle(){
			// Groups with fewer banners than slots keep their order unshuffled.
			if(banners.Length < NUM_BANNER_SLOTS)
				return;
			System.Random random = new System.Random();
			for(int i=0; i < indices.Length; i++){
				int j=random.Next(0,indices.Length);
				int tmp = indices[i];
				indices[i] = indices[j];
				indices[j] = tmp;
			}
		}
	}

	Transform[] bannerSlots = new Transform[NUM_BANNER_SLOTS];
	Transform coinAdBlingRoot;

	static BannerGroup earnBannerGroup = new BannerGroup();
	static BannerGroup spendBannerGroup = new BannerGroup();
	static BannerGroup promoBannerGroup = new BannerGroup();

	static Transform bannerRoot;
	static Dictionary<string, Banner> banners;

	public float bannerSequenceDelay = 0.15f;

	private List<Banner> earn = new List<Banner>();
	private List<Banner> spend = new List<Banner>();
	private List<Banner> promo = new List<Banner>();
	bool setup;

	public void Awake() {
		if (setup)
		{
			return;
		}

		// The first NUM_BANNER_SLOTS children are taken as slots, so the pool object must come
		// after them.
		for( int i = 0; i < NUM_BANNER_SLOTS; i++ )
		{
			bannerSlots[i] = transform.GetChild( i );
		}
		bannerRoot = transform.Find("Banners");

		banners = new Dictionary<string, Banner>();

		setup = true;
	}

	public Banner AddBanner( BannerType type, string ID, Action onClick = null, Func<Banner,bool> isEligible = null ){
		var banner = new Banner(ID, onClick, isEligible);
		switch(type){
			case BannerType.Earn:  earn.Add(banner); break;
			case BannerType.Spend: spend.Add(banner); break;
			case BannerType.Promo: promo.Add(banner); break;
		}
		// A repeated ID replaces the dictionary entry, but both banners stay in the type list.
		banners[ID] = banner;
		return banner;
	}

	public void FillComplete(){
		earnBannerGroup.Setup(earn.ToArray());
		spendBannerGroup.Setup(spend.ToArray());
		promoBannerGroup.Setup(promo.ToArray());

		int tally = 0;

		// With three slots, earn and spend may each claim one slot and promo takes whatever is
		// left.
		earnBannerGroup.Evaluate(ref tally, AddBanner,NUM_BANNER_SLOTS-2);
		spendBannerGroup.Evaluate(ref tally, AddBanner,NUM_BANNER_SLOTS-2);
		promoBannerGroup.Evaluate(ref tally, AddBanner,-1);
		StartCoroutine(AnimateEntry());
	}

	public void SetActive( bool on )
	{
		gameObject.SetActive(on);
	}

	/// <summary>
	/// Places the banner in the first empty slot. If every slot is occupied, the banner is not
	/// placed.
	/// </summary>
	void AddBanner(Banner banner){
		for( int i=0; i<NUM_BANNER_SLOTS; ++i ){
			if(bannerSlots[i].childCount == 0){
				banner.root.SetParent( bannerSlots[i], false);
				banner.SetActive(true);
				return;
			}
		}
	}

	/// <summary>
	/// Returning the banner to the pool makes its active property false again.
	/// </summary>
	void RemoveBanner(Banner banner){
		banner.SetActive(false);
		banner.root.SetParent( bannerRoot, false);
	}

	IEnumerator AnimateEntry(){
		// Hides each filled slot's banner, or the whole slot when it is empty, before the
		// staggered reveal.
		for( int i = 0; i < bannerSlots.Length; i++ )
		{
			if( bannerSlots[i].childCount == 1 ){
				bannerSlots[i].GetChild( 0 ).gameObject.SetActive( false );
			}
			else{
				bannerSlots[i].gameObject.SetActive( false );
			}
		}

		for( int i = 0; i < bannerSlots.Length; i++ )
		{
			// set next banner in queue to active, move to the next slot
			if (!bannerSlots[i].gameObject.activeSelf)
			{
				continue;
			}
			// Empty slots stay hidden. Each filled slot plays the entry sound, then waits
			// bannerSequenceDelay before the next one.
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
			bannerSlots[i].GetChild( 0 ).gameObject.SetActive( true );
			yield return new WaitForSeconds( bannerSequenceDelay );
		}
	}
}
