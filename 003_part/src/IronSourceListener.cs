/// <summary>
/// Callbacks for SDK initialisation finishing and for each impression data record.
/// </summary>
public interface IronSourceListener
{
    void OnSDKInitialised();
    
    void OnImpressionReceived(IronSourceImpressionData obj);
}
