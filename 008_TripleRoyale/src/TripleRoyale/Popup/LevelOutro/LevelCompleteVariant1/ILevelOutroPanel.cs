/*
 * Steps of a level-outro panel, which is bound to its owning popup through Initialize along with
 * untyped extra parameters. Most steps take a completion callback that defaults to null;
 * PlayOutroAnimations requires one.
 */
using System;
using System.Collections;
using TripleRoyale.Popup.LevelOutro.LevelCompletePopup;

namespace TripleRoyale.Popup.LevelOutro.LevelCompleteVariant1
{
    public interface ILevelOutroPanel
    {
        void Initialize(LevelCompletePopup.LevelCompletePopup levelCompletePopup, params object[] parameters);
        void PlayIntroAnimations(Action callBack = null);
        void UpdateProgressBar(Action callBack = null);
        /// <summary>
        /// Returns an enumerator rather than taking a callback, so the caller must step it, in
        /// Unity as a coroutine.
        /// </summary>
        IEnumerator GrantChapterCompleteRewards();
        void PlayOutroAnimations(Action outroCallback);
        void PlayPopupIn(Action callBack = null);
        void PlayPopupOut(Action callBack = null);
        /// <summary>
        /// Dispose is declared here directly, not through IDisposable, so a using statement cannot
        /// take this type.
        /// </summary>
        void Dispose();
        void OnChapterCompleteFlowComplete();
    }
}
