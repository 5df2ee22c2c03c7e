using System;
using UnityEngine;

// One HUD coin of the CoinBlinger's pool. Positions are in the blinger's canvas space. From nextMove on it flies
// from startPos to endPos along motionCurveA, waits coinMoveBDelay + bMoveDelay, then flies to the HUD coin counter
// along motionCurveB; there it adds its value to the counter and goes back to the pool.
public class BlingCoin : MonoBehaviour
{
    [NonSerialized]
    public Vector3 startPos;
    [NonSerialized]
    public Vector3 endPos;
    [NonSerialized]
    public float nextMove;
    [NonSerialized]
    public float bMoveDelay;
    [NonSerialized]
    public int coinValue;
    [NonSerialized]
    public Transform xForm;

    private void Awake()
    {
        xForm = transform;
    }

    private void Update()
    {
        CoinBlinger blinger = CoinBlinger.instance;
        // Elapsed is negative before nextMove. Clamping it to 0 holds the coin at startPos until
        // its turn.
        float elapsed = Time.time - nextMove;

        if (elapsed < blinger.coinMoveADuration)
        {
            SetCanvasPosition(Vector3.LerpUnclamped(startPos, endPos, blinger.motionCurveA.Evaluate(Mathf.Max(elapsed, 0) / blinger.coinMoveADuration)));
            return;
        }

        // The counter position is recomputed each frame so the coin tracks the counter if it
        // moves.
        Vector3 counterPos = blinger.canvasRect.InverseTransformPoint(CommonScreen.instance.coinsObject.transform.position);
        counterPos.z = endPos.z;

        // Example: with A 0.3, B delay 0.3 and bMoveDelay 0.07, the flight to the counter starts
        // 0.67s after nextMove.
        elapsed -= blinger.coinMoveADuration + blinger.coinMoveBDelay + bMoveDelay;
        if (elapsed < blinger.coinMoveBDuration)
        {
            SetCanvasPosition(Vector3.LerpUnclamped(endPos, counterPos, blinger.motionCurveB.Evaluate(Mathf.Max(elapsed, 0) / blinger.coinMoveBDuration)));
            return;
        }

        // Arrived at the counter
        SetCanvasPosition(counterPos);
        // For rewards of 20 or more, only the first arrival plays the sound. Below 20, PlaySound
        // never sets soundPlayed, so every coin plays the small effect.
        if (!blinger.soundPlayed)
        {
            blinger.PlaySound();
        }
        CommonScreen.instance.IncrementCoins(coinValue);

        // CoinBlinger.Update treats zero active coins as the end of the bling.
        --blinger.activeCoins;
        gameObject.SetActive(false);
    }

    void SetCanvasPosition(Vector3 canvasPos)
    {
        xForm.position = CoinBlinger.instance.canvasRect.TransformPoint(canvasPos);
    }
}
