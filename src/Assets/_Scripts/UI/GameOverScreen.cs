/*
 * Drives the end-of-round screen through three stages, each finished before the next starts: an
 * optional revive offer, popups for missions and rank-ups, then the main summary. The UpdateState
 * coroutine starts on every enable and resumes from the stored state, so re-enabling after the
 * summary only refreshes the prize banner. The summary step saves stats, reports the leaderboard
 * score, builds the share menu and fills the banner strip. Sharing uploads the current replay
 * through a chain of HTTP callbacks, each starting the next request. Revives set
 * GameManager.reviving and restart the round, which also ends the state chain early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

public class GameOverScreen : MonoBehaviour {
	/// <summary>
	/// Raised at the start of every OnEnable, before the screen's own setup runs.
	/// </summary>
	public static event Action onDisplayed;

	GameObject fader;

	Text presentNextRewardText;
	Text distanceLabel;

	Text bestDistanceLabel;
	GameObject bestDistanceReward;

	/// <summary>
	/// Also marks the once-only new-best badge in OnEnable so it is not shown twice by the same
	/// instance.
	/// </summary>
	bool earnedDistanceReward;
	
	const string LEADERBOARD_ID = "failyleaderboard";

	const string COIN_AD_PLACEMENT_NAME = "ad_revive";
	const string COIN_AD_REWARD_NAME = "Credits";
	const string REVIVE_AD_PLACEMENT_NAME = "ad_revive";
	const int DEFAULT_COIN_AD_REWARD_AMOUNT = 100;

	DynamicDialog dynamicDialog;
	TimedDynamicDialog reviveDialog;
	TimedDynamicDialog coinReviveDialog;
	/// <summary>
	/// Static, so it survives a restart. Set when the player accepts the ad revive; the next
	/// UpdateState then plays the reward video instead of offering another revive.
	/// </summary>
	public static bool reviveAdQueued;
	const float REVIVE_CHANCE = 0.5f;
	const float REVIVE_TIMEOUT = 10f;

	float travelledDistanceLastRound;
	float thrownDistanceLastRound;

	Button[] bottomRowOfButtons;
	Button[] topRowOfButtons;

	/// <summary>
	/// Set once a leaderboard score is sent, so a sign-in arriving later does not send a second
	/// one.
	/// </summary>
	bool scoreReported = false;
	/// <summary>
	/// Set by the first SetupMain run. Later runs only refresh the prize banner, and EvaluateRevive
	/// stops offering the ad revive.
	/// </summary>
	bool hasBeenEnabled = false;
	bool bestDistanceAwarded = false;

	/// <summary>
	/// Static counter, set to 0 by any revive or declined offer and raised by one for each
	/// non-ghost round summarised in SetupMain.
	/// </summary>
	static int timesSinceLastRevive = 0;

	const int REVIVE_REPEAT_RATE = 3;

	bool allowReplaysAndChallenges;

	DynamicDialog missionSystemDialog;

	/// <summary>
	/// Popup data for one mission or rank-up event. The sprite comes from the mission or rank icon
	/// folder, depending on isMission.
	/// </summary>
	struct MissionSystemUpdateStub {
		public string description;
		public Sprite icon;
		public bool isMission;
		
		public MissionSystemUpdateStub(string description, string iconName, bool isMission) {
			this.description = description;
			this.isMission = isMission;
			
			string iconFolder = isMission? MissionScreen.MISSION_ICON_PATH : MissionScreen.RANK_ICON_PATH;
			string path = iconFolder + "/" + iconName;
			this.icon = Resources.Load<Sprite>(path);
		}
	}

	/// <summary>
	/// FIFO list of coin amounts. One amount is taken each time a mission popup is dismissed,
	/// whether or not that popup matches it.
	/// </summary>
	Queue<int> missionCoinRewardQueue = new Queue<int>();
	/// <summary>
	/// A stack: queued popups are shown newest first after the one on screen closes.
	/// </summary>
	Stack<MissionSystemUpdateStub> missionUpdateQueue = new Stack<MissionSystemUpdateStub>();

	BannerSystem banners;
	BannerSystem.Banner prizeBanner;
	BannerSystem.Banner removeAdsbanner;
	BannerSystem.Banner earnCoinsBanner;

	Transform shareMenuRoot;
	PopupDialog shareMenuPopup;
	GameObject shareBtnObj;
	string replayShareURL;
	string replayShareSubject;
	string replayShareBody;
	
	struct GamePromoData {
		public string name;
		public string url;
		public string analyticsTag;

		public GamePromoData (string name, string urlGP, string urlIOS, string analyticsTag) {
			this.name = Translation.Format("common.tryourothergame", name);
			this.url = "https://play.google.com/store/apps/details?id=com.melrerix." + urlGP;
			this.analyticsTag = analyticsTag;
		}
	};

	/// <summary>
	/// True once an upload has returned a share URL, so a later share reuses it instead of
	/// uploading again.
	/// </summary>
	bool alreadyHasShareURL { get { return !string.IsNullOrEmpty(replayShareURL); } }

	Animator fadeInAnimator;

	public enum State {
		None,
		Revive,
		Missions,
		Main
	};
	/// <summary>
	/// Stage of UpdateState. It is kept on the component, so it is not reset between enables.
	/// </summary>
	State state;

	/// <summary>
	/// Snapshot of the replay mode the round ended in, taken by NotifyOnGameEnd at the start of
	/// UpdateState.
	/// </summary>
	bool wasRecordingReplay;
	bool wasWatchingReplay;
	bool wasChallengingReplay;

	PopupDialog shareFeedbackPopup;
	Text shareFeedbackText;

	void Awake () {
		// Replay and ghost buttons and banners are shown only if the round that just ended
		// involved a replay: recording, challenging or playing one.
		allowReplaysAndChallenges = BrakesReplayManager.RecordingReplay() || BrakesReplayManager.ChallengingReplay() || BrakesReplayManager.PlayingReplay();

		distanceLabel = transform.Find("Distances/Last").GetComponent<Text>();

		bestDistanceLabel = transform.Find("Distances/Best").GetComponent<Text>();
		bestDistanceReward = transform.Find("Distances/BestDistanceReward").gameObject;
		
		var settingsBtn = transform.Find("Settings").GetComponent<Button>();
		settingsBtn.onClick.AddListener( () => {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
		});

		var missionsBtn = transform.Find("Compass").GetComponent<Button>();
		missionsBtn.onClick.AddListener( () => {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			HUDManager.instance.GoToScreen(HUDManager.Screen.Missions);
		});

		var homeBtn = transform.Find("Home").GetComponent<Button>();
		homeBtn.onClick.AddListener( () => {
			// Full restart (not quick), then an interstitial when the channel flags a special
			// case.
			Restart(false);
			if(ChannelManager.Instance.isSpecialOv){
				ChannelManager.Instance.ShowInterstitial();
			}		
		});

		var replayBtn = transform.Find("Replay").GetComponent<Button>();
		// The listener is added only when the button will be visible, so a hidden button has no
		// action.
		if (allowReplaysAndChallenges) {
			replayBtn.onClick.AddListener(ViewReplay);
		}
		replayBtn.gameObject.SetActive(allowReplaysAndChallenges);
	
		Transform bottomRow = transform.Find("BottomRowButtons");

		var changeVehicleBtn = bottomRow.Find("Vehicle").GetComponent<Button>();
		changeVehicleBtn.onClick.AddListener( () => {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			EnableInteraction(false);
			GameManager.instance.LoadVehicleSelectionScene( true );
		});

		var changeCostumeBtn = bottomRow.Find("Costume").GetComponent<Button>();
		changeCostumeBtn.onClick.AddListener( () => {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			EnableInteraction(false);
			GameManager.instance.LoadCostumeSelectionScene( true );
		});

		var raceGhostButton = bottomRow.Find("GhostChallenge").GetComponent<Button>();
		if (allowReplaysAndChallenges) {
			raceGhostButton.onClick.AddListener(RaceLastGhost);
		}
		raceGhostButton.gameObject.SetActive(allowReplaysAndChallenges);

		var restartButton = bottomRow.Find("Restart").GetComponent<Button>();
		restartButton.onClick.AddListener( () => { 
			Restart(true);
		});

		shareBtnObj = bottomRow.Find("Share").gameObject;

		fader = transform.Find("Fader").gameObject;
		fader.SetActive(false);
		fadeInAnimator = GetComponent<Animator>();
		
		var leaderboardBtn = transform.Find("Leaderboard");
		Button leaderboard = leaderboardBtn.GetComponent<Button>();
		// The leaderboard button stays hidden but is still linked into the top row for gamepad
		// navigation.
		leaderboard.gameObject.SetActive(false);
		
		presentNextRewardText = transform.Find("Present/Text").GetComponent<Text>();
	
		// The order of each array sets left-to-right gamepad navigation when the rows are linked
		// in EnableInteraction.
		bottomRowOfButtons = new Button[] { changeVehicleBtn, changeCostumeBtn, shareBtnObj.GetComponent<Button>(), raceGhostButton, restartButton };
		topRowOfButtons = new Button[] { settingsBtn, missionsBtn, leaderboard, replayBtn, homeBtn };

		Gamepad.SetFirstButtonForNavigation(restartButton);

		// The generic dialog sits under the parent canvas. The revive and mission dialogs are
		// children of this screen.
		dynamicDialog = new DynamicDialog(transform.parent.Find("DynamicDialog"));
		reviveDialog = new TimedDynamicDialog(transform.Find("ReviveDialog"));
		coinReviveDialog = new TimedDynamicDialog(transform.Find("CoinReviveDialog"));
		missionSystemDialog = new DynamicDialog(transform.Find("MissionCompletePopup"));

		banners = GetComponentInChildren<BannerSystem>(true);
	}
	
	void OnEnable () {
		// Each subscription here has a matching removal in OnDisable, so handlers only run while
		// the screen is visible.
		CoinBlinger.onFinishedBling += EvaluatePrizeBanner;
		GameServices.onMissionComplete += MissionCompleted;
		GameServices.onRankUp += OnRankUp;
		DraranorCompassWrapper.onAddMissionCoins += MissionCoinsAwarded;
		
		if (onDisplayed != null) { onDisplayed(); }

		// Play at normalized time 1 jumps to the end of the intro animation. The animation only
		// plays in full when coming from the Crashed screen.
		if( HUDManager.instance.GetLastScreen() != HUDManager.Screen.Crashed ) {
			GetComponent<Animator>().Play("GameOverScreenIn",0,1f);
		}

		GameManager.gameOver = true;
	
		bestDistanceReward.SetActive(false);
		// A best distance of 0 at round start means there was no earlier record, so the best label
		// and badge are skipped.
		if (GameManager.instance.bestDistanceAtStart > 0) {
			bestDistanceLabel.text = Translation.Format("gameoverscreen.best", GameData.GetTravelledDistanceMax().ToString("F0"));
			// Shows the badge only when this round beat the best distance recorded at round start,
			// and only once per instance.
			if (GameData.GetTravelledDistanceMax() > GameManager.instance.bestDistanceAtStart && !bestDistanceAwarded) {
				bestDistanceReward.SetActive(!bestDistanceAwarded);
				bestDistanceAwarded = true;
			}
		}

		StartCoroutine(UpdateState());
	}

	void Update () {
	}

	void OnDisable () {
		// Turns the animator back on (onFadeInOver turned it off) so the next enable can play it
		// again.
		fadeInAnimator.enabled = true;
		CoinBlinger.onFinishedBling -= EvaluatePrizeBanner;
		missionCoinRewardQueue.Clear();
		GameServices.onMissionComplete -= MissionCompleted;
		GameServices.onRankUp -= OnRankUp;
		DraranorCompassWrapper.onAddMissionCoins -= MissionCoinsAwarded;
	}
	
	void OnDestroy ()
	{
		// Removes the sign-in handler added in SetupMain. It is not removed in OnDisable, so a
		// sign-in can still report the score while the screen is hidden.
		GameCenter_GPGSManager.SignedInEvent -= OnUserSignedIn;
	}
	
	void RefreshTopAndBottomButtonsForControllerNavigation () {
		Gamepad.LinkButtonsHorizontally(topRowOfButtons);
		Gamepad.LinkButtonsHorizontally(bottomRowOfButtons);
	}

	/// <summary>
	/// Refreshes the prize banner after coin animations finish. An eligible banner flashes and is
	/// shown; otherwise its text shows the coins still needed to reach 100.
	/// </summary>
	void EvaluatePrizeBanner () {
		if (prizeBanner == null || !prizeBanner.active) { return; }
		
		if (prizeBanner.eligible) {
			prizeBanner.Flash();
			prizeBanner.SetVisibleState(true);
		}
		else {
			string desc = Translation.Format("gameoverscreen.tillnextprize", DEFAULT_COIN_AD_REWARD_AMOUNT - GameData.GetTotalCoinCount());
			prizeBanner.SetFillState(string.Empty, desc);
		}

		CommonScreen.instance.UpdateCoinDisplay();
	}

	/// <summary>
	/// Confirmation dialog for a promo banner. Button index 0 (okay) opens the store link, and
	/// analytics records the choice.
	/// </summary>
	void CheckOutOtherGame (GamePromoData data) {
		dynamicDialog.Show("Promotion", data.name, result => {
			Analytics.GameOverBanner(data.analyticsTag, result == 0);
			if (result == 0) {
				Application.OpenURL(data.url);
			}
		}, Translation.Get("popup.okay"), Translation.Get("common.buyoutads.cancel"));
	}
		
	void ViewReplayKitRecording () {
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		GameManager.MuteGame();
		ReplayManager.ShowUI((RectTransform)shareMenuPopup.transform, GameManager.UnmuteGame);
	}
	
	void RaceLastGhost () {
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		// After recording or watching a replay, that replay becomes the next ghost. After a
		// challenge, the farther of the two runs is raced, e.g. current 320 against ghost 300
		// picks the current run.
		if (wasRecordingReplay || wasWatchingReplay) {
			BrakesReplayManager.ChallengeThisReplayNext(BrakesReplayManager.currentReplay);
		}
		else if (wasChallengingReplay) {
			BrakesReplay farthest = (BrakesReplayManager.currentReplay.distance > BrakesReplayManager.ghostReplay.distance) ? BrakesReplayManager.currentReplay : BrakesReplayManager.ghostReplay;
			BrakesReplayManager.ChallengeThisReplayNext(farthest);
		}
		
		Restart(true);
		if(RemoteSettingManager.Instance.isShowInterstitial)
		{
			ChannelManager.Instance.interstitialShowCallback = () => { TalkingDataPlugin.TrackEvent("challenge_show"); };
			ChannelManager.Instance.ShowInterstitial();
		}
	}

	/// <summary>
	/// Sends the player to the trial offer, vehicle selection or a direct restart. revived is
	/// cleared at the end, so Revive and CoinRevive must set it after calling this.
	/// </summary>
	void Restart (bool quickRestart) {
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		EnableInteraction(false);
		
		// don't show the promoted vehicle while trying to replay a round
		if (!GameManager.reviving && !BrakesReplayManager.bReplayNext && !BrakesReplayManager.bChallengeNext) {
			StartScreen.quickRestart = quickRestart;
			if( GameData.IsTrialAvailable() && VehicleTrialScreen.SetupTrialOffer() && ChannelManager.Instance.isRewardVideoADAvailable(string.Empty) ) {
				HUDManager.instance.GoToScreen(HUDManager.Screen.VehicleTrial);
				return;
			}
		}

		// go to vehicle select
		if (GameData.IsTrialComplete() && !BrakesReplayManager.bReplayNext && !GameManager.reviving) {
			GameManager.instance.LoadVehicleSelectionScene( true );
		}
		// restart game
		else {
			StartScreen.quickRestart = quickRestart;
			GameManager.instance.Restart(false, true);
		}

		BrakesReplayManager.instance.revived = false;
	}
	
	/// <summary>
	/// The replay manager is told the round ended before the replay is queued, then the round
	/// restarts quickly.
	/// </summary>
	void ViewReplay () {
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		BrakesReplayManager.NotifyOnGameEnd();
		BrakesReplayManager.ViewThisReplayNext(BrakesReplayManager.currentReplay);
		Restart(true);
	}

	/// <summary>
	/// Ad revive: restarts from the combined travelled and thrown distance with recording turned
	/// off. The ad itself plays on the next game-over screen through reviveAdQueued.
	/// </summary>
	void Revive () {
			GameManager.reviving = true;
			GameData.Revive( GameData.travelledDistance + GameData.thrownDistance );
			timesSinceLastRevive = 0;
			BrakesReplayManager.NotifyOnGameEnd();
			BrakesReplayManager.TestDisableRecordingNextRun();
			ReplayManager.StopRecording();
			Restart(true);
			BrakesReplayManager.instance.revived = true;
	}
	
	/// <summary>
	/// Same as Revive but paid for up front: 100 present coins are taken after the restart is
	/// requested.
	/// </summary>
	void CoinRevive () {
			GameManager.reviving = true;
			GameData.Revive( GameData.travelledDistance + GameData.thrownDistance );
			timesSinceLastRevive = 0;
			BrakesReplayManager.NotifyOnGameEnd();
			BrakesReplayManager.TestDisableRecordingNextRun();
			ReplayManager.StopRecording();
			Restart(true);
			GameData.AddPresentCoins(-DEFAULT_COIN_AD_REWARD_AMOUNT);
			BrakesReplayManager.instance.revived = true;
	}

	/// <summary>
	/// Stops the intro animator and turns interaction back on.
	/// </summary>
	void onFadeInOver () {
		fadeInAnimator.enabled = false;
		EnableInteraction(true);
	}

	void OnUserSignedIn (bool signedIn) {
		if( signedIn && !scoreReported ) {
			// Uses the live travelled distance scaled by 1000, e.g. 250.4 becomes 250400.
			Leaderboards.ReportScore(LEADERBOARD_ID, (long)(GameData.travelledDistance * 1000), true);
			scoreReported = true;
		}
	}

	/// <summary>
	/// Stage machine. Each block falls through to the next in the same call, unless it waits on
	/// dialogs or a revive ends it with yield break, leaving state at Revive.
	/// </summary>
	IEnumerator UpdateState () {
		if (state == State.None) {
			NotifyOnGameEnd();
			state = State.Revive;
		}

		if (state == State.Revive) {
			// A queued ad revive plays its video now and skips straight to missions without
			// offering another revive.
			if (reviveAdQueued) {
				ShowReviveAd();
				state = State.Missions;
			} else {
				EvaluateRevive();
				// Waits for either timed revive dialog to close or time out before moving on.
				while (reviveDialog.active || coinReviveDialog.active) {
					yield return null;
				}
	
				if (GameManager.reviving) { yield break; }
				state = State.Missions;
			}
		}
		
		if (state == State.Missions) {
			if (!wasWatchingReplay) {
				// Session stats go to the mission system only for rounds actually played, not for
				// watched replays.
				DraranorCompass.ApplySessionStats();
				DraranorCompass.EndRound();
			}

			DraranorCompass.SetNotificationsAllowed(DraranorCompass.NotificationType.Toast);
			
			// Holds the summary until every mission and rank-up popup has been shown and
			// dismissed.
			while (missionUpdateQueue.Count > 0 || missionSystemDialog.active) { yield return null; }
			state = State.Main;
		}
		
		if (state == State.Main) {
			SetupMain();
		}
	}
	
	/// <summary>
	/// Offers the ad revive when a reward video is ready and the round was played live. It also
	/// needs the first summary not shown yet, no queued ad revive and at least 200 distance.
	/// Otherwise a 100-coin revive is offered, e.g. at 150 distance with 120 coins.
	/// </summary>
	void EvaluateRevive () {
		bool showRevive = false;
		
		bool notReplayingOrChallengingRound = !wasChallengingReplay && !wasWatchingReplay;

		bool rewardVideoAvailable = ChannelManager.Instance.isRewardVideoADAvailable( string.Empty );

		showRevive = rewardVideoAvailable && notReplayingOrChallengingRound && !hasBeenEnabled && !reviveAdQueued && GameData.travelledDistance >= 200;
        // IsShowRevive must also be true. Accepting a coin revive sets it false, so the next game
        // over offers neither dialog, and the block at the end of this method resets it.
        if (showRevive && ChannelManager.Instance.IsShowRevive)
        {
            reviveDialog.Show(Translation.Get("gameoverscreen.revive"), Translation.Get("gameoverscreen.revive.popup"),
				null, false, result => {
					if (result == 0) {
						reviveAdQueued = true;
						Revive();
					} else {
						Analytics.GameOverBanner("ReviveBanner", false);
						timesSinceLastRevive = 0;
						if(ChannelPackScreen.instance != null)
						{
							if (PlayerPrefs.GetInt("ShowLuckyPack", 1)==1)
							{
								ChannelPackScreen.instance.CheckTimeLimitedPack();
								PlayerPrefs.SetInt("ShowLuckyPack", 0);
							}
						}
					}
				}, REVIVE_TIMEOUT, Translation.Get("popup.sure"), Translation.Get("popup.cancel"));
		}
		else
		{
			bool showReviveByCoin = GameData.GetTotalCoinCount() >= DEFAULT_COIN_AD_REWARD_AMOUNT && ChannelManager.Instance.IsShowRevive;
			if (showReviveByCoin)
			{
				// The prompt text here is a fixed literal, not a Translation lookup.
				coinReviveDialog.Show(Translation.Get("gameoverscreen.revive"), "花费100金币以继续前进吧！", null, false, result => {
					if (result == 0) {
						CoinRevive();
						ChannelManager.Instance.IsShowRevive = false;
					} else {
						Analytics.GameOverBanner("ReviveBanner", false);
						timesSinceLastRevive = 0;

						if (ChannelPackScreen.instance != null)
						{
							if (PlayerPrefs.GetInt("ShowLuckyPack", 1)==1)
							{
								ChannelPackScreen.instance.CheckTimeLimitedPack();
								PlayerPrefs.SetInt("ShowLuckyPack", 0);
							}
						}
					}
				}, REVIVE_TIMEOUT, Translation.Get("popup.sure"), Translation.Get("popup.cancel"));
			}
		}
		// Runs right after the dialog opens, before any answer, so a false set by a coin revive
		// stays until the next call.
		if(!ChannelManager.Instance.IsShowRevive)
		{
			ChannelManager.Instance.IsShowRevive=true;
		}
	}
	
	/// <summary>
	/// The flags are read before the replay manager is told the round ended, so later steps see the
	/// mode the round had. A watched replay is not reported as ending.
	/// </summary>
	void NotifyOnGameEnd () {
		wasRecordingReplay		= BrakesReplayManager.RecordingReplay();
		wasWatchingReplay		= BrakesReplayManager.PlayingReplay();
		wasChallengingReplay	= BrakesReplayManager.ChallengingReplay();

		if (!wasWatchingReplay) {
			BrakesReplayManager.NotifyOnGameEnd();
		}
	}
	
	void SetupMain () {
		// Once the summary has been built, a later enable only refreshes the prize banner.
		if (hasBeenEnabled) { EvaluatePrizeBanner(); return; }
		hasBeenEnabled = true;
		
		travelledDistanceLastRound = GameData.travelledDistance;
		thrownDistanceLastRound = GameData.thrownDistance;

		if (wasWatchingReplay) {
			// When watching a replay, the shown distance is the larger of the live value and the
			// replay's recorded distance.
			travelledDistanceLastRound = Mathf.Max(travelledDistanceLastRound, BrakesReplayManager.currentReplay.distance);
		}
	
		distanceLabel.text = travelledDistanceLastRound.ToString("F0");

		// Stats, saving and achievements are skipped for ghost vehicles, but session stats are
		// always reset.
		if (!GameManager.instance.playerVehicle.bGhost) {
			GameData.ApplySessionStats();
			GameData.Save();
			GameData.ApplyAchievements();
			timesSinceLastRevive++;
		}
		GameData.ResetSessionStats();

		// Subscribed once, because of hasBeenEnabled. A user who is already signed in gets the
		// score sent immediately, and scoreReported then blocks a second report.
		GameCenter_GPGSManager.SignedInEvent += OnUserSignedIn;
		if( GameCenter_GPGSManager.UserSignedIn ) {
			Leaderboards.ReportScore(LEADERBOARD_ID, (long)(travelledDistanceLastRound * 1000), true);
			scoreReported = true;
		}

		if (wasWatchingReplay) {
			Analytics.GameReplay();
		}
		else {
			Analytics.GameOver( travelledDistanceLastRound, wasChallengingReplay );
		}
		TimeSpan timeToNextPresent = GameData.TimeToNextPresent();
		// Uses the TimeSpan Hours and Minutes parts, so days are left out, e.g. 1 day 2 hours 5
		// minutes shows as 2 and 5.
		presentNextRewardText.text = timeToNextPresent > TimeSpan.Zero? Translation.Format("gameoverscreen.tillnextpresent", timeToNextPresent.Hours, timeToNextPresent.Minutes) : "READY!";

		shareMenuRoot = transform.Find("ShareMenu/Dialog/Options");
		
		GameObject replayKitItem = shareMenuRoot.Find("ReplayKit").gameObject;
		// The replay-kit and leaderboard share options are always hidden here. EvaluateShareMenu
		// then counts only the options still active.
		replayKitItem.SetActive(false);
		
		GameObject toLeaderboardsItem = shareMenuRoot.Find("ToLeaderboards").gameObject;
		toLeaderboardsItem.SetActive(false);

		GameObject linkShareItem = shareMenuRoot.Find("ShareReplay").gameObject;
		linkShareItem.GetComponent<Button>().onClick.AddListener(ShareReplayViaLink);
		EvaluateShareMenu();
	
		SetupBanners();
	}
	
	void EvaluateShareMenu () {
		// Passing false returns only active buttons. The array is captured once, so the share
		// button's behaviour is fixed at this point.
		Button[] buttonsStillActive = shareMenuRoot.GetComponentsInChildren<Button>(false);
		if (buttonsStillActive.Length == 0) {
			shareBtnObj.SetActive(false);
		}
		else {
			shareMenuPopup				= transform.Find("ShareMenu").GetComponent<PopupDialog>();
			shareFeedbackPopup			= transform.Find("ShareFeedback").GetComponent<PopupDialog>();
			shareFeedbackText			= shareFeedbackPopup.GetComponentInChildren<Text>(true);

			shareBtnObj.GetComponent<Button>().onClick.AddListener( () => {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
				// With a single option the share button triggers it directly, and the menu popup
				// is skipped.
				if (buttonsStillActive.Length == 1) {
					buttonsStillActive[0].onClick.Invoke();
				}
				else {
					shareMenuPopup.Show();
				}
			});
			
			shareBtnObj.SetActive(true);
		}
	}
	
	void SetupBanners () {
		// Calls BannerSystem.Awake directly before adding banners; it may not have run because the
		// object was found with includeInactive.
		banners.Awake();
		
		prizeBanner = banners.AddBanner(BannerSystem.BannerType.Spend, "PrizeBanner", () => {
			HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			Analytics.GameOverBanner("PrizeClaim", true);
		}, banner => {
			int count = GameData.GetTotalCoinCount();
			if (count >= DEFAULT_COIN_AD_REWARD_AMOUNT)
			{
				bool willShow = GameData.GetEligiblePrizeCars().Length > 0 || GameData.GetEligiblePrizeCostumes().Length > 0;
				if (willShow) {
					banner.SetFillState(Translation.Get("gameoverscreen.winaprize"), string.Empty);
				}
				return willShow;
			}else{
				if (count > 80)
				{
					string desc = Translation.Format("gameoverscreen.tillnextprize", DEFAULT_COIN_AD_REWARD_AMOUNT - count);
					banner.SetFillState(string.Empty, desc);
					return true;
				}
			}
			return false;
		});
		
		GamePromoData skaterPromo = new GamePromoData("Faily Skater", "failyskater", "IOS_APP_ID", "PlayFailySkater");
		// Promo banners are registered with a test that always returns false, so they are never
		// shown.
		banners.AddBanner(BannerSystem.BannerType.Promo, "SkaterPromo", () => { CheckOutOtherGame(skaterPromo); }, banner => { return false; });
		
		GamePromoData tumblerPromo = new GamePromoData("Faily Tumbler", "failytumbler", "IOS_APP_ID", "PlayFailyTumbler");
		banners.AddBanner(BannerSystem.BannerType.Promo, "TumblerPromo", () => { CheckOutOtherGame(tumblerPromo); }, banner => { return false; });

		GamePromoData riderPromo = new GamePromoData("Faily Rider", "failybikes", "IOS_APP_ID", "PlayFailyRider");
		banners.AddBanner(BannerSystem.BannerType.Promo, "RiderPromo", () => { CheckOutOtherGame(riderPromo); }, banner => { return false; });

		GamePromoData brakesPromo = new GamePromoData("Faily Brakes", "failybrakes", "IOS_APP_ID", "PlayFailyBrakes");
		banners.AddBanner(BannerSystem.BannerType.Promo, "BrakesPromo", () => { CheckOutOtherGame(brakesPromo); }, banner => { return false; });
		
		banners.AddBanner(BannerSystem.BannerType.Promo, "RaceGhost", () => { 
			Analytics.GameOverBanner("GhostBanner", true);
			// The ghost and replay banners follow the same replay rule as the ghost and replay
			// buttons.
			RaceLastGhost(); }, banner => { return allowReplaysAndChallenges; });
		banners.AddBanner(BannerSystem.BannerType.Promo, "WatchReplay", () => { 
			Analytics.GameOverBanner("ReplayBanner", true);
			ViewReplay(); }, banner => { return allowReplaysAndChallenges; });

		banners.FillComplete();		
	}

	void OnRankUp (string ID, string title, string description, string img) {
		PushMissionUpdate(new MissionSystemUpdateStub(description, img, false));
	}

	void MissionCompleted (string ID, string title, string description, string img) {
		PushMissionUpdate(new MissionSystemUpdateStub(description, img, true));
	}
	
	/// <summary>
	/// Shows the popup at once if the dialog is free; otherwise it is stacked for later.
	/// </summary>
	void PushMissionUpdate (MissionSystemUpdateStub update) {
		if (!missionSystemDialog.active) {
			ShowMissionSystemUpdate(update);
		}
		else {
			missionUpdateQueue.Push(update);
		}
	}
	
	void MissionCoinsAwarded (int quantity) {
		missionCoinRewardQueue.Enqueue(quantity);
	}
	
	void ShowMissionSystemUpdate (MissionSystemUpdateStub update) {
		string title = Translation.Get(update.isMission? "Mission Complete!" : "Rank Up!");

		// Dismissing any popup pays out the next coin reward and moves on to the next stacked
		// popup.
		Action<int> showNext = result => {
			ProcessMissionResult();
		};
		
		missionSystemDialog.Show(title, update.description, update.icon, update.isMission, showNext, Translation.Get("popup.okay"));
	}
	
	void ProcessMissionResult () {
		// An empty coin list counts as 0, so no bling is spawned.
		int coins = missionCoinRewardQueue.Count > 0? missionCoinRewardQueue.Dequeue() : 0;
		if (coins > 0) {
			CoinBlinger.instance.SpawnBling(Vector2.zero, coins);
		}
		
		if (missionUpdateQueue.Count > 0) {
			StartCoroutine(QueueNextMissionPopup());
		}
	}
	
	IEnumerator QueueNextMissionPopup () {
		// Waits one frame so the next popup opens after the current dialog's callback has
		// returned.
		yield return null;
		ShowMissionSystemUpdate(missionUpdateQueue.Pop());
	}

	/// <summary>
	/// Returns false and does nothing if no reward video is ready. The flag then stays set, but the
	/// state still moves on to missions.
	/// </summary>
	bool ShowReviveAd () {
		if (ChannelManager.Instance.isRewardVideoADAvailable( string.Empty )) {
			EnableInteraction(false);
			GameManager.MuteGame();
			// Whether the video finishes or is cancelled, interaction and sound come back. The
			// success callback also tracks a revive-success event.
			ChannelManager.Instance.RewardVideoCallBack=()=>{OnReviveAdShowResult("Revive",1); TalkingDataPlugin.TrackEvent("revive_success");};
			ChannelManager.Instance.RewardVideoCancelCallback=OnAdClosed;
			ChannelManager.Instance.RewardVideoShowCallback=()=>{TalkingDataPlugin.TrackEvent("revive_show");};
			ChannelManager.Instance.ShowRewardVideo(false, string.Empty);
			Analytics.GameOverBanner("ReviveBanner", true);
			reviveAdQueued = false;
			return true;
		}
		return false;
	}
	
	void OnCoinAdResult (string rewardName, int rewardAmount) {
		if (rewardName == COIN_AD_REWARD_NAME && rewardAmount > 0) {
			GameData.AddCoinsByAd(Mathf.Min(DEFAULT_COIN_AD_REWARD_AMOUNT, rewardAmount));
			GameData.Save();
			GameManager.DelayInterstitialAd();
			
			string coinContent = Translation.Format("gameoverscreen.adreward", rewardAmount);
			earnCoinsBanner.SetFillState(string.Empty, coinContent);
			
			CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.transform.InverseTransformPoint(earnCoinsBanner.root.position), rewardAmount);
		}
		else if (earnCoinsBanner.eligible) {
			earnCoinsBanner.Flash();
		}
		else {
			earnCoinsBanner.SetActive(false);
		}
		
		EnableInteraction(true);
	}
	
	void OnReviveAdShowResult (string rewardName, int rewardAmount) {
		EnableInteraction(true);
		GameManager.UnmuteGame();
	}
	
	void OnAdClosed () {
		EnableInteraction(true);
		GameManager.UnmuteGame();
	}

	/// <summary>
	/// Progress popup shown while a share request is running. ShareReplay hides it once the chain
	/// ends.
	/// </summary>
	void ShowSharingFeedback (string msg) {
		shareFeedbackText.text = msg;
		shareFeedbackPopup.Show();
	}
	
	void HideSharingFeedback () {
		shareFeedbackPopup.Dismiss();
	}
	
	void ShowSharingErrorMsg(string message, Action<int> result, params string[] options) {
		dynamicDialog.Show("Error", message, result, options);
	}
	
	/// <summary>
	/// Shares the stored URL, subject and body, anchored at the share button.
	/// </summary>
	void ShareStoredLink () {
		ChallengeScreen.GenerateAndShareLink(replayShareURL, replayShareSubject, replayShareBody, shareBtnObj.transform);
	}

	void ShareReplayViaLink () {
		// Downloaded replays are not uploaded again; only the banners are shown.
		if (BrakesReplayManager.currentReplay.WasDownloaded) {
			banners.SetActive(true);
		}
		else {
			dynamicDialog.Show(null, "Challenge your friends to beat your run!", result => {
				if (result == 0) {
					// Reuses the URL from an earlier upload this session. Otherwise the full
					// upload chain runs.
					if (alreadyHasShareURL) {
						Analytics.SharedReplay(true);
						ShareStoredLink();
						banners.SetActive(true);
					}
					else {
						StartCoroutine(ShareReplay());
					}
				}
			}, Translation.Get("startscreen.xPromotion.yes"), Translation.Get("startscreen.xPromotion.no"));
		}
	}

	/// <summary>
	/// Runs the upload chain, then always hides the feedback popup and restores interaction and
	/// banners, whether the chain succeeded or failed.
	/// </summary>
	IEnumerator ShareReplay () {
		yield return StartCoroutine(ShareReplayCo());
		HideSharingFeedback();
		EnableInteraction(true);
		banners.SetActive(true);
	}

	/// <summary>
	/// Four-step chain: fetch the init document, upload the replay bytes, send the upload response
	/// back for confirmation, then share the returned URL. Each step sets done true on entry and
	/// false once it starts the next request, so the loop below waits until a step ends without
	/// one.
	/// </summary>
	IEnumerator ShareReplayCo () {
		BrakesReplayManager.NotifyOnGameEnd();

		bool done = true;
		Dictionary<string, object> process = null;

		Action<string> onSubmitUriReady = null;
		Action<DraranorHttp> onInit = null;
		Action<DraranorHttp> onUploaded = null;
		Action<DraranorHttp> onConfirmed = null;

		// Serialized once before any request, so the uploaded bytes match the replay at the moment
		// sharing started.
		byte[] replay = BrakesReplayManager.currentReplay.SaveDataToMemory();

		onSubmitUriReady = shareUrl => {
			done = true;
			// An empty server address ends the chain at once. done is already true, so the loop
			// never yields.
			if (string.IsNullOrEmpty(shareUrl)) {
				ShowSharingErrorMsg("No Server Found", null, Translation.Get("popup.okay"));
				return;
			}

			DraranorHttp request = DraranorHttp.Request("GET", shareUrl, (byte[])null, null);
			request.onResponse = onInit;
			done = false;
		};

		onInit = http => {
			done = true;
			if (http.errorMessage != null || string.IsNullOrEmpty(http.text)) {
				switch (http.webException) {
				case WebExceptionStatus.NameResolutionFailure:
					ShowSharingErrorMsg("Could not resolve server address", null, Translation.Get("popup.okay"));
					break;
				case WebExceptionStatus.ConnectFailure:
					ShowSharingErrorMsg("Connection failure", null, Translation.Get("popup.okay"));
					break;
				case WebExceptionStatus.RequestCanceled:
					ShowSharingErrorMsg("Connection timed out", null, Translation.Get("popup.okay"));
					break;
				default:
					ShowSharingErrorMsg("Can't connect to server.", null, Translation.Get("popup.okay"));
					break;
				}
				return;
			}

			// The init reply is JSON. Any upgrade key except false stops the chain. A string value
			// is translated and shown as the message, with a button to the store.
			process = Json.Deserialize(http.text) as Dictionary<string, object>;

			object upgrade = null;
			if (process != null && process.TryGetValue("upgrade", out upgrade)) {
				if (!(upgrade is bool) || (bool)upgrade) {
					string upgradeMsg = upgrade is string ? Translation.Str((string)upgrade) : "You need to be on the latest version to use this feature";
					ShowSharingErrorMsg(upgradeMsg, result => {
						if (result == 0) {
							ChallengeScreen.GoToStore();
						}
					}, Translation.Get("onlinereplays.update"));
					return;
				}
			}

			object error = null;
			if (process != null && process.TryGetValue("error", out error)) {
				string errorMsg = error is string ? Translation.Str((string)error) : "Server refused upload.";
				ShowSharingErrorMsg(errorMsg, null, Translation.Get("popup.okay"));
				return;
			}

			object uploadUrl = null;
			if (process == null || !process.TryGetValue("upload", out uploadUrl)) {
				ShowSharingErrorMsg("Bad init response.", null, Translation.Get("popup.okay"));
				return;
			}

			// The init reply's upload entry gives the target. The replay goes there as
			// application/binary.
			DraranorHttp upload = DraranorHttp.Request(uploadUrl, replay, "application/binary");
			upload.onResponse = onUploaded;
			ShowSharingFeedback(Translation.Get("onlinereplays.uploadingreplay"));
			done = false;
		};

		onUploaded = http => {
			done = true;
			if (http.errorMessage != null) {
				object errorUrl = null;
				// On upload failure the error text is posted, as UTF-8 plain text, to the onError
				// entry if the init reply has one.
				if (process.TryGetValue("onError", out errorUrl)) {
					DraranorHttp.Request(errorUrl, Encoding.UTF8.GetBytes(http.errorMessage), "text/plain");
				}
				ShowSharingErrorMsg("Error - upload failed", null, Translation.Get("popup.okay"));
				return;
			}

			object uploadedUrl = null;
			if (!process.TryGetValue("onUploaded", out uploadedUrl)) {
				ShowSharingErrorMsg("Error", null, Translation.Get("popup.okay"));
				return;
			}

			// Forwards the upload reply to onUploaded, as UTF-8 text if there is any, otherwise as
			// raw bytes, keeping the server's content type.
			byte[] responseData = http.text != null ? Encoding.UTF8.GetBytes(http.text) : http.bytes;
			DraranorHttp confirm = DraranorHttp.Request(uploadedUrl, responseData, http.response.ContentType);
			confirm.onResponse = onConfirmed;
			ShowSharingFeedback(Translation.Get("onlinereplays.verifying"));
			done = false;
		};

		onConfirmed = http => {
			done = true;
			if (http.errorMessage != null || string.IsNullOrEmpty(http.text)) {
				ShowSharingErrorMsg("Error", null, Translation.Get("popup.okay"));
				return;
			}

			Dictionary<string, object> confirmation = Json.Deserialize(http.text) as Dictionary<string, object>;

			object error = null;
			if (confirmation != null && confirmation.TryGetValue("error", out error)) {
				string errorMsg = error is string ? Translation.Str((string)error) : "Error validating upload.";
				ShowSharingErrorMsg(errorMsg, null, Translation.Get("popup.okay"));
				return;
			}

			object url = null;
			if (confirmation == null || !confirmation.TryGetValue("url", out url)) {
				ShowSharingErrorMsg("Error - Bad confirm response.", null, Translation.Get("popup.okay"));
				return;
			}

			// A url that is not a string ends up null. Subject and body have defaults that the
			// confirmation may override; the body holds a {0} placeholder.
			replayShareURL = url as string;
			replayShareSubject = "Faily Brakes";
			replayShareBody = "Check out my score in Faily Brakes! {0}";

			object value;
			if (confirmation.TryGetValue("subject", out value)) {
				replayShareSubject = value as string;
			}
			if (confirmation.TryGetValue("body", out value)) {
				replayShareBody = value as string;
			}

			Analytics.SharedReplay(false);
			ShareStoredLink();
		};

		done = false;
		ShowSharingFeedback(Translation.Get("onlinereplays.contactingserver"));
		// The server address comes from a text resource, trimmed of whitespace, and the first step
		// is called at once.
		onSubmitUriReady(Resources.Load<TextAsset>(Global.ResourceRoot + "/ReplayServer").text.Trim());
		while (!done) {
			yield return null;
		}
	}
	
	/// <summary>
	/// Gets the CanvasGroup on first use. Turning interaction on also re-links both button rows for
	/// gamepad navigation.
	/// </summary>
	void EnableInteraction (bool enable) {
		if (cg == null) {
			cg = GetComponent<CanvasGroup>();
		}
		cg.interactable = enable;
		
		if (enable) { RefreshTopAndBottomButtonsForControllerNavigation(); }
	}

	CanvasGroup cg;
}
