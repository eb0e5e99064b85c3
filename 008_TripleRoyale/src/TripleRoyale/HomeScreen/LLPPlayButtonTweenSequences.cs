namespace TripleRoyale.HomeScreen
{
    /// <summary>
    /// Keys of the home play button's tween sequences; the name is the key passed to
    /// ButtonController.PlayTweenSequence.
    /// </summary>
    public enum LLPPlayButtonTweenSequences
    {
        Ripple
    }
}
