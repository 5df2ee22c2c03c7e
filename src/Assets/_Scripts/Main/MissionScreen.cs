/*
 * Builds the missions screen each time it is enabled. FillScreen asks GameServices for the
 * player's rank, the achievements and the other ranks, passing callbacks that first size an array
 * and then clone a hidden template once per entry. The clones are kept in the missions and ranks
 * arrays at running indexes. OnDisable destroys them and resets the indexes, so the next enable
 * starts empty. Back, from the button or Escape, returns to the screen that was active before this
 * one.
 */
using UnityEngine;
using UnityEngine.UI;


public class MissionScreen: MonoBehaviour
{
	public const string MISSION_ICON_PATH = "Common/MissionIcons";
	public const string RANK_ICON_PATH = "Common/RankIcons";
	
	/// <summary>
	/// Indexed directly by rank number in FillRankStub and FillPlayerRank, so it needs an entry for
	/// every rank GameServices reports.
	/// </summary>
	public Sprite[] rankIcons;

	private MissionStub[] missions;
	private Transform missionsContentRoot;
	private Transform missionStubTemplate;
	private int missionIndex;

	private RankInfo rankInfo;
	private RankStub[] ranks;
	private PopupDialog rankInfoPopup;
	private Transform rankInfoContentRoot;
	private Transform rankInfoStubTemplate;
	private int rankIndex;

	private int playerRank;

	private HUDManager.Screen lastScreen;

	private void Awake()
	{
		transform.Find("Back").GetComponent<Button>().onClick.AddListener(Back);

		rankInfo = new RankInfo(transform.Find("RankInfo"));
		rankInfoPopup = GetComponentInChildren<PopupDialog>(true);

		rankInfoContentRoot = rankInfoPopup.transform.Find("Dialog/Items/Viewport/Content");
		transform.Find("ViewRanks").GetComponent<Button>().onClick.AddListener(() => {
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			rankInfoPopup.Show();
		});

		missionsContentRoot = transform.Find("Scrollview/Viewport/Content");
		missionStubTemplate = missionsContentRoot.Find("Item");
		// The template stays hidden; clones inherit that inactive state, which is why each fill
		// method activates its clone.
		missionStubTemplate.gameObject.SetActive(false);

		rankInfoStubTemplate = rankInfoContentRoot.Find("Stub");
		rankInfoStubTemplate.gameObject.SetActive(false);

		missions = null;
		missionIndex = 0;

		rankIndex = 0;
	}

	private void OnEnable()
	{
		lastScreen = HUDManager.instance.GetLastScreen();

		FillScreen();
	}

