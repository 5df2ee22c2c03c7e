/*
 * Holds one mission row's values and writes them to its UI, coping with SetValues arriving before
 * or after Awake: whichever of the two runs second calls ApplyValues, as tracked by the bInited
 * and bSet flags.
 */
using UnityEngine;
using UnityEngine.UI;


public class MissionStub: MonoBehaviour
{
	private Text nameTxt;
	private Text descriptionTxt;
	private Text progressTxt;
	private Text rewardQtyTxt;

	private Image missionImg;
	private Image progressFillImg;

	private GameObject complete;

	private string name_;
	private string description_;
	private float completeness_;
	private string[] rewards_;
	private int[] qtys_;
	private Sprite mission_;

	private bool bInited;
	private bool bSet;

	private void Awake()
	{
		nameTxt = transform.Find("Text/Name").GetComponent<Text>();
		descriptionTxt = transform.Find("Text/Description").GetComponent<Text>();

		missionImg = transform.Find("Icon").GetComponent<Image>();

		progressFillImg = transform.Find("Progress/Color/Fill").GetComponent<Image>();
		progressTxt = progressFillImg.GetComponentInChildren<Text>();

		rewardQtyTxt = transform.Find("Reward/Text").GetComponent<Text>();

		complete = transform.Find("Complete").gameObject;

		bInited = true;

		if(bSet)
		{
			ApplyValues();
		}
	}

	public void SetValues(string name, string description, float completeness, string[] rewards, int[] qtys, Sprite mission)
	{
		name_ = name;
		description_ = description;
		completeness_ = completeness;
		rewards_ = rewards;
		qtys_ = qtys;
		mission_ = mission;

		bSet = true;

		if(bInited)
		{
			ApplyValues();
		}
	}

	private void ApplyValues()
	{
		progressFillImg.fillAmount = completeness_;
		// Truncates to a whole percent, e.g. 0.756 gives 75%.
		progressTxt.text = ((int)(completeness_ * 100)) + "%";
		
		nameTxt.text = name_ ;
		descriptionTxt.text = description_;
		// Only the first quantity is shown, so qtys must hold at least one element.
		rewardQtyTxt.text = "x" + qtys_[0];

		// The completion marker appears once completeness reaches 1.
		complete.SetActive(completeness_ >= 1);

		// A null sprite leaves the icon the prefab already had.
		if(mission_ != null)
		{
			missionImg.sprite = mission_;
		}
	}
}
