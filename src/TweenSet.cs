/*
 * Groups the BaseTween components found on the listed GameObjects and plays them together to show
 * or hide. Only Once-mode tweens get start and stop handlers. activeTweens counts the running
 * ones, so the completion callback fires when the last of them stops. Show plays tweens forward or
 * turns around ones heading back, Hide does the opposite, and the Immediate variants snap straight
 * to an end. With disableOnHide set, the object is deactivated once a hide finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class TweenSet : MonoBehaviour
{
    [SerializeField]
    bool disableOnHide = false;
    [SerializeField]
    bool startShown = false;
    /// <summary>
    /// Show, Hide and the Immediate calls set this before activating the object, so an Awake
    /// triggered by that activation skips the startShown default.
    /// </summary>
    private bool hasLoaded = false;
    public List<GameObject> tweens = new List<GameObject>();

    private List<BaseTween> tweenSet;
    private System.Action completeCallback;
    /// <summary>
    /// Counts running Once-mode tweens; isPlaying is true while it is above 0.
    /// </summary>
    private int activeTweens = 0;

    public TweenSet()
    {

    }

    public bool isPlaying
    {
        get { return activeTweens > 0; }
    }

    public bool isShown
    {
        get;
        private set;
    }

    void Awake()
    {
        LoadTweens();
        if (!hasLoaded)
        {
            if (startShown) ShowImmediate();
            else HideImmediate();
        }
    }

    void LoadTweens()
    {
        if (tweenSet == null)
        {
            tweenSet = new List<BaseTween>();
            foreach (GameObject tween in tweens)
            {
                tweenSet.AddRange(tween.GetComponents<BaseTween>());
            }

            foreach (var tween in tweenSet)
            {
                // Tweens in other modes are collected and played but never counted, so they never
                // hold back the callback.
                if (tween.mode != TweenMode.Once)
                    continue;
                tween.Stop();
                tween.Reset(true);
                // Handlers attach after the stop and reset, so any events from those two calls are
                // not counted.
                tween.onTweenStart += Tween_onTweenStart;
                tween.onTweenStop += Tween_onTweenStop;
            }
        }
    }

    void Tween_onTweenStop()
    {
        activeTweens--;
        // The callback waits until the count drops to 0, that is, until the last running tween
        // stops.
        if (activeTweens == 0)
            FinishTween();
    }

    void Tween_onTweenStart()
    {
        activeTweens++;
    }

    public void ShowImmediate()
    {
        hasLoaded = true;
        gameObject.SetActive(true);
        if (tweenSet == null) LoadTweens();
        isShown = true;
        foreach (var tween in tweenSet)
        {
            tween.Stop();
            tween.Reset(false);
        }
        // Called directly, so a pending callback runs and a hide can deactivate the object at
        // once.
        FinishTween();
    }

    public void HideImmediate()
    {
        hasLoaded = true;
        gameObject.SetActive(true);
        if (tweenSet == null) LoadTweens();
        isShown = false;
        foreach (var tween in tweenSet)
        {
            tween.Stop();
            tween.Reset(true);
        }
        FinishTween();
    }

    public void Play()
    {
        HideImmediate();
        Show();
    }

    void FinishTween()
    {
        if(completeCallback != null)
        {
            // Cleared before invoking, so a callback that starts another Show or Hide keeps its
            // own new callback.
            var c = completeCallback;
            completeCallback = null;
            c();
            // If the callback started new tweens, deactivating is left to their completion.
            if (isPlaying)
                return;
        }
        if(!isShown && disableOnHide)
            gameObject.SetActive(false);
    }

    public void Show(System.Action complete = null)
    {
        hasLoaded = true;
        gameObject.SetActive(true);
        if (tweenSet == null) LoadTweens();
        isShown = true;
        // With no tweens nothing would ever finish, so the callback runs at once.
        if (tweenSet.Count == 0)
        {
            if (complete != null)
                complete();
            return;
        }
        // Replaces any pending callback from an earlier Show or Hide; that earlier one is never
        // called.
        completeCallback = complete;
        foreach (var tween in tweenSet)
        {
            // A tween already running backward is reversed rather than restarted, so a Show during
            // a hide continues from the current point.
            if (tween.isPlaying && !tween.isForward)
                tween.Reverse();
            else if (!tween.isPlaying)
                tween.ResetAndPlay(true);
        }
    }

    public void Hide(System.Action complete = null)
    {
        hasLoaded = true;
        gameObject.SetActive(true);
        if (tweenSet == null) LoadTweens();
        isShown = false;
        if (tweenSet.Count == 0)
        {
            if (complete != null)
                complete();
            return;
        }
        completeCallback = complete;
        foreach (var tween in tweenSet)
        {
            if (tween.isPlaying && tween.isForward)
                tween.Reverse();
            else if (!tween.isPlaying)
                tween.ResetAndPlay(false);
        }
    }

    public void Toggle()
    {
        if (isShown)
            Hide();
        else
            Show();
    }
}
