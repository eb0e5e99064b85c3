/*
 * Three mixer channels whose names also build mixer group and volume parameter lookups.
 */
namespace ObsaRio.AudioManagement
{
    public enum AudioMixerType
    {
        Master,
        SFX,
        Music
    }
}
