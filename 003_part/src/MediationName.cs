/// <summary>
/// Mediation providers. None comes first, so it is the enum's default value.
/// </summary>
public enum MediationName
{
    None,
    IronSource,
}
