/// <summary>
/// One callback that takes up to seven tracking strings, all optional.
/// </summary>
public interface IronSourceTrackerListener
{
    void OnSendAdTracking(string trackK="", string trackP = "", string trackC = "", string trackO = "",
        string trackF = "", string trackG = "", string trackS = "");
}
