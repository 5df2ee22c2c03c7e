using UnityEngine;
using System;
using System.Collections.Generic;
#if UNITY_IOS
using UnityEngine.iOS;
#endif
using System.Threading;

public class DraranorCompass : MonoBehaviour
{
	public enum NotificationType
	{
		None = 0,
		Toast = 1,
		Modal = 2,
		All = Toast | Modal
	}

	public static System.Action<bool> onShowHideCompassUI;

	public static bool needsGrantDigitalProductItemFinalize = false;
	public static System.Action<string, int> onGrantDigitalProductItem;
	public static System.Action onGrantDigitalProductItemFinalize;

	public static System.Action onApplySessionStats;

	private static Semaphore semRequest = new Semaphore(0, 32);
	private static readonly Queue<Action> UpdateOnMainThreadActions = new Queue<Action>();

	public static void Init(string AppVersion, string AdColonyAppId, string[] AdColonyZone, string initParams)
	{
		GameServices.OnServiceAvailabilityChanged += () =>
		{
			if (onShowHideCompassUI != null)
				onShowHideCompassUI(GameServices.Available);
		};

		GameServices.OnGrantDigitalProductItem += (productId, quantity) =>
		{
			if (onGrantDigitalProductItem != null)
			{
				onGrantDigitalProductItem(productId, (int) quantity);
				needsGrantDigitalProductItemFinalize = true;
			}
		};

		GameServices.Initialize(AdColonyAppId);
	}

	private void OnDisable()
	{
		GameServices.Save();
	}

	public static Dictionary<string,long> GetStats()
	{
		return null;
	}

	private void Update()
	{
		if (semRequest.WaitOne(0))
		{
			lock (UpdateOnMainThreadActions)
			{
				UpdateOnMainThreadActions.Dequeue()();
			}
		}
		
		if (needsGrantDigitalProductItemFinalize)
		{
			if (onGrantDigitalProductItemFinalize != null)
				onGrantDigitalProductItemFinalize();

			needsGrantDigitalProductItemFinalize = false;
		}
	}

	public static bool isServiceAvailable()
	{
		return GameServices.Available;
	}

	public static int GetPendingRewards()
	{
		return 0;
	}

	public static void ShowOverlay()
	{
	}

	public static void SetNotificationsAllowed(NotificationType values)
	{
	}

	public static void StartRound()
	{
		SetNotificationsAllowed(NotificationType.None);

		GameServices.StartRound();
	}

	public static void EndRound()
	{
		GameServices.EndRound();
	}

	public static void IncrementStat(string name, int value)
	{
		if (value == 0)
			return;

		GameServices.Stats.Add(name, value);
	}

	public static void SetStat(string name, int value)
	{
		GameServices.Stats.Set(name, value);
	}

	public static void ApplySessionStats()
	{
		if (onApplySessionStats != null)
			onApplySessionStats();
	}
}
