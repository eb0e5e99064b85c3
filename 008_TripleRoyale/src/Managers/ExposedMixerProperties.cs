namespace AudioExtensions
{
    /// <summary>
    /// Names of the master mixer's asset and exposed properties.
    /// </summary>
    public enum ExposedMixerProperties
    {
        Master
    }
}
