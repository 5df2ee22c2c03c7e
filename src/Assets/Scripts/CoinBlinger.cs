/*
 * Plays a reward animation that flies a batch of pooled coin objects from a start point, first
 * outward to an intermediate point and then on to a second destination, and reports when the batch
 * is done. Start builds a fixed pool of coin objects and then deactivates this object, so
 * SpawnBling must reactivate it before Update can run. SpawnBling picks the timings from the
 * reward amount, reuses coins from the pool in a ring, and raises activeCoins for each one. Update
 * fires onFinishedBling once activeCoins is back at zero.
 */
using System;
using UnityEngine;

public class CoinBlinger : MonoBehaviour
{
    public static CoinBlinger instance;
    public static Action onFinishedBling;

    public AnimationCurve motionCurveA, motionCurveB;

    public GameObject blingCoin;

    [NonSerialized]
    public int coinsBeforeReward;
    [NonSerialized]
    public int currentReward;

    [NonSerialized]
    public int activeCoins;
    int maxCoins = 101;
    int coinIndex = -1;
    bool blinging;
    [NonSerialized]
    public bool soundPlayed;

    [NonSerialized]
    public BlingCoin[] coins;

    [NonSerialized]
    public float spawnRadius = 200;
    [NonSerialized]
    public float coinMoveADuration = 0.3f;
    [NonSerialized]
    public float coinMoveBDuration = 0.66f;
    [NonSerialized]
    public float coinMoveBDelay = 0.3f;

    [NonSerialized]
    public float moveASequenceDelay = 0.004f;
    [NonSerialized]
    public float moveBSequenceDelay = 0.01f;

    Transform xForm;
    [NonSerialized]
    public RectTransform canvasRect;

    private AudioSource soundSource;

    private void Start()
    {
        instance = this;

        xForm = transform;
        soundSource = GetComponent<AudioSource>();

        canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
        CreateCoinPool();
        // The pool stays built while the object is inactive; SpawnBling turns it back on.
        gameObject.SetActive(false);
    }

    public void CreateCoinPool()
    {
        coins = new BlingCoin[maxCoins];

        for (int i = 0; i < coins.Length; ++i)
        {
            coins[i] = GameObject.Instantiate(blingCoin, xForm.position, xForm.rotation).GetComponent<BlingCoin>();
            coins[i].startPos = xForm.position;
            coins[i].xForm.SetParent(xForm,false);
            coins[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ring-buffer pick: coinIndex starts at -1, so the first call returns coins[0], and after
    /// coins[100] it wraps to coins[0]. A coin still in flight can be handed out again if more than
    /// 101 are requested before earlier ones finish.
    /// </summary>
    BlingCoin GetCoin()
    {
        ++coinIndex;
        if (coinIndex == coins.Length)
        {
            coinIndex = 0;
        }

        return coins[coinIndex];
    }

    public void PlaySound()
    {
        // With no AudioSource, no sound plays at all, including the small-reward AudioManager
        // effect.
        if (soundSource != null)
        {
            if (currentReward >= 20)
            {
                soundSource.Play();
                soundPlayed = true;
            }
            else
            {
                AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PresentAwardSmall);
            }
        }
    }

    /// <summary>
    /// Spawns and blings small red hypercoins
    /// </summary>
    /// <param name="startPos">World start position for the blinger</param>
    public void SpawnBling(Vector3 startPos, int amount)
    {
        gameObject.SetActive(true);

        // Under 20 the coins form a slow column, and each coin starts its second move 0.15 s after
        // the one before.
        if (amount < 20)
        {
            coinMoveADuration = 0.25f;
            moveASequenceDelay = 0.1f;
            coinMoveBDelay = 0;
            coinMoveBDuration = 0.5f;
            moveBSequenceDelay = 0.15f;
        }
        else
        {
            moveASequenceDelay = 0.004f;
            coinMoveADuration = 0.3f;
            // Only 20, 25, 50, 75 and 100 set the second-move timing. Any other amount of 20 or
            // more keeps whatever timing the previous call left in these fields.
            switch (amount)
            {
                case 20:
                    coinMoveBDelay = 0.15f;
                    coinMoveBDuration = 1.155f;
                    moveBSequenceDelay = 0.024f;
                    break;
                case 25:
                    coinMoveBDelay = 0.15f;
                    coinMoveBDuration = 1.155f;
                    moveBSequenceDelay = 0.022f;
                    break;
                case 50:
                    coinMoveBDelay = 0.2f;
                    coinMoveBDuration = 0.99f;
                    moveBSequenceDelay = 0.007f;
                    break;
                case 75:
                    coinMoveBDelay = 0.2f;
                    coinMoveBDuration = 0.99f;
                    moveBSequenceDelay = 0.007f;
                    break;
                case 100:
                    coinMoveBDelay = 0.2f;
                    coinMoveBDuration = 0.99f;
                    moveBSequenceDelay = 0.007f;
                    break;
            }
        }
        
        currentReward = amount;
        blinging = true;
        soundPlayed = false;

        // At most 50 coins are spawned per call, so one call never uses more than half the pool.
        int blingStack = amount;
        float moveADelay = 0;
        if (amount > 50)
        {
            blingStack = 50;

        }

        for (int i = 0; i < blingStack; ++i)
        {
            BlingCoin coin = GetCoin();
            coin.startPos = startPos;
            coin.startPos.z = 1;

            if (currentReward >= 20)
            {
                coin.endPos = startPos + (Vector3)UnityEngine.Random.insideUnitCircle * spawnRadius;
            }
            else
            {
                coin.endPos = startPos + new Vector3(0, 150 + (i * 25), 0);
            }
            
            coin.endPos.z = 1;

            // The delay accumulates before it is used. With 0.004, the first coin moves at +0.004
            // s and the second at +0.008 s.
            coin.nextMove = Time.time + (moveADelay += moveASequenceDelay);

            // The first coin has no second-move delay. With 0.007, the tenth coin (i = 9) waits
            // 0.063 s.
            coin.bMoveDelay = moveBSequenceDelay * i;
            
            coin.coinValue = 1;

            coin.gameObject.SetActive(true);
            ++activeCoins;

            // For amounts over 50, the earliest coins are worth 2 so that the 50 coins add up to
            // the amount. For 75, the coins with i < 25 are worth 2 and the other 25 are worth 1,
            // giving 50 + 25 = 75. For 100, all 50 coins are worth 2. Above 100, the total stops
            // at 100.
            if (amount > 50)
            {
                coin.coinValue = 2;
                if (i >= amount - 50)
                {
                    coin.coinValue = 1;
                }
            }
        }
    }

    private void Update()
    {
        if (blinging)
        {
            // The blinging flag makes the callback fire only once per spawn, not on every frame
            // while no coins are active.
            if (activeCoins == 0)
            {
                // Blinging has completed
                if (onFinishedBling != null)
                {
                    onFinishedBling();
                }

                coinsBeforeReward = -1;
                blinging = false;
            }
        }

    }
}