	private void OnDisable()
	{
		DestroyMissions();
		DestroyRanks();
	}

	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Back();
		}
	}
	
	private void Back()
	{
		HUDManager.instance.GoToScreen(lastScreen);

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
	}

	private void FillScreen()
	{
		// FillRankStub reads playerRank, which only FillPlayerRank sets, so the Earned marker
		// depends on this callback having run before the rank stubs are filled.
		GameServices.CreateRankStub(FillPlayerRank);
		GameServices.CreateAchievementStubs(AllocateMissionList, FillMissionStub);
		GameServices.CreateOtherRankStubs(AllocateRankList, FillRankStub);
	}

	private void AllocateRankList(int qty)
	{
		// Must run before any FillRankStub call, which writes into this array at rankIndex.
		ranks = new RankStub[qty];
	}

	private void FillRankStub(int rank, string name, string desc, long distGoal, string reward, long rewardQty)
	{
		bool bCurrent = rank == playerRank;

		Transform poolable = Instantiate(rankInfoStubTemplate, rankInfoContentRoot);
		RankStub stub = new RankStub(poolable);
		poolable.gameObject.SetActive(true);

		// distGoal is divided by 1000 with long division, so 2500 shows as 2; rankIcons is indexed
		// by the rank value.
		stub.Fill(name, Translation.Format("missions.travelled", distGoal / 1000), rankIcons[rank], bCurrent, desc);
		
		ranks[rankIndex++] = stub;
	}

	private void AllocateMissionList(int qty)
	{
		// Must run before FillMissionStub, which stores each clone at missionIndex; slots beyond
		// the number of fill callbacks stay null.
		missions = new MissionStub[qty];
	}

	private void FillMissionStub(string name, string description, float ratio, string[] rewards, int[] qtys, string icon)
	{
		MissionStub mission = Instantiate(missionStubTemplate, missionsContentRoot.transform).GetComponent<MissionStub>();
		mission.gameObject.SetActive(true);

		// An empty or null icon name gives a null sprite, which MissionStub treats as keeping the
		// prefab's image.
		Sprite sprite = string.IsNullOrEmpty(icon) ? null : Resources.Load<Sprite>(MISSION_ICON_PATH + "/" + icon);

		mission.SetValues(name, description, ratio, rewards, qtys, sprite);
		
		missions[missionIndex++] = mission;
	}

	private void FillPlayerRank(int index, string name, string description, float progress, long value, long valueToNext)
	{
		playerRank = index;

		// Both values are divided by 1000 with long division, e.g. 12345 and 20000 become 12 and
		// 20.
		string distance = Translation.Format("missions.rankingdistance", value / 1000, valueToNext / 1000);
		
		rankInfo.Fill(name, progress, distance, rankIcons[index]);
	}

	private void DestroyMissions()
	{
		if(ReferenceEquals(null, missions))
		{
			return;
		}

		for(int i = 0; i < missions.Length; ++i)
		{
			// Skips slots that were allocated but never filled.
			if(ReferenceEquals(null, missions[i]))
			{
				continue;
			}

			Destroy(missions[i].gameObject);
		}

		// Cleared so the next FillScreen allocates afresh and a second destroy does nothing.
		missions = null;
		missionIndex = 0;
	}

	private void DestroyRanks()
	{
		if(ReferenceEquals(null, ranks))
		{
			return;
		}

		for(int i = 0; i < ranks.Length; ++i)
		{
			if(ReferenceEquals(null, ranks[i]))
			{
				continue;
			}

			Destroy(ranks[i].gameObject);
		}

		ranks = null;
		rankIndex = 0;
	}

	/// <summary>
	/// Binds the current-rank panel: the progress bar fill, its text, the rank title and the badge.
	/// </summary>
	private struct RankInfo
	{
		private Image fillImg;
		private Text infoTxt;
		private Text rankTxt;
		private Image rankIcon;

		public RankInfo(Transform root)
		{
			fillImg = root.Find("ProgressBar/Color/Fill").GetComponent<Image>();
			infoTxt = fillImg.GetComponentInChildren<Text>();
			rankTxt = root.Find("Title").GetComponent<Text>();
			rankIcon = root.Find("Badge").GetComponent<Image>();
		}

		public void Fill(string title, float progression, string info, Sprite badge)
		{
			fillImg.fillAmount = progression;
			infoTxt.text = info;
			rankTxt.text = title;
			rankIcon.sprite = badge;
		}
	}


	/// <summary>
	/// Wraps one cloned rank row; as a struct it is copied into the array, but the copies share the
	/// same scene references.
	/// </summary>
	private struct RankStub
	{
		public enum State
		{
			Before,
			Current,
			Later
		}

		private Text nameTxt;
		private Text goalTxt;
		private Text rewardTxt;
		private Image badgeImg;
		private GameObject earned;

		public GameObject gameObject;

		public RankStub(Transform root)
		{
			nameTxt = root.Find("Info/Name").GetComponent<Text>();
			goalTxt = root.Find("Info/Goal").GetComponent<Text>();
			rewardTxt = root.Find("Rewards/Text").GetComponent<Text>();
			badgeImg = root.Find("Info/Badge").GetComponent<Image>();
			earned = root.Find("Earned").gameObject;

			gameObject = root.gameObject;
		}

		public void Fill(string name, string goal, Sprite badge, bool isCurrent, string rewards)
		{
			nameTxt.text = name;
			goalTxt.text = goal;
			badgeImg.sprite = badge;
			// The Earned marker is shown only on the row whose rank matches playerRank.
			earned.SetActive(isCurrent);
			rewardTxt.text = rewards;
		}
	}
}
