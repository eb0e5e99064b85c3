namespace TripleRoyale.Sagamap
{
    /// <summary>
    /// Keys of the saga map play button's tween sequences; the name is the key passed to
    /// ButtonController.PlayTweenSequence. Not the global AnimationType {Animation, Path}.
    /// </summary>
    public enum AnimationTypes
    {
        Ripple
    }
}
