/*
 * Keeps the signed-in user's identity in a lazily created singleton and moves it between three
 * forms. One is the JSON saved locally: SaveContent writes it through GetUserObject, and
 * RestoreContent reads it back through LoadLocal. Another is the '^'-separated user string the
 * server returns, which LoadServerObj parses; the third is request payloads. SyncToServer posts a
 * login2 request stamped with a millisecond reqId. HandleServerResponse accepts the matching save
 * reply, merges the server ids and hashes, flags new or updated users and fires PostSync, which
 * Initialize wires to OnLoginSync. Restoring also registers a daily ping whose reply goes through
 * the same handler, and every reply ends with a save request unless it is dropped as stale.
 */
using commonInfra.Unity;
using UnityEngine;
using System;
using Facebook.Unity;
using Core;
using Data;
using ObsaRio.DependencyManagement;
using common_infra.Unity;

public class UserWrapper : BaseGameDataManager
{
    /// <summary>
    /// Hooks that run around syncs and loads. PostSync receives newUser, syncNewUser and the login
    /// type as an int, in that order, and OnLoginSync depends on that order.
    /// </summary>
    private UserAction PreSync;
    private UserAction PostSync;
    private UserAction PostLoad;

    private static UserWrapper _instance;

    /// <summary>
    /// The first access creates the instance, passing a sync duration of -1 to the base manager;
    /// the private constructor is called only here.
    /// </summary>
    public static UserWrapper Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new UserWrapper(-1);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Separates the fields of the server's user string, which LoadServerObj splits.
    /// </summary>
    public const char USER_SEPARATOR = '^';

    /// <summary>
    /// JSON keys shared by the local save (GetUserObject/LoadLocal) and the server payloads; the
    /// short keys go out exactly as written.
    /// </summary>
    public const string USER_ID = "uid";
    public const string GAME_ID = "gid";

    public const string REF_ID = "refId";
    public const string NAME = "name";
    public const string EMAIL = "email";
    public const string GENDER = "gender";
    public const string FACEBOOK_ID = "fbId";
    public const string DEVICE_ID = "deviceId";
    public const string INFO_HASH = "infoHash";
    public const string GAME_USER_INFOHASH = "gi";
    public const string XPROMO_HASH = "xh";
    public const string CREATED = "created";
    public const string CREATED_AT = "createdAt";
    public const string LAST_UPDATE = "lastUpdate";
    public const string DEVICE_HASH = "deviceHash";
    public const string ADVERTISER_ID = "advertiserId";
    public const string ADJUST_DEVICE_ID = "adjustDeviceId";
    public const string FBACCESS_TOKEN = "fbAccessToken";
    public const string CHOSEN_COUNTRY = "chosenCountry";
    public const string CHOSEN_MIN_AGE = "chosenMinAge";
    public const string CHOSEN_MAX_AGE = "chosenMaxAge";
    public const string PRIVACY_POLICY_STATE = "privacyPolicyState";
    public const string PRIVACY_VERSRION_CHECKED = "pvc";
    public const string APPLICABLE_PRIVACY_LAW = "apl";
    public const string PRIVACY_POLICY_ACCEPTED_VERSION = "ppav";

    public const string XPROMO_ID = "xpromoId";
    public const string SYNC_ID = "syncId";
    public const string TRACKING_ID = "trackingRefId";
    public const string GPS_ID = "gpsid";
    public const string FACEBOOK_BID = "fbbid";
    public const string APPLE_ID = "appleid";
    public const string GOOGLE_ID = "googleid";
    public const string LOGIN_TYPE = "lt";
    public const string CLIENT_ID = "cli";
    public const string RESTORE_OLD_PROGRESS = "rop";
    public const string FIREBASE_APP_INS_ID = "firebaseAppInstanceId";
    /// <summary>
    /// Stored in lt as decimal integer text, so these values must stay fixed for saved data and
    /// server strings to parse back to the same type.
    /// </summary>
    public enum LoginTypeEnum
    {
        LOGIN_TYPE_GUEST = 0,
        LOGIN_TYPE_FB = 1,
        LOGIN_TYPE_FB_INSTANT = 2,
        LOGIN_TYPE_APPLE = 3,
        LOGIN_TYPE_GOOGLE = 4,
        LOGIN_TYPE_PS_LOGIN = 5,
    }

