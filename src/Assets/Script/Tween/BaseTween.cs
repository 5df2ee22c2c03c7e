/*
 * Base for components that animate one value over time. Elapsed time advances by each delta,
 * negated when running backward, and is divided by duration. The result goes through curve to the
 * subclass's Apply. Play registers with TweenManager, which calls UpdateTween in the chosen update
 * phase; Stop unregisters. Init runs once, lazily, from any public entry point and calls OnInit
 * for subclass setup. The mode decides whether reaching an end stops, wraps or reverses.
 */
using UnityEngine;

public abstract class BaseTween : MonoBehaviour
{
    public enum UpdateType
    {
        Update  = 1,
        LateUpdate = 2,
        FixedUpdate = 3
    }

	public bool ignoreTimeScale = false;
    public TweenMode mode = TweenMode.Once;
    public UpdateType updateType = UpdateType.Update;
    public float duration = 1;
    public bool playOnAwake = true;
    public bool resetOnDisable = true;
    public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

    protected abstract void Apply(float value);

	private float time;

    [Range(0f, 1f)]
    public float startTime = 0.0f;
    public bool  randomStart = false;

    bool isInit = false;

    public event System.Action    onTweenStart;
    public event System.Action    onTweenStop;

    private TweenManager.TweenNode tweenNode = null;

    private bool _isPlaying = false;
    private bool _isForward = true;

    public bool isPlaying
    {
        get { return _isPlaying; }
    }

    public bool isForward
    {
        get { return _isForward; }
    }

    public float progress
    {
        // A non-positive duration reports 0 instead of dividing by it.
        get { return duration <= 0 ? 0 : (time / duration); }
    }

    public bool isAtEnd
    {
        // Exact equality holds after Once mode clamps time to the end.
        get { return time == duration; }
    }

    public bool isAtBeginning
    {
        get { return time == 0; }
    }

    public bool isComplete
    {
        get { return (isAtEnd && _isForward) || (isAtBeginning && !_isForward); }
    }

    void Init()
    {
        if (isInit == false)
        {
            isInit = true;
            _isPlaying = false;
            _isForward = true;

            OnInit();
        }
    }

    public void UpdateTween(float deltaTime)
    {
        if (!isInit)
            Init();
        UpdateTime(deltaTime);
    }

    public void SetProgress(float progress)
    {
        if (!isInit)
            Init();

        // Applies the curve directly without touching time, so the next update continues from the
        // old time.
        Apply(curve.Evaluate(progress));
    }

    void UpdateTime(float deltaTime = 0)
    {
        if (!isInit || duration <= 0)
            return;
        
        if (!_isForward)
            deltaTime = -deltaTime;
        
        time += deltaTime;
        
        bool isStopping = false;
        // Example: with duration 1 and time 0.9 moving forward, a delta of 0.3 gives 1.2, which
        // counts as reaching the end.
        if ((_isForward && time >= duration) || (!_isForward && time <= 0))
            isStopping = true;
        
        // 終端判定
        if (isStopping)
        {
            switch (mode)
            {
            case TweenMode.Once:
                time = _isForward ? duration : 0;
                Stop();
                break;
                
            case TweenMode.Loop:
                // リピートする時は終端で止めず、時間値をループさせる
                time = Mathf.Repeat(time, duration);
                break;
                
            case TweenMode.PingPong:
                // ピンポンする時は終端で止めず、時間値をループさせながらキャップして折り返す
                time = time % duration;
                
                if (_isForward)
                    time = duration - time;
                else
                    time = -time;
                
                Reverse();
                break;
            default:
                break;
            }
        }
        
        // Runs even after Once has stopped, so the exact end value is applied.
        float v = curve.Evaluate(time / duration);
        Apply(v);
    }

    // プレイ
    public void Play()
    {
        if (!isInit)
            Init();

        if (_isPlaying)
            return;

        // A forward start jumps to startTime as a fraction, for example 0.25 of 2 seconds gives
        // 0.5; a backward start keeps the current time.
        if (randomStart)
            time = UnityEngine.Random.Range(0, duration);
        else if (_isForward)
            time = startTime * duration;

        _isPlaying = true;
        tweenNode = TweenManager.Play(this);

        if (onTweenStart != null)
            onTweenStart();
    }

    public void Stop()
    {
        // Stopping before the first Init turns off playOnAwake, so a later OnEnable does not
        // auto-play.
        if (!isInit && playOnAwake)
            playOnAwake = false;

        if (!isInit)
            Init();
        
        if (!_isPlaying)
            return;
        
        _isPlaying = false;
        TweenManager.Stop(tweenNode);
        tweenNode = null;

        if (onTweenStop != null)
            onTweenStop();
    }
    
    public void Reverse()
    {
        _isForward = !_isForward;
        // On a stopped tween this also starts playback; when the new direction is forward, Play
        // resets time to the start.
        Play();
    }

    public void Reset(bool beginning = true)
    {
        if (!isInit)
            Init();

        if (beginning)
        {
            time = startTime * duration;
            _isForward = true;
        }
        else
        {
            time = duration;
            _isForward = false;
        }
        
        // A zero delta applies the reset value at once without advancing time.
        UpdateTime();
    }

    public void ResetAndPlay(bool beginning = true)
    {
        Reset(beginning);
        Play();
    }

    void OnEnable()
    {
        if (playOnAwake)
            Play();
    }

    void OnDisable()
    {
        if (resetOnDisable)
            Reset();
        
        if (_isPlaying)
            Stop();
    }

    protected virtual void OnInit()
    {
    }
}
