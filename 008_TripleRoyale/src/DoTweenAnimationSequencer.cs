using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// The values mirror DOTween's Sequence methods and are applied in list order.
/// </summary>
public enum SequeenceType
{
    Append,
    Prepend,
    Join,
    Insert,
    AppendInterval,
    PrependInterval
}

/// <summary>
/// One entry in the sequencer's list. timePosition is used only by Insert, and interval only by the
/// two Interval types.
/// </summary>
[Serializable]
public class TweenAnimationSequence
{
    public string name;
    public TweenAnimation tweenAnimation;
    public SequeenceType sequenceType;
    public float interval;
    public float timePosition;
}

/// <summary>
/// Sequencer for playing tweens. 
/// To be used alongside DoTweenAnimation so that the tweens can be played in sequence.
/// </summary>
public class DoTweenAnimationSequencer : MonoBehaviour
{
    /// <summary>
    /// FormerlySerializedAs keeps values saved in scenes under the old field name "name".
    /// </summary>
    [FormerlySerializedAs("name")] public string sequencerName;
    private Sequence _tweenSequence;
    private bool _isForwardPlay;
    /// <summary>
    /// Set false by Stop, so the next PlayForward or PlayBackwards rebuilds the sequence.
    /// </summary>
    private bool _isInitialized;
    public bool playBackwards;
    public bool playOnAwake;
    public int loopCount;
    public LoopType loopType;

    [SerializeField] public List<TweenAnimationSequence> tweenAnimation;

    public bool  isOnStartEvent, isOnPlayEvent, isOnUpdateEvent, isOnCompleteEvent;
    
    /// <summary>
    /// UnityEvent fired at the beginning of Tween execution. (Not fired again on loop cycles). 
    /// Is fired BEFORE delays, but is NOT fired if the tween is a delay.
    /// </summary>
    public UnityEvent onStart;

    /// <summary>
    /// UnityEvent fired when the tween starts (loops included). 
    /// Is fired AFTER delays, or after the initial OnStart in case of yoyo loops, and is fired BEFORE executing a yoyo loop.
    /// </summary>
    public UnityEvent onPlay;

    /// <summary>
    /// UnityEvent fired continuously while the tween executes.
    /// </summary>
    public UnityEvent onUpdate;

    /// <summary>
    /// UnityEvent fired when the tween reaches the end (loops included).
    /// </summary>
    public UnityEvent onComplete;

    private void Start()
    {
        if (playOnAwake)
            Play();
    }

   
    /// <summary>
    /// A child tween that plays on awake would already be running before it is added to the
    /// sequence, so this check warns about it each time the object is enabled.
    /// </summary>
    private void OnEnable()
    {
        foreach (TweenAnimationSequence tweenAnimationSequence in tweenAnimation)
        {
            if (tweenAnimationSequence.tweenAnimation != null)
            {
                if (tweenAnimationSequence.tweenAnimation.playOnAwake)
                {
                    Debug.LogError(
                        $"Tween animation component {tweenAnimationSequence.tweenAnimation.name} is set to play on awake. This would break animation playing in sequence.");
                   
                }
            }
        }
    }
    
    /// <summary>
    /// Initilizes the dotween sequence based on what animations are attached in the editor
    /// </summary>
    private void InitializeTweenSequence()
    {
        _isInitialized = false;
        _isForwardPlay = false;
        // Each call kills the previous sequence, if any, and creates a new one.
        _tweenSequence?.Kill(false);
        _tweenSequence = DOTween.Sequence();
        SetAsSequenced();

        //make this sequence stay after completion
        _tweenSequence.SetAutoKill(false);

        foreach (var tweenSequence in tweenAnimation)
        {
            switch (tweenSequence.sequenceType)
            {
                case SequeenceType.Append:
                    // Every entry except the Interval types must have a tweenAnimation assigned,
                    // or this line throws.
                    _tweenSequence.Append(tweenSequence.tweenAnimation.Tween);
                    break;
                case SequeenceType.Prepend:
                    // Prepend entries go before everything added so far, so their final position
                    // depends on where they sit in the list.
                    _tweenSequence.Prepend(tweenSequence.tweenAnimation.Tween);
                    break;
                case SequeenceType.Join:
                    _tweenSequence.Join(tweenSequence.tweenAnimation.Tween);
                    break;
                case SequeenceType.Insert:
                    _tweenSequence.Insert(tweenSequence.timePosition, tweenSequence.tweenAnimation.Tween);
                    break;
                case SequeenceType.AppendInterval:
                    _tweenSequence.AppendInterval(tweenSequence.interval);
                    break;
                case SequeenceType.PrependInterval:
                    _tweenSequence.PrependInterval(tweenSequence.interval);
                    break;
            }
        }

        // Unity creates serialized UnityEvent fields, so these null checks are normally true and
        // the callbacks are always hooked up.
        if (onStart != null)
        {
            _tweenSequence.OnStart(onStart.Invoke);
        }

        if (onPlay != null)
        {
            _tweenSequence.OnPlay(onPlay.Invoke);
        }

        if (onUpdate != null)
        {
            _tweenSequence.OnUpdate(onUpdate.Invoke);
        }

        if (onComplete != null)
        {
            _tweenSequence.OnComplete(onComplete.Invoke);
        }

        _isInitialized = true;
    }