    #region MemberVariables
    public static string oldRefId = "";                               // To remember old user ref id in case he logs out.
    public static string oldSyncId = "";

    /// <summary>
    /// Timestamp of the latest login2 request; a save reply carrying a different reqId is ignored.
    /// </summary>
    private long _reqId = 0;
    
    private string refId = "";
    private string name = "";
    private string email = "";
    private string gender = "";
    private string fbId = "";
    private string deviceId = "";
    private string infoHash = "";
    private string gameUserInfoHash = "";
    private string xpromoHash = "";
    private string created = "";
    private string lastUpdate = "";
    private string deviceHash = "";
    private string advertiserId = "";
    private string adjustDeviceId = "";
    private string fbAccessToken = "";
    private string oldFbId = "";
    private string chosenCountry = "";
    private string chosenMinAge = "";
    private string chosenMaxAge = "";
    private string privacyPolicyState = "";
    private string xpromoId = "";
    private string syncId = "";
    private string trackingId = "";
    private string gpsid = "";
    private string fbbid = "";
    private string appleid = "";//refers to userId
    private string googleid = "";//refers to userId
    private string lt = "";
    private string firebaseAppInstanceId = "";
    /// <summary>
    /// Set when login2 is sent; it is cleared only when the matching save reply is handled.
    /// </summary>
    public bool LoginInProgress;

    private UserWrapper(long syncDuration) : base(syncDuration)
    {

    }
  
    /// <summary>
    /// RefId reads and writes syncId, while PsId below is the property backed by the refId field,
    /// so callers of RefId get the sync id.
    /// </summary>
    public string RefId
    {
        get { return this.SyncId; }
        set { this.SyncId = value; }
    }
    
    public string PsId
    {
        get { return this.refId; }
        set { this.refId = value; }
    }

    public string SyncId
    {
        get { return this.syncId; }
        set { this.syncId = value; }
    }

    public string Name
    {
        get { return this.name; }
        set { this.name = value; }
    }

    public string Email
    {
        get { return this.email; }
        set { this.email = value; }
    }

    public string Gender
    {
        get { return this.gender; }
        set { this.gender = value; }
    }

    public string FbId
    {
        get { return this.fbId; }
        set { this.fbId = value; }
    }

    public string Fbbid
    {
        get { return this.fbbid; }
        set { this.fbbid = value; }
    }

    public string DeviceId
    {
        get { return this.deviceId; }
        set { this.deviceId = value; }
    }

    public string InfoHash
    {
        get { return this.infoHash; }
        set { this.infoHash = value; }
    }

    public string GameUserInfoHash
    {
        get { return this.gameUserInfoHash; }
        set { this.gameUserInfoHash = value; }
    }

    public string XpromoHash
    {
        get { return this.xpromoHash; }
        set { this.xpromoHash = value; }
    }

    public string Created
    {
        get { return this.created; }
        set { this.created = value; }
    }

    public string LastUpdate
    {
        get { return this.lastUpdate; }
        set { this.lastUpdate = value; }
    }

    public string DeviceHash
    {
        get { return this.deviceHash; }
        set { this.deviceHash = value; }
    }

    public string AdvertiserId
    {
        get { return this.advertiserId; }
        set { this.advertiserId = value; }
    }

    public string AdjustDeviceId
    {
        get { return this.adjustDeviceId; }
        set { this.adjustDeviceId = value; }
    }

    public string FbAccessToken
    {
        get { return this.fbAccessToken; }
        set { this.fbAccessToken = value; }
    }

    public string OldFbId
    {
        get { return this.oldFbId; }
        set { this.oldFbId = value; }
    }

    public string ChosenCountry
    {
        get { return this.chosenCountry; }
        set { this.chosenCountry = value; }
    }

    public string ChosenMinAge
    {
        get { return this.chosenMinAge; }
        set { this.chosenMinAge = value; }
    }

    public string ChosenMaxAge
    {
        get { return this.chosenMaxAge; }
        set { this.chosenMaxAge = value; }
    }

    public string PrivacyPolicyState
    {
        get { return this.privacyPolicyState; }
        set { this.privacyPolicyState = value; }
    }
    
