/*
 * Cycles through a list of banners in shuffled round-robin order, filling slots with the banners
 * that pass a caller's check. The rotation position is kept between calls. A pass stops when all
 * slots are full, when the requested count is reached, or when every banner has been tried once.
 */
namespace GameOverBanners
{
    using System.Collections.Generic;
    using UnityEngine;
    using System;

    class BannerGroup
    {
        public Transform[] rotatingBanners;
        /// <summary>
        /// A permutation of indices into rotatingBanners. lastBanner is a position in this
        /// permutation, not a banner index.
        /// </summary>
        public int[] rotatingBannersIters;
        public int lastBanner = 0;

        public void Setup(List<Transform> bannersList)
        {
            rotatingBanners = bannersList.ToArray();

            // Rebuilt only when the banner count changes, so the rotation position survives
            // repeated Setup calls with the same count.
            if (rotatingBannersIters == null ||
                rotatingBannersIters.Length != rotatingBanners.Length)
            {
                lastBanner = 0;
                rotatingBannersIters = new int[rotatingBanners.Length];
                for (int i = 0; i < rotatingBanners.Length; i++)
                {
                    rotatingBannersIters[i] = i;
                }
            }
        }

        /// <summary>
        /// Returns the updated slot count. If bannersToFill is -1, there is no limit beyond
        /// NUM_BANNER_SLOTS. Example: with 4 banners that all pass, lastBanner at 2 and 10 slots,
        /// positions 2 and 3 are added, the order wraps to 0 and is shuffled, then 0 and 1 are
        /// added, and the loop stops back at 2 with a count of 4.
        /// </summary>
        public int EvaluateBannerGroup(int bannerCountThusFar, int bannersToFill, int NUM_BANNER_SLOTS, Func<Transform, bool> eligibilityCheck, Action<Transform> addBanner)
        {
            int startBanner = lastBanner;

            while (bannerCountThusFar < NUM_BANNER_SLOTS)
            {
                var banner = rotatingBanners[rotatingBannersIters[lastBanner]];

                if (eligibilityCheck(banner))
                {
                    addBanner(banner);
                    bannerCountThusFar++;
                    if (bannersToFill != -1)
                    {
                        bannersToFill--;
                    }
                }

                lastBanner = (lastBanner + 1) % rotatingBannersIters.Length;
                // The order is reshuffled on each wrap, but only when there are more than two
                // banners.
                if (lastBanner == 0 && rotatingBanners.Length > 2)
                {
                    var rng = new System.Random();
                    for (int i = 0; i < rotatingBannersIters.Length; i++)
                    {
                        var swapTo = rng.Next(0, rotatingBannersIters.Length);
                        var temp = rotatingBannersIters[i];
                        rotatingBannersIters[i] = rotatingBannersIters[swapTo];
                        rotatingBannersIters[swapTo] = temp;
                    }
                }

                if (startBanner == lastBanner)
                {
                    break;
                }
                if (bannersToFill == 0)
                {
                    break;
                }
            }

            return bannerCountThusFar;
        }
    }
}
