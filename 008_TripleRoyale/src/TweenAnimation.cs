/*
 * Drives one DOTween tween on a target transform, using settings from the inspector. Start runs a
 * one-time initialisation that picks the target and caches the components the tween kinds need,
 * then plays the tween if playOnAwake is set. Every PlayTween call rebuilds the tween through
 * PrePlaySetup, which builds either a waypoint path tween or a property tween, then can chain an
 * audio clip onto the play or complete callback. After SetAsSequenced, disposal is passed to the
 * sequencer instead of killing the tween here.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using OSA;
using ObsaRio.AudioManagement;
using ObsaRio.DependencyManagement;
using WELREREN;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Light = UnityEngine.Light;

public class TweenAnimation : MonoBehaviour
{
    public AnimationType animationType;
    public DOTweenPath path;
    public bool playBackwards;
    public bool doPathLocal = true;
    /// <summary>
    /// When true, TryInitialise replaces tweenObject with this component's own transform, so any
    /// inspector value for tweenObject is ignored.
    /// </summary>
    public bool selfTween = true;
    public DOTweenAnimation.AnimationType tweenType;
    public DOTweenAnimation.TargetType tweenTargetType;
    [FormerlySerializedAs("target")] public Transform tweenObject;
    public Transform tweenTarget;
    public AnimationCurve customCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public MoveType moveType;
    public ColorType colorType;
    public FadeType fadeType;
    public RotateMode rotateMode;
    public PunchPositionType punchPositionType;
    public ShakePositionType shakePositionType;
    public Vector3 tweenVector;
    public Vector2 sizeDelta;
    public Color colorValue;
    /// <summary>
    /// Its meaning depends on the tween kind: the target coordinate for single-axis moves, the
    /// alpha or light intensity for fades, the elasticity for punches, and the randomness for
    /// shakes.
    /// </summary>
    public float tweenFloat;
    public bool playOnAwake;
    public float duration;
    /// <summary>
    /// True tweens to the given value. False applies From(), so the object jumps to the given value
    /// and tweens back to where it was.
    /// </summary>
    public bool tweenTo = true;
    public Ease easeType = Ease.Linear;
    public LoopType loopType;
    public bool snap;
    public float delay;
    public string tweenString;
    public ScrambleMode scrableMode;
    public string scrableChar;
    /// <summary>
    /// Passed to SetLoops with loopType; in DOTween a value of -1 loops forever. Path tweens use
    /// path.loops instead.
    /// </summary>
    public int loopCount = 1;
    public int vibrato = 1;
    /// <summary>
    /// Passed as the fadeOut argument of the shake tweens.
    /// </summary>
    public bool optionalBool;
    public bool isOnPlayEvent;
    public bool isOnStartEvent;
    public bool isOnUpdateEvent;
    public bool isOnCompleteEvent;
    public bool playAudioClip;
    public AudioClip audioClip;
    public bool playOnPlay;
    public UnityEngine.Events.UnityEvent onPlay;
    public UnityEngine.Events.UnityEvent onStart;
    public UnityEngine.Events.UnityEvent onUpdate;
    public UnityEngine.Events.UnityEvent onComplete;

    private RectTransform _rectTransform;
    private Renderer _renderer;
    private Light _light;
    private SpriteRenderer _spriteRenderer;
    private WELRERENText _text;
    private WELRERENImage _image;
    private CanvasGroup _canvasGroup;
    private IAudioPlayerFacade audioPlayerFacade;
    /// <summary>
    /// Rebuilt by every PlayTween call; KillTween sets it back to null.
    /// </summary>
    public Tween Tween { get; private set; }

    /// <summary>
    /// Set by SetAsSequenced; the private setter means nothing in this class clears it again.
    /// </summary>
    private bool IsSequenced { get; set; }
    private DoTweenAnimationSequencer _sequencer;
    /// <summary>
    /// Guards TryInitialise so that picking the target and caching components happen once for each
    /// component instance.
    /// </summary>
    private bool _isInitialised;

    private void Start()
    {
        // PrePlaySetup also calls TryInitialise, so PlayTween still works when it is called before
        // Start.
        TryInitialise();

        if (!playOnAwake) return;
        PlayTween();
    }

    private void TryInitialise()
    {
        if (_isInitialised) return;

        DisposeTween();

        if (selfTween)
        {
            tweenObject = transform;
        }

        RefreshComponents();
        _isInitialised = true;
    }

    /// <summary>
    /// A field is overwritten only when its component is found. If a new tweenObject lacks a
    /// component, the field keeps the earlier reference, or stays null if none was ever found.
    /// </summary>
    private void RefreshComponents()
    {
        // Check live components in case the tween&target has changed
        if (tweenObject.GetComponent<CanvasGroup>() != null)
        {
            _canvasGroup = tweenObject.GetComponent<CanvasGroup>();
        }

        if (tweenObject.GetComponent<RectTransform>() != null)
        {
            _rectTransform = tweenObject.GetComponent<RectTransform>();
        }

        if (tweenObject.GetComponent<WELRERENText>() != null)
        {
            _text = tweenObject.GetComponent<WELRERENText>();
        }

        if (tweenObject.GetComponent<SpriteRenderer>() != null)
        {
            _spriteRenderer = tweenObject.GetComponent<SpriteRenderer>();
        }

        if (tweenObject.GetComponent<Light>() != null)
        {
            _light = tweenObject.GetComponent<Light>();
        }

        // Unity's implicit bool conversion gives the same null check as the lines above.
        if (tweenObject.GetComponent<Renderer>())
        {
            _renderer = tweenObject.GetComponent<Renderer>();
        }

        if (tweenObject.GetComponent<WELRERENImage>())
        {
            _image = tweenObject.GetComponent<WELRERENImage>();
        }
    }

    public void SetAsSequenced(DoTweenAnimationSequencer sequence)
    {
        IsSequenced = true;
        _sequencer = sequence;
    }

    /// <summary>
    /// Builds a fresh Tween without playing it.
    /// </summary>
    public void PrePlaySetup()
    {
        TryInitialise();

        if (animationType == AnimationType.Animation)
        {
            // Setup is skipped when moveType is DoMoveTarget and no tweenTarget is set, because
            // MoveSetUp reads tweenTarget.position.
            if (!(moveType == MoveType.DoMoveTarget && tweenTarget == null))
                SetupTween();
        }
        else
        {
            SetupPath();
        }

        if (playAudioClip)
        {
            audioPlayerFacade = DependencyProvider.GetInstanceAsSingle<IAudioPlayerFacade>();

            if (audioClip != null)
            {
                // OnPlay and OnComplete hold one callback each, so the event hook set in SetupTween
                // is kept and called before the clip plays.
                if (playOnPlay)
                {
                    TweenCallback onPlayHook = Tween.onPlay;
                    Tween.OnPlay(() => { onPlayHook?.Invoke(); audioPlayerFacade.PlayClip(audioClip, AudioMixerType.SFX); });
                }
                else
                {
                    TweenCallback onCompleteHook = Tween.onComplete;
                    Tween.OnComplete(() => { onCompleteHook?.Invoke(); audioPlayerFacade.PlayClip(audioClip, AudioMixerType.SFX); });
                }
            }
            else
            {
                Debug.LogError("Missing clip reference", this);
            }
        }
    }

    /// <summary>
    /// Copying path.wps into a new list means the reordering below leaves the path component's own
    /// waypoints unchanged.
    /// </summary>
    public void SetupPath()
    {
        DisposeTween();

        var wayPoints = new List<Vector3>(path.wps);

        // Reverse mode, for example with waypoints [A, B, C] and the object at P: the list becomes
        // [P, A, B, C], then [C, B, A, P]. The object is placed at C and the remaining path is [B,
        // A, P], so it travels the route backwards and ends where it started.
        if (tweenTo == false)
        {
            wayPoints.Insert(0, tweenObject.position);
            wayPoints.Reverse();

            tweenObject.position = wayPoints[0];
            wayPoints.RemoveAt(0);
        }

        // Timing, ease and loops come only from the DOTweenPath, so delay, easeType, loopCount and
        // the event hooks are not applied to path tweens.
        Tween = tweenObject.DOPath(wayPoints.ToArray(), path.duration, path.pathType, path.pathMode)
            .SetEase(path.easeType)
            .SetLoops(path.loops, path.loopType);
    }

    /// <summary>
    /// Disposes any active tween, builds the DOTween call that matches tweenType, then applies the
    /// shared ease, delay, loop and callback settings.
    /// </summary>
    public void SetupTween()
    {
        DisposeTween();

        switch (tweenType)
        {
            case DOTweenAnimation.AnimationType.Move:
                MoveSetUp();
                break;
            case DOTweenAnimation.AnimationType.LocalMove:
                Tween = tweenTo ? tweenObject.DOLocalMove(tweenVector, duration, snap) : tweenObject.DOLocalMove(tweenVector, duration, snap).From();
                break;
            case DOTweenAnimation.AnimationType.Rotate:
                Tween = tweenTo ? tweenObject.DORotate(tweenVector, duration, rotateMode) : tweenObject.DORotate(tweenVector, duration, rotateMode).From();
                break;
            case DOTweenAnimation.AnimationType.LocalRotate:
                Tween = tweenTo ? tweenObject.DOLocalRotate(tweenVector, duration, rotateMode) : tweenObject.DOLocalRotate(tweenVector, duration, rotateMode).From();
                break;
            case DOTweenAnimation.AnimationType.Scale:
                Tween = tweenTo ? tweenObject.DOScale(tweenVector, duration) : tweenObject.DOScale(tweenVector, duration).From();
                break;
            case DOTweenAnimation.AnimationType.Color:
                ColorSetup();
                break;
            case DOTweenAnimation.AnimationType.Fade:
                FadeSetup();
                break;
            case DOTweenAnimation.AnimationType.PunchPosition:
                PunchPositionSetup();
                break;
            case DOTweenAnimation.AnimationType.PunchRotation:
                Tween = tweenObject.DOPunchRotation(tweenVector, duration, vibrato, tweenFloat);
                break;
            case DOTweenAnimation.AnimationType.PunchScale:
                Tween = tweenObject.DOPunchScale(tweenVector, duration, vibrato, tweenFloat);
                break;
            case DOTweenAnimation.AnimationType.ShakePosition:
                ShakePositionSetup();
                break;
            case DOTweenAnimation.AnimationType.ShakeRotation:
                Tween = tweenObject.DOShakeRotation(duration, tweenVector, vibrato, tweenFloat, optionalBool);
                break;
            case DOTweenAnimation.AnimationType.ShakeScale:
                Tween = tweenObject.DOShakeScale(duration, tweenVector, vibrato, tweenFloat, optionalBool);
                break;
            case DOTweenAnimation.AnimationType.UIWidthHeight:
                // Uses the cached _rectTransform, which is set only when tweenObject has a
                // RectTransform.
                Tween = tweenTo ? _rectTransform.DOSizeDelta(sizeDelta, duration, snap) : _rectTransform.DOSizeDelta(sizeDelta, duration, snap).From();
                break;
        }

        // Ease.INTERNAL_Custom selects customCurve, which defaults to a linear curve from 0 to 1.
        if (easeType == Ease.INTERNAL_Custom)
        {
            Tween.SetEase(customCurve);
        }
        else
        {
            Tween.SetEase(easeType);
        }

        Tween.SetDelay(delay).SetLoops(loopCount, loopType);

        // Each On* call replaces the tween's earlier callback of the same kind, which is why
        // PrePlaySetup reads onPlay and onComplete before wrapping them.
        if (isOnPlayEvent)
            Tween.OnPlay(onPlay.Invoke);

        if (isOnStartEvent)
            Tween.OnStart(onStart.Invoke);

        if (isOnUpdateEvent)
            Tween.OnUpdate(onUpdate.Invoke);

        if (isOnCompleteEvent)
            Tween.OnComplete(onComplete.Invoke);

        // Keeps the tween alive after it completes so the same reference can be paused, replayed
        // or killed later; KillTween or DisposeTween must then release it.
        Tween.SetAutoKill(false);
    }

    /// <summary>
    /// The DoMove variants act on world position. The DoAnchorPos variants act on the RectTransform
    /// anchored position, so they need a UI target.
    /// </summary>
    private void MoveSetUp()
    {
        switch (moveType)
        {
            case MoveType.DoMove:
                Tween = tweenTo ? tweenObject.DOMove(tweenVector, duration, snap) : tweenObject.DOMove(tweenVector, duration, snap).From();
                break;
            case MoveType.DoMoveTarget:
                // The target's position is read once, when the tween is built, so later movement
                // of tweenTarget is not followed until the next PlayTween.
                Tween = tweenTo ? tweenObject.DOMove(tweenTarget.position, duration, snap) : tweenObject.DOMove(tweenTarget.position, duration, snap).From();
                break;
            case MoveType.DoMoveX:
                Tween = tweenTo ? tweenObject.DOMoveX(tweenFloat, duration, snap) : tweenObject.DOMoveX(tweenFloat, duration, snap).From();
                break;
            case MoveType.DoMoveY:
                Tween = tweenTo ? tweenObject.DOMoveY(tweenFloat, duration, snap) : tweenObject.DOMoveY(tweenFloat, duration, snap).From();
                break;
            case MoveType.DoMoveZ:
                Tween = tweenTo ? tweenObject.DOMoveZ(tweenFloat, duration, snap) : tweenObject.DOMoveZ(tweenFloat, duration, snap).From();
                break;

            case MoveType.DoAnchorPos:
                Tween = tweenTo ? _rectTransform.DOAnchorPos(tweenVector, duration, snap) : _rectTransform.DOAnchorPos(tweenVector, duration, snap).From();

                break;
            case MoveType.DoAnchorPosX:
                Tween = tweenTo ? _rectTransform.DOAnchorPosX(tweenFloat, duration, snap) : _rectTransform.DOAnchorPosX(tweenFloat, duration, snap).From();
                break;
            case MoveType.DoAnchorPosY:
                Tween = tweenTo ? _rectTransform.DOAnchorPosY(tweenFloat, duration, snap) : _rectTransform.DOAnchorPosY(tweenFloat, duration, snap).From();
                break;
        }
    }

    /// <summary>
    /// Reads the components again before building, so a change of tweenObject after initialisation
    /// is picked up. An unlisted colorType throws.
    /// </summary>
    private void ColorSetup()
    {
        RefreshComponents();

        switch (colorType)
        {
            case ColorType.Renderer:
                // Reading renderer.material gives this renderer its own material instance instead
                // of the shared one.
                Tween = tweenTo ? _renderer.material.DOColor(colorValue, duration) : _renderer.material.DOColor(colorValue, duration).From();
                break;
            case ColorType.Light:
                Tween = tweenTo ? _light.DOColor(colorValue, duration) : _light.DOColor(colorValue, duration).From();
                break;
            case ColorType.SpriteRenderer:
                Tween = tweenTo ? _spriteRenderer.DOColor(colorValue, duration) : _spriteRenderer.DOColor(colorValue, duration).From();
                break;
            case ColorType.Image:
                // The casts use the Image and TMP_Text DOTween extensions; these casts only
                // compile if WELRERENImage and WELRERENText derive from those types.
                Tween = tweenTo ? ((Image)_image).DOColor(colorValue, duration) : ((Image)_image).DOColor(colorValue, duration).From();
                break;
            case ColorType.Text:
                Tween = tweenTo ? ((TMP_Text)_text).DOColor(colorValue, duration) : ((TMP_Text)_text).DOColor(colorValue, duration).From();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Uses the same component refresh as ColorSetup. FadeType.Light tweens the light's intensity
    /// rather than its alpha.
    /// </summary>
    private void FadeSetup()
    {
        RefreshComponents();

        switch (fadeType)
        {
            case FadeType.Renderer:
                Tween = tweenTo ? _renderer.material.DOFade(tweenFloat, duration) : _renderer.material.DOFade(tweenFloat, duration).From();
                break;
            case FadeType.Image:
                Tween = tweenTo ? ((Image)_image).DOFade(tweenFloat, duration) : ((Image)_image).DOFade(tweenFloat, duration).From();
                break;
            case FadeType.CanvasGroup:
                Tween = tweenTo ? _canvasGroup.DOFade(tweenFloat, duration) : _canvasGroup.DOFade(tweenFloat, duration).From();
                break;
            case FadeType.Text:
                Tween = tweenTo ? ((TMP_Text)_text).DOFade(tweenFloat, duration) : ((TMP_Text)_text).DOFade(tweenFloat, duration).From();
                break;
            case FadeType.SpriteRenderer:
                Tween = tweenTo ? _spriteRenderer.DOFade(tweenFloat, duration) : _spriteRenderer.DOFade(tweenFloat, duration).From();
                break;
            case FadeType.Light:
                Tween = tweenTo ? _light.DOIntensity(tweenFloat, duration) : _light.DOIntensity(tweenFloat, duration).From();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// DoPunchAnchorPos needs a RectTransform target; an unlisted punchPositionType throws.
    /// </summary>
    private void PunchPositionSetup()
    {
        switch (punchPositionType)
        {
            case PunchPositionType.DoPunchPosition:
                Tween = tweenObject.DOPunchPosition(tweenVector, duration, vibrato, tweenFloat, snap);
                break;
            case PunchPositionType.DoPunchAnchorPos:
                Tween = _rectTransform.DOPunchAnchorPos(tweenVector, duration, vibrato, tweenFloat, snap);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The anchor variant needs a RectTransform target; an unlisted shakePositionType throws.
    /// </summary>
    private void ShakePositionSetup()
    {
        switch (shakePositionType)
        {
            case ShakePositionType.DoShakePosition:
                Tween = tweenObject.DOShakePosition(duration, tweenVector, vibrato, tweenFloat, snap, optionalBool);
                break;
            case ShakePositionType.DoShakeSnchorPos:
                Tween = _rectTransform.DOShakeAnchorPos(duration, tweenVector, vibrato, tweenFloat, snap, optionalBool);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }


    /// <summary>
    /// Settings are read again on every call, so inspector changes take effect at the next play,
    /// and an earlier active tween is disposed first.
    /// </summary>
    public void PlayTween()
    {
        PrePlaySetup();
        Tween.Play();
    }

    /// <summary>
    /// Calling Play on a paused tween resumes it from where it stopped.
    /// </summary>
    public void ToggleTweenPause(bool isPaused)
    {
        if (isPaused)
            Tween.Pause();
        else
            Tween.Play();
    }

    /// <summary>
    /// Kills the tween but keeps the reference, so Tween stays non-null while IsActive returns
    /// false, and DisposeTween then skips it.
    /// </summary>
    public void StopTween()
    {
        Tween.Kill();
    }

    /// <summary>
    /// Clearing the reference makes DisposeTween return at its null check until a new tween is
    /// built.
    /// </summary>
    public void KillTween()
    {
        Tween.Kill();
        Tween = null;
    }

    /// <summary>
    /// Because auto-kill is turned off, this stops a non-sequenced tween from outliving its object.
    /// </summary>
    private void OnDestroy()
    {
        DisposeTween();
    }

    /// <summary>
    /// A sequenced child only notifies its sequencer and leaves the killing to it. Otherwise only a
    /// non-null, still active tween is killed.
    /// </summary>
    private void DisposeTween()
    {
        if (IsSequenced)
        {
            _sequencer.ChildTweenDestroying();
            return;
        }

        if (Tween == null) return;
        if (Tween.IsActive() == false) return;
        KillTween();
    }
}
