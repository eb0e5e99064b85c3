/// <summary>
/// Values returned by PSUtil.GetTrackingClient.
/// </summary>
public enum TrackingClients
{
    Android = 0,
    iOS = 1
}