    public string XpromoId
    {
        get { return this.xpromoId; }
        set { this.xpromoId = value; }
    }
    /// <summary>
    /// Generates an id on first read when none was loaded, so reading this never returns an empty
    /// string.
    /// </summary>
    public string TrackingId
    {
        get
        {
            if (string.IsNullOrEmpty(this.trackingId))
            {
                GenerateTrackingRefId();
            }
            return this.trackingId;
        }
        set { this.trackingId = value; }
    }
    
    public string Gpsid
    {
        get { return this.gpsid; }
        set { this.gpsid = value; }
    }
    
    public string FbbId
    {
        get { return this.fbbid; }
        set { this.fbbid = value; }
    }
    
    public string Appleid
    {
        get { return this.appleid; }
        set { this.appleid = value; }
    }
    
    public string Googleid
    {
        get { return this.googleid; }
        set { this.googleid = value; }
    }

    /// <summary>
    /// An empty lt means guest; otherwise lt must be integer text, e.g. "3" gives LOGIN_TYPE_APPLE.
    /// The setter writes LOGIN_TYPE_GOOGLE back as "4", and int.Parse throws on non-numeric text.
    /// </summary>
    public LoginTypeEnum LoginType
    {
        get
        {
            if (!string.IsNullOrEmpty(lt))
            {
                return (LoginTypeEnum) (int.Parse(lt));
            }
            return LoginTypeEnum.LOGIN_TYPE_GUEST;
        }
        set { this.lt = ((int) value) + ""; }
    }

    /// <summary>
    /// Picks the provider id for the current login type: Facebook maps to fbbid, not fbId. Guest,
    /// Facebook instant and PS login yield an empty string.
    /// </summary>
    private string uid
    {
        get
        {
            switch (LoginType)
            {
                case LoginTypeEnum.LOGIN_TYPE_APPLE:
                    return appleid;
                case LoginTypeEnum.LOGIN_TYPE_FB:
                    return fbbid;
                case LoginTypeEnum.LOGIN_TYPE_GOOGLE:
                    return googleid;
                default:
                    return "";
            }
        }
    }

    public string UserId
    {
        get { return uid; }
    }

    /// <summary>
    /// Setting this requests a save, so the new id is persisted without waiting for another change.
    /// </summary>
    public string FirebaseAppInstanceId
    {
        get
        {
            return firebaseAppInstanceId;
        }
        set
        {
            this.firebaseAppInstanceId = value;
            PSGameUtil.RequestSaveContent(this, false);
        }
    }

    #endregion

    /// <summary>
    /// Builds the full user record for both local saves and server requests, adding to the given
    /// object or to a new one. As a side effect, missing advertiser and device ids are fetched and
    /// cached on the instance. The created value is written under both CREATED and CREATED_AT.
    /// </summary>
    public JSONObject GetUserObject(JSONObject jObj = null)
    {
        if (jObj == null)
        {
            jObj = new JSONObject();
        }

        jObj.AddField(REF_ID, this.refId);
        jObj.AddField(NAME, this.name);
        jObj.AddField(EMAIL, this.email);
        jObj.AddField(GENDER, this.gender);
        jObj.AddField(FACEBOOK_ID, this.fbId);
        jObj.AddField(INFO_HASH, this.infoHash);
        jObj.AddField(GAME_USER_INFOHASH, this.gameUserInfoHash);
        jObj.AddField(CREATED, this.created);
        jObj.AddField(CREATED_AT, this.created);
        jObj.AddField(LAST_UPDATE, this.lastUpdate);
        jObj.AddField(DEVICE_HASH, this.deviceHash);
        if (this.advertiserId == "")
        {
            this.advertiserId = PSUtil.GetAdvertiserId();
        }
        jObj.AddField(ADVERTISER_ID, this.advertiserId);
        jObj.AddField(ADJUST_DEVICE_ID, this.adjustDeviceId);
        jObj.AddField(GAME_ID, "26");
        jObj.AddField(FBACCESS_TOKEN, fbAccessToken != null ? fbAccessToken : "");
        jObj.AddField(FACEBOOK_BID, this.fbbid);
        jObj.AddField(APPLE_ID, this.appleid);
        jObj.AddField(GOOGLE_ID, this.googleid);
        jObj.AddField(LOGIN_TYPE, lt);

        jObj.AddField(USER_ID, uid);
        
        // Falls back to a fixed placeholder when the platform returns no device id, so later calls
        // don't query it again.
        if (this.deviceId == "")
        {
            this.deviceId = PSUtil.GetDeviceId();

            if (this.deviceId == "")
            {
                this.deviceId = "unityexplorer";
            }
        }

        jObj.AddField(DEVICE_ID, "");
        jObj.AddField(CHOSEN_COUNTRY, chosenCountry);
        jObj.AddField(CHOSEN_MIN_AGE, chosenMinAge);
        jObj.AddField(CHOSEN_MAX_AGE, chosenMaxAge);
        jObj.AddField(RESTORE_OLD_PROGRESS, false.ToString());

        jObj.AddField(XPROMO_ID, this.xpromoId);
        jObj.AddField(SYNC_ID, this.syncId);
        jObj.AddField(TRACKING_ID, this.trackingId);
        jObj.AddField(GPS_ID, this.gpsid);
        jObj.AddField(XPROMO_HASH, this.xpromoHash);
        jObj.AddField(CLIENT_ID, PSUtil.GetTrackingClient().ToString());
        jObj.AddField(FIREBASE_APP_INS_ID, this.firebaseAppInstanceId);
        return jObj;
    }

