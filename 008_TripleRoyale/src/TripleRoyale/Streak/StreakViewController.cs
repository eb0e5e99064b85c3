/*
 * Drives the streak's on-screen feedback. SetStreakEffect lights a number of particle players in
 * one colour and tints a full-screen image toward that colour. The three Play methods jump the
 * glow animator to its increment, decrement or countdown state.
 */
using System.Collections.Generic;
using WELREREN;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace TripleRoyale.Streak
{
    public class StreakViewController : MonoBehaviour
    {
        [SerializeField] private WELRERENImage screenEffect;
        [SerializeField] private List<ParticlePlayer> _particlePlayers;
        [SerializeField] private List<Color> effectColours;
        [SerializeField] private Animator _glowAnimator;
        
        /// <summary>
        /// The state hashes are computed once and shared by every instance, so each call skips
        /// hashing the state name.
        /// </summary>
        private static readonly int CountDown = Animator.StringToHash("StreakCountDown");
        private static readonly int Increment = Animator.StringToHash("StreakIncrement");
        private static readonly int Decrement = Animator.StringToHash("StreakDecrement");
        private const float TWEEN_DURATION = 0.5f;


        public void Initialize()
        {
        }

        //Set the corresponding Streak effect based on the given streak index
        public void SetStreakEffect(int streakIndex)
        {
            for (int i = 0; i < _particlePlayers.Count; i++)
            {
                // For example, with five players and streakIndex 2, players 0 and 1 play in
                // effectColours[2] at full alpha and players 2 to 4 stop. streakIndex 0 stops them
                // all.
                if (streakIndex > i)
                {
                    _particlePlayers[i].UpdateColor(new Color(effectColours[streakIndex].r, effectColours[streakIndex].g,
                        effectColours[streakIndex].b, 1.0f));
                    _particlePlayers[i].PlayParticles();
                }
                else
                {
                    _particlePlayers[i].StopParticles();
                }
            }

            // The screen image tweens over 0.5 seconds to effectColours[streakIndex], keeping that
            // colour's own alpha. The index must be valid for the colour list.
            screenEffect.DOColor(effectColours[streakIndex], TWEEN_DURATION);
        }


        public void PlayIncrementStreakGlow()
        {
            // Zero transition time on layer 0 makes the animator switch to the state at once.
            _glowAnimator.CrossFade(Increment, 0.0f, 0);
        }

        public void PlayDecrementStreakGlow()
        {
            _glowAnimator.CrossFade(Decrement, 0.0f, 0);
        }

        public void PlayCountDownStreak()
        {
            _glowAnimator.CrossFade(CountDown, 0.0f, 0);
        }
    }
}
