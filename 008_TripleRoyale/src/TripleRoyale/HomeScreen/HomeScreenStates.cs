/*
 * Home screen setup states, from asset preload through buttons, animations and the auto popup to
 * an initialized saga map.
 */
using Appccelerate.StateMachine;

namespace TripleRoyale.HomeScreen
{
    public enum HomeScreenStates
    {
        Idle,
        PreloadAssets,
        LoadBackgroundImage,
        InitiliaseProgressBar,
        InitiliaseButtons,
        CheckForEndOfContent,  
        StartAnimations,       
        AutoPopup,
        SagaMapInitialized
    }
}