    /// <summary>
    /// Sends the full user record plus the old and new sync ids as an updateSyncId request; the
    /// instance's own syncId is not changed here.
    /// </summary>
    public void syncToServerUpdateIds(string oldSyncId, string newSyncId)
    {
        var jd = GetUserObject();
        jd.AddField("oldSyncId", oldSyncId);
        jd.AddField("newSyncId", newSyncId);
        ConnectionWrapper.Conn.SendRequest("https://staging.studio.example/id/login", "updateSyncId", "user", jd, true, true);
    }

    /// <summary>
    /// Restores the record written by GetUserObject. The first group of keys is read without
    /// HasField checks, so the object must contain them. Later keys are optional: when absent they
    /// keep their current values, except where a fallback is assigned.
    /// </summary>
    public void LoadLocal(JSONObject jObj)
    {
        this.PsId = jObj.GetField(REF_ID).str;
        this.Name = jObj.GetField(NAME).str;
        this.Email = jObj.GetField(EMAIL).str;
        this.Gender = jObj.GetField(GENDER).str;
        this.FbId = jObj.GetField(FACEBOOK_ID).str;
        this.Created = jObj.GetField(CREATED).str;
        this.AdvertiserId = jObj.GetField(ADVERTISER_ID).str;
        // An empty saved advertiser id is fetched again from the platform.
        if (this.AdvertiserId == "")
        {
            this.AdvertiserId = PSUtil.GetAdvertiserId();
        }
        this.InfoHash = jObj.GetField(INFO_HASH).str;
        this.DeviceHash = jObj.GetField(DEVICE_HASH).str;

        if (jObj.HasField(GAME_USER_INFOHASH))
        {
            gameUserInfoHash = jObj.GetField(GAME_USER_INFOHASH).str;
        }
        else
        {
            gameUserInfoHash = "";
        }

        if (jObj.HasField(XPROMO_HASH))
        {
            xpromoHash = jObj.GetField(XPROMO_HASH).str;
        }

        if (jObj.HasField(DEVICE_ID))
        {
            deviceId = jObj.GetField(DEVICE_ID).str;
        }
        else
        {
            // When deviceId is absent, the curDevice key is read instead.
            deviceId = jObj.GetField("curDevice").str;
        }
        AdjustDeviceId = jObj.GetField(ADJUST_DEVICE_ID).str;
        if(string.IsNullOrEmpty(AdjustDeviceId))
        {
            AdjustDeviceId = com.adjust.sdk.Adjust.getAdid();
        }
        // A token already set in memory, e.g. by UpdateUserInformationPostFbLogin, wins over the
        // saved one.
        if (string.IsNullOrEmpty(FbAccessToken))
        {
            FbAccessToken = jObj.GetField(FBACCESS_TOKEN).str;
        }

        if (jObj.HasField(CHOSEN_COUNTRY))
        {
            chosenCountry = jObj.GetField(CHOSEN_COUNTRY).str;
        }
        if (jObj.HasField(CHOSEN_MIN_AGE))
        {
            chosenMinAge = jObj.GetField(CHOSEN_MIN_AGE).str;
        }
        if (jObj.HasField(CHOSEN_MAX_AGE))
        {
            chosenMaxAge = jObj.GetField(CHOSEN_MAX_AGE).str;
        }
        if (jObj.HasField(PRIVACY_POLICY_STATE))
        {
            privacyPolicyState = jObj.GetField(PRIVACY_POLICY_STATE).str;
        }
        
        // Missing xpromoId, syncId and trackingId each default to refId, so a save holding only
        // refId restores that same value into all three.
        if (jObj.HasField(XPROMO_ID))
        {
            xpromoId = jObj.GetField(XPROMO_ID).str;
        }
        else
        {
            xpromoId = refId;
        }
        if (jObj.HasField(SYNC_ID))
        {
            syncId = jObj.GetField(SYNC_ID).str;
        }
        else
        {
            syncId = refId;
        }

        if (jObj.HasField(LAST_UPDATE))
        {
            lastUpdate = jObj.GetField(LAST_UPDATE).str;
        }

        if (jObj.HasField(TRACKING_ID))
        {
            trackingId = jObj.GetField(TRACKING_ID).str;
        }
        else
        {
            trackingId = refId;
        }
        // A missing gpsid copies trackingId, which is why trackingId has to be resolved just
        // above.
        if (jObj.HasField(GPS_ID))
        {
            gpsid = jObj.GetField(GPS_ID).str;
        }
        else
        {
            gpsid = trackingId;
        }
        if (jObj.HasField(FACEBOOK_BID))
        {
            fbbid = jObj.GetField(FACEBOOK_BID).str;
        }
        if (jObj.HasField(APPLE_ID))
        {
            appleid = jObj.GetField(APPLE_ID).str;
        }
        if (jObj.HasField(GOOGLE_ID))
        {
            googleid = jObj.GetField(GOOGLE_ID).str;
        }
        if (jObj.HasField(LOGIN_TYPE))
        {
            lt = jObj.GetField(LOGIN_TYPE).str;
        }

        if (jObj.HasField(FIREBASE_APP_INS_ID))
        {
            firebaseAppInstanceId = jObj.GetField(FIREBASE_APP_INS_ID).str;
        }
        
        Debug.Log("<color=red>IDRevamp - IDs loaded - PSID: " + this.refId + " SyncID: " + this.syncId + " XpromoID: " + this.xpromoId +
                  " TrackingRefId: " + this.trackingId + " GPSID: " + this.gpsid + "</color>");
    }

