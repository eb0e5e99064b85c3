/// <summary>
/// Contract for a stored data blob, covering full or diff export, the last synced copy, an update
/// timestamp and restoring from JSON.
/// </summary>
public interface IBlobManager
{
    string GetBlobId();
    string GetFullData();
    string GetDiffData();
    bool IsFullSaveRequired();
    string LastSyncedBlob();
    void UpdateLastSyncedBlob(string json);
    long GetLastUpdateTimestamp();
    void SetLastUpdateTimestamp(long timestamp);
    void RestoreBlob(string json);
}
