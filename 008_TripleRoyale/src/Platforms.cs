/// <summary>
/// Values returned by PSUtil.GetPlatform.
/// </summary>
public enum Platforms
{
    Android = 0
}
