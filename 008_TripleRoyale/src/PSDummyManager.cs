/*
 * A sample data manager that stores one integer and finishes its sync immediately without
 * contacting a server.
 */
using Newtonsoft.Json;
using UnityEngine;

public class PSDummyManager : BaseMonoGameDataManager {
    private int _dummyInteger;

    public override void RestoreContent(JSONObject jObj, int index) {
        base.RestoreContent(jObj, index);
        int.TryParse(jObj.GetField("dint").str, out _dummyInteger);
    }

    public override JSONObject ResetContent() {
        base.ResetContent();
        return new JSONObject();
    }

    /// <summary>
    /// Calls HandleServerResponse right after the base records the sync start, so the sync finishes
    /// within this call and the login type always still matches.
    /// </summary>
    public override void SyncToServer(bool forceSync = false) {
        base.SyncToServer(forceSync);
        HandleServerResponse("");
    }

    public override JSONObject SaveContent(int index) {
        JSONObject objContent = base.SaveContent(index);
        objContent.AddField("dint", _dummyInteger);
        return objContent;
    }

    /// <summary>
    /// Reports completion to PSJobManager, since the base version only updates flags.
    /// </summary>
    public override void HandleServerResponse(string data) {
        base.HandleServerResponse(data);
        PSJobManager.RaiseManagerSyncComplete(this);
    }

    private void TriggerDummyManagerSave() {
        PSGameUtil.RequestSaveContent(this, false);
    }
}
