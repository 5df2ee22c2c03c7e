/*
 * Wraps one banner transform that has a "Ready" state and a "Reward" state. The constructor finds
 * the child objects and routes button clicks to the caller's action. SetEarnt switches the banner
 * to the reward state with a translated amount and shows it. UpdateBanner keeps the banner only
 * while the reward state is active. ShowBanner displays the banner with its button disabled.
 */
namespace GameOverBanners
{
    using UnityEngine.UI;
    using UnityEngine;
    using System;
    class EarnBanner
    {
        public Transform earnBanner { get; private set; }
        private GameObject earnReadyRoot;
        private GameObject earnClaimRoot;
        private Text earnReadyAmount;
        private Text earnRewardAmount;
        private Button earnClaimButton;

        public EarnBanner(Transform xform, Action onClick)
        {
            this.earnBanner = xform;
            // The child paths are fixed. If a child is missing, the .gameObject or GetComponent
            // call throws NullReferenceException.
            this.earnClaimRoot = earnBanner.Find("Reward").gameObject;
            this.earnRewardAmount = earnBanner.Find("Reward/Text").GetComponent<Text>();
            this.earnReadyRoot = earnBanner.Find("Ready").gameObject;
            this.earnReadyAmount = earnBanner.Find("Ready/Coin/Text").GetComponent<Text>();

            this.earnClaimButton = earnBanner.GetComponent<Button>();
            this.earnClaimButton.onClick.AddListener(() => { onClick(); });
        }

        public void SetEarnt(Action<Transform> ShowBanner, int rewardAmount)
        {
            this.earnReadyRoot.SetActive(false);
            this.earnRewardAmount.text = Translation.Format("gameoverscreen.adreward", rewardAmount);
            this.earnClaimRoot.SetActive(true);
            ShowBanner(earnBanner);
        }

        /// <summary>
        /// The result depends only on whether the Reward root is active. It returns true to keep
        /// the banner, or false after removing it through the callback.
        /// </summary>
        public bool UpdateBanner(Action<Transform> RemoveBanner, string placement, int expectedResult)
        {
            if (this.earnClaimRoot.activeSelf)
            {
                return true;
            }

            RemoveBanner(earnBanner);
            return false;
        }

        public void ShowBanner(Action<Transform> ShowBanner)
        {
            ShowBanner(earnBanner);
            // Disabling the button means onClick cannot fire from this state.
            earnClaimButton.interactable = false;
        }
    }
}
