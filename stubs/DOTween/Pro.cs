// Stand-in for DOTween Pro (DG.Tweening): DOTweenPath and DOTweenAnimation components (fields and enums only) and DOTweenTMPAnimator.
using System.Collections.Generic;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Holds a path's settings; the game builds its tween itself with DOPath.</summary>
    public class DOTweenPath : MonoBehaviour
    {
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public PathType pathType = PathType.Linear;
        public PathMode pathMode = PathMode.Full3D;
        public List<Vector3> wps = new List<Vector3>();
    }

    /// <summary>Only its nested enums are used, by the game's own TweenAnimation component.</summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType
        {
            None,
            Move,
            LocalMove,
            Rotate,
            LocalRotate,
            Scale,
            Color,
            Fade,
            PunchPosition,
            PunchRotation,
            PunchScale,
            ShakePosition,
            ShakeRotation,
            ShakeScale,
            UIWidthHeight
        }

        public enum TargetType
        {
            Unset,
            CanvasGroup,
            Image,
            Light,
            RectTransform,
            Renderer,
            SpriteRenderer,
            Transform,
            TextMeshProUGUI
        }
    }

    /// <summary>
    /// Per-character colour, offset and scale of a TMP text. Nothing is drawn, so the values are kept
    /// here (colours are also written into textInfo.characterInfo); tweens target the text, so DOKill on
    /// it or destroying it stops them.
    /// </summary>
    public class DOTweenTMPAnimator
    {
        private readonly TMP_Text _target;
        private Color32[] _colors = new Color32[0];
        private Vector3[] _offsets = new Vector3[0];
        private float[] _scales = new float[0];

        public DOTweenTMPAnimator(TMP_Text target)
        {
            _target = target;
            Ensure(textInfo.characterCount - 1);
        }

        public TMP_TextInfo textInfo => _target.textInfo;

        public Color32 GetCharColor(int charIndex)
        {
            Ensure(charIndex);
            return _colors[charIndex];
        }

        public void SetCharColor(int charIndex, Color32 color)
        {
            Ensure(charIndex);
            _colors[charIndex] = color;
            TMP_CharacterInfo[] characters = textInfo.characterInfo;
            if (charIndex < characters.Length)
            {
                characters[charIndex].color = color;
            }
        }

        public Vector3 GetCharOffset(int charIndex)
        {
            Ensure(charIndex);
            return _offsets[charIndex];
        }

        public void SetCharOffset(int charIndex, Vector3 offset)
        {
            Ensure(charIndex);
            _offsets[charIndex] = offset;
        }

        public Tweener DOFadeChar(int charIndex, float endValue, float duration) =>
            DOTween.Make<float, float, FloatOptions>(_target, () => GetCharColor(charIndex).a / 255f, a =>
            {
                Color32 color = GetCharColor(charIndex);
                color.a = (byte)Mathf.RoundToInt(Mathf.Clamp01(a) * 255f);
                SetCharColor(charIndex, color);
            }, endValue, duration, TweenMath.LerpFloat);

        public Tweener DOOffsetChar(int charIndex, Vector3 endValue, float duration) =>
            DOTween.Make<Vector3, Vector3, VectorOptions>(_target, () => GetCharOffset(charIndex), v => SetCharOffset(charIndex, v), endValue, duration,
                TweenMath.Lerp3);

        public Tweener DOPunchCharScale(int charIndex, float punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            DOTween.Make<float, float, FloatOptions>(_target, () =>
            {
                Ensure(charIndex);
                return _scales[charIndex];
            }, s =>
            {
                Ensure(charIndex);
                _scales[charIndex] = s;
            }, 0f, duration, (start, end, t) => start + punch * TweenMath.PunchWave(t, vibrato, elasticity));

        /// <summary>Grows the per-character arrays to cover the index; new characters take the text's colour, no offset, scale 1.</summary>
        private void Ensure(int charIndex)
        {
            int size = System.Math.Max(charIndex + 1, textInfo.characterCount);
            if (size <= _colors.Length)
            {
                return;
            }
            int old = _colors.Length;
            System.Array.Resize(ref _colors, size);
            System.Array.Resize(ref _offsets, size);
            System.Array.Resize(ref _scales, size);
            for (int i = old; i < size; i++)
            {
                _colors[i] = _target.color;
                _scales[i] = 1f;
            }
        }
    }
}