    /// <summary>
    /// Parses the server's user string. It needs at least 12 '^' fields with a non-empty refId (0)
    /// and syncId (4), otherwise nothing changes. The positions used are 1 created, 2 lastUpdate, 5
    /// provider id, 6 login type, 7 email, 9 name and 11 gender; 3, 8 and 10 are skipped. Example:
    /// "r^c^u^x^s^p^1^e^y^n^z^g" sets refId r, syncId s and lt "1", so p goes to fbbid.
    /// </summary>
    private void LoadServerObj(string data)
    {
        string[] objArr = data.Split(USER_SEPARATOR);
        
        if (objArr.Length >= 12)
        {
            if (string.IsNullOrEmpty(objArr[0]) || string.IsNullOrEmpty(objArr[4]))
            {
                return;
            }
                    
            refId = objArr[0];
            created = objArr[1];
            lastUpdate = objArr[2];
            syncId = objArr[4];
            // lt is assigned before the provider id is routed, so field 5 goes to the id of the
            // new login type; for guest and the other types it is dropped.
            lt = objArr[6];
            if (!string.IsNullOrEmpty(objArr[5]))
            {
                if (LoginType == LoginTypeEnum.LOGIN_TYPE_FB)
                {
                    fbbid = objArr[5];
                }

                else if (LoginType == LoginTypeEnum.LOGIN_TYPE_APPLE)
                {
                    appleid = objArr[5];
                }
                else if (LoginType == LoginTypeEnum.LOGIN_TYPE_GOOGLE)
                {
                    googleid = objArr[5];
                }
            }

            email = objArr[7];
            name = objArr[9];
            gender = objArr[11];
        }
    }

