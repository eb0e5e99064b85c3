/*
 * Turns game-side purchase, progress, economy and ad placement reports into Tracking records and
 * hands each to MediationTrack.Instance.TrackCounter. The two small classes carry the caller's
 * values as strings. Each static method copies a fixed subset of those values into the record's
 * category, event and detail fields and leaves the rest unset.
 */
using UnityEngine.Scripting;

public class MediationInventoryInGame
{
    public string FinalInventoryBalance;
    public string InventoryEarned;
}
public class MediationInGameEvents
{
    public string CategoryType;
    public string EventType;
    public string ResourceType;
    public string ResourceValue;
    public string AdAction;
    public string AdPlacement;
}
public static class MediationGameMetrics
{
    public static void SendIAPCallback(
        string countryPrice,
        string dollarValue,
        MediationInventoryInGame inventoryEarnInGame)
    {
        // Purchase records use category cash and event purchase. Local price, dollar value, final
        // balance and earned amount go in details 1 to 4. inventoryEarnInGame must not be null.
        Tracking tracking = new Tracking ();
        tracking.TrackingCategory = "cash";
        tracking.TrackingEvent = "purchase";
        tracking.TrackingEventDetail1 = countryPrice;
        tracking.TrackingEventDetail2 = dollarValue;
        tracking.TrackingEventDetail3 = inventoryEarnInGame.FinalInventoryBalance;
        tracking.TrackingEventDetail4 = inventoryEarnInGame.InventoryEarned;
        tracking.TrackingEventDetail5 = "";
        MediationTrack.Instance.TrackCounter(tracking);
    }

    public static void SendProgressEventsCallback(MediationInGameEvents inGameEvents)
    {
        // Progress events send only category and event; the resource and ad fields of the same
        // object are ignored.
        Tracking tracking = new Tracking();
        tracking.TrackingCategory = inGameEvents.CategoryType;
        tracking.TrackingEvent = inGameEvents.EventType;
        MediationTrack.Instance.TrackCounter(tracking);

    }
    public static void SendEconomyEventsCallback(MediationInGameEvents inGameEvents)
    {
        // Economy events add the resource type and value as details 1 and 2.
        Tracking tracking = new Tracking ();
        tracking.TrackingCategory = inGameEvents.CategoryType;
        tracking.TrackingEvent = inGameEvents.EventType;
        tracking.TrackingEventDetail1 = inGameEvents.ResourceType;
        tracking.TrackingEventDetail2 = inGameEvents.ResourceValue;
        MediationTrack.Instance.TrackCounter(tracking);
    }
    public static void SendPlacementEventsCallback(MediationInGameEvents inGameEvents)
    {
        // Placement events add the ad action and placement as details 1 and 2.
        Tracking tracking = new Tracking ();
        tracking.TrackingCategory = inGameEvents.CategoryType;
        tracking.TrackingEvent = inGameEvents.EventType;
        tracking.TrackingEventDetail1 = inGameEvents.AdAction;
        tracking.TrackingEventDetail2 = inGameEvents.AdPlacement;
        MediationTrack.Instance.TrackCounter(tracking);
    }
}
