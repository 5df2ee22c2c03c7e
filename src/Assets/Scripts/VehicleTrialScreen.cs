/*
 * Offers the player a trial of a vehicle they lack. The static SetupTrialOffer must pick the
 * vehicle before the screen is enabled; OnEnable then fills the texts, builds a UI vehicle for it
 * and raises onTrialOpened. Accept runs a reward video whose callbacks call TrialResponse, while
 * decline and the back button call it directly. TrialResponse records the choice, saves, restarts
 * the game and clears the shared static index.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class VehicleTrialScreen : MonoBehaviour {

	public static Action onTrialOpened;

	public static Action onTrialClosed;

	/// <summary>
	/// Index into VehicleInfoSet data, shared by all instances; -1 means no offer. OnEnable indexes
	/// with it unchecked.
	/// </summary>
	private static int trialVehicle = -1;

	private Button accept;

	private Button decline;

	private Text header;

	private Text footer;

	void Awake()
	{
		accept = transform.Find("Accept").GetComponent<Button>();
		accept.onClick.AddListener(() => {
			TryVehicle();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		});
		decline = transform.Find("Decline").GetComponent<Button>();
		decline.onClick.AddListener(() => {
			TrialResponse(false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		});

		header = transform.Find("Header").GetComponentInChildren<Text>();
		footer = transform.Find("Footer").GetComponentInChildren<Text>();

		GameManager.instance.playerVehicle.gameObject.SetActive(false);
	}

	void OnEnable()
	{
		header.text = Translation.Get("trialscreen.trialthiscar");
		footer.text = VehicleInfoSet.instance.data[trialVehicle].getVehicleName().ToUpper();

		GameManager.instance.CreatUIVehicle(trialVehicle, false);
		if (onTrialOpened != null)
		onTrialOpened();
		Gamepad.SetFirstButtonForNavigation(accept);
	}

	void Update()
	{
		if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			TrialResponse(false);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		}
	}

	public static bool SetupTrialOffer()
	{
		trialVehicle = -1;

		VehicleInfo[] allVehicles = VehicleInfoSet.instance.data;

		int n = allVehicles.Length;

		List<int> availableVehicles = new List<int>(n);

		for (int i = 0; i < n; i++)
		{
			// Candidates are vehicles not yet available to the player and not flagged special.
			if (!GameData.GetVehicleAvailable(i) && !allVehicles[i].special)
				availableVehicles.Add(i);
		}

		// Integer division: with 12 vehicles n/5 is 2, so at least 3 candidates are needed for an
		// offer.
		if (availableVehicles.Count > (n / 5))
			trialVehicle = availableVehicles[UnityEngine.Random.Range(0, availableVehicles.Count)];

		return trialVehicle >= 0;
	}

	private void TrialResponse(bool accept)
	{
		if (trialVehicle < 0) return;

		if (accept)
		{
			StartScreen.quickRestart = false;
			GameData.ActivateTrial(trialVehicle);
		}
		else
		{
			GameData.RejectTrial();
		}

		GameData.Save();

		GetComponent<Animator>().SetTrigger("OnExit");

		GameManager.instance.Restart(false, true, false);

		Analytics.FreeTrial(trialVehicle, accept);

		// Resetting makes any later call, such as a video callback arriving after back was
		// pressed, return early.
		trialVehicle = -1;
	}

	private void TryVehicle()
	{
		// With no video available, pressing accept does nothing.
		if (ChannelManager.Instance.isRewardVideoADAvailable())
        {
			ChannelManager.Instance.RewardVideoCallBack = ()=>
			{
				TalkingDataPlugin.TrackEvent("try_video_success");
				TrialResponse(true);
			};

			ChannelManager.Instance.RewardVideoCancelCallback = ()=>
            {
                TrialResponse(false);
            };

			ChannelManager.Instance.RewardVideoShowCallback = ()=>
			{
				TalkingDataPlugin.TrackEvent("try_video_click");
			};

            ChannelManager.Instance.ShowRewardVideo();   
        }
	}

}