    /// <summary>
    /// Writes a smaller identity subset into the given object, which must not be null. It includes
    /// all six keys that DoesRequestContainUserInfo tests for.
    /// </summary>
    public JSONObject GetUserInfo(JSONObject jObj)
    {
        jObj.AddField(REF_ID, this.refId);
        jObj.AddField(NAME, this.name);
        jObj.AddField(EMAIL, this.email);
        jObj.AddField(CREATED_AT, this.created);
        jObj.AddField(GENDER, this.gender);
        jObj.AddField(INFO_HASH, this.infoHash);
        jObj.AddField(GAME_ID, "26");
        jObj.AddField(TRACKING_ID, this.trackingId);
        jObj.AddField(GAME_USER_INFOHASH, this.gameUserInfoHash);
        jObj.AddField(CLIENT_ID, PSUtil.GetTrackingClient().ToString());
        jObj.AddField(SYNC_ID, this.syncId);
        jObj.AddField(DEVICE_ID, deviceId);
        return jObj;
    }

    #region DataChangeDelegatesIImplement
    /// <summary>
    /// The base restore runs first. Then the saved record is loaded, or, when nothing is saved,
    /// only a tracking id is generated. The day-change listener is registered on every restore.
    /// </summary>
    public override void RestoreContent(JSONObject jobj, int index)
    {

        base.RestoreContent(jobj, index);
        if (!PSUtil.IsJsonObjectNull(jobj))
        {
            LoadLocal(jobj);
        }
        else
        {
            GenerateTrackingRefId();
        }
        RegisterForDayChange();

        if (PostLoad != null)
        {
            PostLoad();
        }
    }

    /// <summary>
    /// Clears profile fields only; syncId, trackingId, fbbid, lt and the hashes keep their values.
    /// Returns a new empty object rather than the base result.
    /// </summary>
    public override JSONObject ResetContent()
    {
        JSONObject sObj = new JSONObject();
        ResetUser();
        base.ResetContent();
        return sObj;
    }

    /// <summary>
    /// The base save data is extended with the full user record, so LoadLocal later reads these
    /// same keys.
    /// </summary>
    public override JSONObject SaveContent(int index)
    {
        Debug.Log("<color=red>IDRevamp - IDs loaded - PSID: " + this.refId + " SyncID: " + this.syncId + " XpromoID: " + this.xpromoId +
                  " TrackingRefId: " + this.trackingId + " GPSID: " + this.gpsid + "</color>");
            
        JSONObject jObj = base.SaveContent(index);
        return GetUserObject(jObj);
    }

    /// <summary>
    /// Sends the login2 request. PreSync runs first, then a tracking id is ensured and install
    /// tracking fires. The base sync runs before the request is built.
    /// </summary>
    public override void SyncToServer(bool forceSync = false)
    {
        if (PreSync != null)
        {
            PreSync();
        }
        if (string.IsNullOrEmpty(trackingId)) //generate tracking id if it is still not existing.
        {
            GenerateTrackingRefId();
        }
        FireLaunchInstallTracking();
        base.SyncToServer();
        JSONObject jObj = GetUserObject();

        jObj.AddField(RESTORE_OLD_PROGRESS, false.ToString());
        JSONObject d = new JSONObject();
        d.AddField("d", jObj);
        d.AddField("c", "user");
        d.AddField("a", "login2");
        // The millisecond timestamp becomes the request id. If syncs go out at 1000 and 1500,
        // _reqId is 1500 and a save reply carrying 1000 is dropped in HandleServerResponse.
        _reqId = PSUtil.GetCurrentLocalTimestampInMs();
        jObj.AddField("reqId", _reqId + "");
        this.LoginInProgress = true;
        ConnectionWrapper.Conn.SendRequest("https://staging.studio.example/id/login", d, true, true);
        Debug.Log("IDRevamp - synctoserver: reqId " + _reqId);
        
    }