    /// <summary>
    /// Sets all the attacehd animations as sequenced animations.
    /// When set as sequenced animations, the child animations don't play automatically on awake 
    /// </summary>
    private void SetAsSequenced()
    {
        foreach (var tweenSequence in tweenAnimation)
        {
            if (tweenSequence.tweenAnimation != null) tweenSequence.tweenAnimation.SetAsSequenced(this);
        }
    }

    /// <summary>
    /// A function to toggle between the two states.
    /// </summary>
    public void PlayToggle()
    {
        // Each call flips the direction. The first call plays forward.
        if (!_isForwardPlay)
        {
            PlayForward(null);
            _isForwardPlay = true;
        }
        else
        {
            _isForwardPlay = false;
            PlayBackwards();
        }
    }

    /// <summary>
    /// Rebuilds the sequence from scratch on every call. The yield it returns lets a coroutine wait
    /// until the sequence completes.
    /// </summary>
    public YieldInstruction Play()
    {
        InitializeSequence();
        // A loop count of -1 loops forever, and then WaitForCompletion never finishes.
        _tweenSequence.SetLoops(loopCount, loopType);
        if (playBackwards)
        {
            _tweenSequence.PlayBackwards();
        }
        else
        {
            _tweenSequence.Play();
        }

        return _tweenSequence.WaitForCompletion();
    }

    
    
    /// <summary>
    /// Should be called when you want to setup the seuence with current values of all the tangent
    /// </summary>
    public void InitializeSequence()
    {
        foreach (TweenAnimationSequence tweenAnimationSequence in tweenAnimation)
        {
            if (tweenAnimationSequence.tweenAnimation)
            {
                // Each child captures its current values before the sequence is built, so the
                // tweens start from the present state.
                tweenAnimationSequence.tweenAnimation.PrePlaySetup();
            }
        }

        InitializeTweenSequence();
    }


    /// <summary>
    /// Returns the full duration of the sequence
    /// </summary>
    /// <returns></returns>
    public float GetTotalDuration()
    {
        // Throws if the sequence has not been built yet.
        return _tweenSequence.Duration();
    }

    /// <summary>
    /// Stops the current play and rests the sequence to start
    /// </summary>
    public void Stop()
    {
        // Kill(false) stops the sequence where it is without jumping to the end. _tweenSequence is
        // not set to null, so IsPlaying still reads the killed tween.
        _tweenSequence.Kill(false);
        _isInitialized = false;
    }

    /// <summary>
    /// Returns true if the sequence is currently playing
    /// </summary>
    /// <returns></returns>
    public bool IsPlaying()
    {
        // A killed or not-yet-built sequence reports false here.
        return _tweenSequence != null && _tweenSequence.IsPlaying();
    }

    /// <summary>
    /// Pauses the play but retains the current state
    /// </summary>
    public void Pause()
    {
        // Throws if nothing has been built yet.
        _tweenSequence.Pause();
    }

    /// <summary>
    /// Plays the sequence in forward direction. Use a callback to make sure when the sequence complets. 
    /// If the sequence is already initailized and you want to use a different callback, 
    /// you have to make sure to stop it before calling this function with the new callback. 
    /// This was done to preserve the sequences state in case the function is called multiple times
    /// </summary>
    /// <param name="callBack"></param>
    public void PlayForward(Action callBack = null)
    {
        if (!_isInitialized)
        {
            InitializeSequence();
        }

        if (_tweenSequence == null) return;
        if (callBack != null)
        {
            // OnComplete replaces the existing handler, so the onComplete UnityEvent no longer
            // fires after a callback is passed.
            _tweenSequence = _tweenSequence.OnComplete(callBack.Invoke);
        }

        _tweenSequence.PlayForward();
    }


    /// <summary>
    /// Plays the sequence in backward direction from the current position to the start. 
    /// </summary>
    public void PlayBackwards()
    {
        if (!_isInitialized)
        {
            InitializeSequence();
        }

        if (_tweenSequence == null) return;
        _tweenSequence.PlayBackwards();
    }

    /// <summary>
    /// Kills and destroys the current tween sequence. Make sure the children are not being destroyed before this
    /// </summary>
    public void ChildTweenDestroying()
    {
        // Killing the sequence first keeps it from driving tweens whose owners are being
        // destroyed.
        if (_tweenSequence == null) return;
        _tweenSequence.Kill(false);
        _tweenSequence = null;
    }


    private void OnDestroy()
    {
        if (_tweenSequence == null) return;
        _tweenSequence.Kill(false);
        _tweenSequence = null;
    }

    /// <summary>
    /// Used to restart(forward) the sequence from the current position (does not kill the existing tween)
    /// </summary>
    public void Restart()
    {
        // Does nothing if the sequence was never built or has been cleared.
        _tweenSequence?.Restart();
    }
}
