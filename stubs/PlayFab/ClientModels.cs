// Stand-in for PlayFab's PlayFab.ClientModels: the request and result shapes of the client calls.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// Only two of PlayFab's LoginResult members are here; the real one also carries the session
    /// ticket and more.
    /// </summary>
    public class LoginResult
    {
        public string PlayFabId;
        public bool NewlyCreated;
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string AndroidDevice;
        public string AndroidDeviceId;
        public string OS;
    }

    public class LoginWithIOSDeviceIDRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string DeviceModel;
        public string DeviceId;
        public string OS;
    }

    public class LoginWithFacebookRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string AccessToken;
    }

    public class GetPlayFabIDsFromFacebookIDsRequest
    {
        public List<string> FacebookIDs;
    }

    public class FacebookPlayFabIdPair
    {
        public string FacebookId;
        public string PlayFabId;
    }

    public class GetPlayFabIDsFromFacebookIDsResult
    {
        public List<FacebookPlayFabIdPair> Data;
    }

    public class LinkAndroidDeviceIDRequest
    {
        public string AndroidDevice;
        public string AndroidDeviceId;
        public string OS;
        public bool? ForceLink;
    }

    public class LinkAndroidDeviceIDResult { }

    public class LinkIOSDeviceIDRequest
    {
        public string DeviceModel;
        public string DeviceId;
        public string OS;
        public bool? ForceLink;
    }

    public class LinkIOSDeviceIDResult { }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
    }

    public class UpdateUserDataResult { }

    public class GetUserDataRequest
    {
        public string PlayFabId;
        public List<string> Keys;
    }

    public class UserDataRecord
    {
        public string Value;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }
}