    private delegate void UserAction(params object[] args);
    public override void HandleServerResponse(string data)
    {
        // Dispatches on the reply's action "a", with the payload in "d". Every reply except a
        // dropped stale save ends with a save request, unknown actions included.
        JSONObject query = new JSONObject(data);
        string action = query.GetField("a").str;
        bool newUser = false;
        bool syncNewUser = false;
        JSONObject jData = query.GetField("d");
        switch (action)
        {
            case "save":
                // A reply without reqId is accepted. An unparsable reqId leaves 0, which only
                // matches before any sync.
                if (jData.HasField("reqId"))
                {
                    long reqId;
                    long.TryParse(jData.GetField("reqId").str, out reqId);
                    if (reqId != this._reqId)
                    {
                        return;
                    }
                }
                
                if (PreSync != null)
                {
                    PreSync();
                }

                base.HandleServerResponse(data);
                Debug.Log("<color=red>IDRevamp - respHandler: " + data + "</color>");
                // INITIAL_DATA is set on the first handled save reply and is never cleared here.
                if (!PlayerPrefs.HasKey("INITIAL_DATA"))
                {
                    PlayerPrefs.SetInt("INITIAL_DATA", 1);
                }
                this.xpromoId = jData.GetField("xid").str;
                this.gpsid = jData.GetField(GPS_ID).str;
                string serverObj = jData.GetField("user").str;
                
                // When additionalInfoHash is non-empty, the additionalUser string is parsed over
                // the primary one and syncNewUser is set. Its hashes (agi, additionalInfoHash)
                // then replace the usual ones.
                LoadServerObj(serverObj);
                if (jData.GetField("additionalInfoHash").str != "")
                {
                    string serverObj2 = jData.GetField("additionalUser").str;
                    LoadServerObj(serverObj2);
                    syncNewUser = true;
                }

                if (syncNewUser)
                {
                    gameUserInfoHash = jData.GetField("agi").str;
                    infoHash = jData.GetField("additionalInfoHash").str;
                }
                else
                {
                    gameUserInfoHash = jData.GetField(GAME_USER_INFOHASH).str;
                    infoHash = jData.GetField(INFO_HASH).str;
                }
                xpromoHash = jData.GetField(XPROMO_HASH).str;

                // Equal created and lastUpdate strings from the server mark a user who has just
                // been created.
                if (this.created == lastUpdate)
                {
                    newUser = true;
                }

                this.LoginInProgress = false;
                // The argument order must stay newUser, syncNewUser, login type, because
                // OnLoginSync unboxes the first two as bool.
                PostSync?.Invoke(newUser, syncNewUser, (int) LoginType);
                
                PSJobManager.RaiseManagerSyncComplete(this);
                break;
            // The daily ping reply updates only the fields it carries; LoadServerObj ignores a
            // user string with fewer than 12 fields.
            case "dailyPing2":
                if (jData.HasField("user"))
                {
                    LoadServerObj(jData.GetField("user").str);
                }
                if (jData.HasField("adjId"))
                {
                    adjustDeviceId = jData.GetField("adjId").str;
                }

                if (jData.HasField(GAME_USER_INFOHASH))
                {
                    gameUserInfoHash = jData.GetField(GAME_USER_INFOHASH).str;
                }

                if (jData.HasField(XPROMO_HASH))
                {
                    xpromoHash = jData.GetField(XPROMO_HASH).str;
                }
                
                break;
            case "privacy":
                PSPrivacyHelper.Instance.HandleResponse(jData);
                break;
        }
        
        PSGameUtil.RequestSaveContent(this);
    }
    #endregion

    #region LocalMethods
    private void RegisterForDayChange()
    {
        PrireBexEvents.RegisterForDayChange(SendDailyActivityEvent);
    }

    /// <summary>
    /// daysLapsed is not used. Each day change sends the full user record with v set to 2 as
    /// dailyPing2, and its reply is merged in HandleServerResponse.
    /// </summary>
    private void SendDailyActivityEvent(int daysLapsed)
    {
        JSONObject JSVersionArm = GetUserObject();
        JSVersionArm.AddField("v", "2");
        ConnectionWrapper.Conn.SendRequest("https://staging.studio.example/id/login", "dailyPing2", "user", JSVersionArm, true, true);
    }

    public void ResetUser()
    {
        refId = "";
        name = "";
        email = "";
        gender = "";
        fbId = "";
        created = "";
        deviceHash = "";
        appleid = "";
        googleid = "";
    }

    public void UpdateCountry(string country)
    {
        this.chosenCountry = country;
    }

    public void UpdateAgeRange(string minAge,string maxAge)
    {
        this.chosenMinAge = minAge;
        this.chosenMaxAge = maxAge;
    }

    /// <summary>
    /// Keeps an existing id; otherwise builds two Base62 segments from random integers and joins
    /// them with a hyphen.
    /// </summary>
    private void GenerateTrackingRefId()
    {
        if (!string.IsNullOrEmpty(trackingId)) return;
        trackingId = Base62.ToBase62(PSUtil.GetRandomIntInRange(0,916132831)) + "-" +
                     Base62.ToBase62(PSUtil.GetRandomIntInRange(0,14776335));
    }

    /// <summary>
    /// Compares against SyncId, not the refId field.
    /// </summary>
    public bool IsCurrentUser(string refid)
    {
        if (this.SyncId == refid)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Equivalent to FB.IsLoggedIn || FbId not empty: a stored FbId counts as logged in even
    /// without an SDK session.
    /// </summary>
    public bool IsFbLoggedIn()
    {
        if (!FB.IsLoggedIn && !string.IsNullOrEmpty(FbId))
        {
            return true;
        }
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// Keeps the previous FbId in OldFbId and switches LoginType to Facebook, so uid afterwards
    /// resolves to fbbid.
    /// </summary>
    public void UpdateUserInformationPostFbLogin(string fbId, string accessToken)
    {
        this.OldFbId = this.FbId;
        this.FbId = fbId;
        this.FbAccessToken = accessToken;
        LoginType = LoginTypeEnum.LOGIN_TYPE_FB;
    }
    /// <summary>
    /// True for the login endpoint that SyncToServer uses; otherwise true when the object has the
    /// six identity keys GetUserInfo writes.
    /// </summary>
    public bool DoesRequestContainUserInfo(string url, JSONObject jObj)
    {
        if (url == "https://staging.studio.example/id/login")
        {
            return true;
        }
        string[] userFields = {REF_ID, EMAIL, CREATED_AT, GAME_ID, TRACKING_ID, GAME_USER_INFOHASH};
        return jObj.HasFields(userFields);
    }
    
    /// <summary>
    /// Runs on every SyncToServer: a native install-referrer bridge call, plus a device counter
    /// with OS, screen size, country, model and unique device id.
    /// </summary>
    private void FireLaunchInstallTracking()
    {
        NativeCallbackHandler.FireBridgeCall("in.obsario.common.InstallReferrer", "sendInstallTimeStampTracking", true);
        
        Track.TrackCounter("device", SystemInfo.operatingSystem, Screen.width + "", Screen.height + "",
            PSUtil.GetCountry(), SystemInfo.deviceModel, SystemInfo.deviceUniqueIdentifier, "", "", "");
    }

    #endregion
    
    /// <summary>
    /// OnLoginSync is subscribed before base initialization. Each call adds another subscription,
    /// so calling Initialize twice would run the handler twice per sync.
    /// </summary>
    public override void Initialize()
    {
        this.PostSync += OnLoginSync;

        base.Initialize();
    }

    /// <summary>
    /// Any non-empty SyncId counts, including guests.
    /// </summary>
    public bool IsUserLoggedIn()
    {
        return !string.IsNullOrEmpty(SyncId);
    }
    
    /// <summary>
    /// Crash-reporting, Firebase and user-tracking calls are queued to the main thread through
    /// PSThreadDispatcher. The quests manager is initialized on every login sync, and both the
    /// create and update handlers run when both flags are set.
    /// </summary>
    private void OnLoginSync(params object[] args)
    {
        bool newUser = (bool) args[0];
        bool userUpdate = (bool) args[1];

        PSThreadDispatcher.RunOnMainThread(() =>
        {
            FirebaseCrashlyticsManager.SetUserId();
            Firebase.FirebaseManager.Instance.FetchFirebaseAppInstanceId();
            SentryManager.TrackUser();
        });
        
        // The Adjust event fires when either flag is set, once per qualifying sync.
        if (newUser || userUpdate)
        {
            AdjustGame.AdjustGameUtils.FireAdjustEvent("tbbaao", "custom_install_event");
        }
 
        DependencyProvider.GetInstanceAsSingle<SytezoQuestsManager>().Initialize();
        if (newUser)
        {
            Game.Instance.HandleUserCreate();
        }

        if (userUpdate)
        {
            Game.Instance.HandleUserUpdate();
        }
    }
}
