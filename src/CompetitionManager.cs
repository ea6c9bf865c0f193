/*
 * Keeps the player's campaign stars in step with PlayFab player statistics, one statistic per
 * star, and stores an email that doubles as the display name. Register turns the feature on and
 * records the email locally, then Login signs in using the device identifier as a custom id. For a
 * new account or the first login of a session, OnLogin pushes the local email, name and achieved
 * stars up. Otherwise it pulls the server's statistics and user data, and
 * OnReceivePlayerStatistics reconciles them. Each Competition compares its star's local state with
 * NetworkState, the value the server is believed to hold, and only differences are sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class CompetitionManager
{
    public const string TITLE_ID = "YOUR_PLAYFAB_TITLE_ID";
    private static List<Competition> _competitions;

    public static string Email { get { return PlayerPrefs.GetString("UserEmail", string.Empty); } }
    public static string DisplayName { get { return PlayerPrefs.GetString("DisplayName", string.Empty); } }
    public static string PlayFabId { get; private set; }

    public static bool IsLoggedIn { get { return PlayFabClientAPI.IsClientLoggedIn(); } }
    public static bool IsFirstLogin { get; private set; }
    /// <summary>
    /// Built lazily on first access from the first campaign's stars, and never rebuilt afterwards.
    /// </summary>
    public static List<Competition> Competitions { get { if (_competitions == null) RefreshCompetitions(); return _competitions; } }

    public static bool IsEnabled
    {
        get { return PlayerPrefs.GetInt("CompetitionEnabled", 0) == 1; }
        // Only Register sets this, so UpdateEmail does nothing until the player has registered.
        private set { PlayerPrefs.SetInt("CompetitionEnabled", value ? 1 : 0); }
    }
    public static event Action<bool> LoginEvent;
    public static event Action<string> EmailUpdated;
    public static event Action<string> DisplayNameUpdated;

    public static void Register(string email, Action<LoginResult> resultCallback = null, Action<PlayFabError> errorCallback = null)
    {
        IsEnabled = true;
        IsFirstLogin = true;

        // Both calls pass false, so the values are only stored locally here. OnLogin pushes them
        // because IsFirstLogin is now true.
        SetDisplayName(email, false);
        SetEmail(email, false);

        Login(resultCallback, errorCallback);
    }

    public static void Login(Action<LoginResult> resultCallback = null, Action<PlayFabError> errorCallback = null)
    {
        // CreateAccount makes the first login from a device create its account, so the device
        // identifier, not the email, identifies the player.
        var request = new LoginWithCustomIDRequest()
            {
                TitleId = TITLE_ID,
                CreateAccount = true,
                CustomId = SystemInfo.deviceUniqueIdentifier
            };

        PlayFabClientAPI.LoginWithCustomID(request,
            result =>
            {
                // The caller's callback runs before OnLogin, so PlayFabId and the first-login sync
                // are not yet in place when it is called.
                if (resultCallback != null) resultCallback(result);
                OnLogin(result);
            },
            error =>
            {
                if (errorCallback != null) errorCallback(error);
                OnLoginError(error);
            },
            null);
    }

    public static void UpdateEmail(string email)
    {
        // This check is case-sensitive while SetEmail ignores case, so an email that changes only
        // in case passes here and then stops in SetEmail.
        if (!IsEnabled || Email == email)
            return;

        // If the login started here fails, the email update is dropped.
        if (!IsLoggedIn)
        {
            // When logged out, the email is applied once the login has succeeded.
            Login(result => UpdateEmail(email));
            return;
        }

        SetEmail(email, true);
        SetDisplayName(email, true);
    }

    public static void CheckAndUpdateCompetitions()
    {
        var changed = new List<Competition>();
        foreach (Competition competition in Competitions)
        {
            // Only local achievements are uploaded. A star the server holds but the device lacks
            // is handled by OnReceivePlayerStatistics.
            if (!competition.HasChanges || !competition.IsAchived) continue;
            // NetworkState is set before the request is sent; UpdateCompetitions clears it again
            // when nothing is sent or the upload fails.
            competition.NetworkState = true;
            changed.Add(competition);
        }

        if (changed.Count == 0) return;
        UpdateCompetitions(changed);
    }

    public static Competition GetCompetition(string name) { return Competitions.FirstOrDefault(c => c.Name == name); }

    public static bool IsValidEmail(string email)
    {
        // IsMatch alone would accept a valid address anywhere in the text. Removing every match
        // and requiring nothing to remain makes the whole string consist of matches, so any
        // leading or trailing extra text fails.
        if (Regex.IsMatch(email, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*") &&
            Regex.Replace(email, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", string.Empty).Length == 0)
        {
            return true;
        }

        return false;
    }

    private static void SetEmail(string email, bool updatePlayfab = true)
    {
        // The comparison ignores case, so an email differing only in case is neither stored nor
        // sent, and EmailUpdated is not raised.
        if (string.Compare(Email, email, StringComparison.OrdinalIgnoreCase) == 0) return;
        PlayerPrefs.SetString("UserEmail", email);

        if (updatePlayfab) SetPlayfabEmail(email);
        if (EmailUpdated != null) EmailUpdated(email);
    }

    private static void SetDisplayName(string name, bool updatePlayfab = true)
    {
        // LimitName
        if (!String.IsNullOrEmpty(name) && name.Length > 25)
        {
            // Names over 25 characters become the first 24 plus "+", so a 30-character email is
            // stored as 25 characters.
            name = name.Substring(0, 24) + "+";
            
        }

        if (string.Compare(DisplayName, name, StringComparison.OrdinalIgnoreCase) == 0) return;
        PlayerPrefs.SetString("DisplayName", name);

        if (updatePlayfab) SetPlayfabDisplayName(name);
        if (DisplayNameUpdated != null) DisplayNameUpdated(name);
    }

    private static void SetPlayfabEmail(string email)
    {
        var data = new Dictionary<string, string>();
        // Stored under the user data key "email", which OnGetUserData reads back on later logins.
        data.Add("email", email);

        var request = new UpdateUserDataRequest() {Data = data};
        PlayFabClientAPI.UpdateUserData(request, OnUserDataUpdated, OnError,null);
    }

    private static void SetPlayfabDisplayName(string name)
    {
        var request = new UpdateUserTitleDisplayNameRequest() { DisplayName = name };
        PlayFabClientAPI.UpdateUserTitleDisplayName(request, OnDisplayNameUpdated, OnError,null);
    }

    private static void OnUserDataUpdated(UpdateUserDataResult result)
    {
    }

    private static void RequestCompetitions()
    {
        var statistics = new List<string>();
        // Asks for the statistic named after each competition. Statistics the server has never
        // received are absent from the reply.
        foreach (Competition comp in Competitions)
            statistics.Add(comp.Name);

        var request = new GetPlayerStatisticsRequest() { StatisticNames = statistics };
        PlayFabClientAPI.GetPlayerStatistics(request, OnReceivePlayerStatistics, OnError,null);
    }

    private static void UpdateCompetitions(List<Competition> competitions)
    {
        if (!IsLoggedIn)
        {
            Debug.LogWarning("Unable to update competitions when not logged in.");
            foreach (Competition comp in competitions)
                comp.NetworkState = false;
            return;
        }

        var statistics = new List<StatisticUpdate>();
        foreach (Competition comp in competitions)
        {
            // Sends 1 for an achieved star and 0 otherwise, which OnReceivePlayerStatistics reads
            // back as value > 0.
            var statistic = new StatisticUpdate()
            {
                StatisticName = comp.Name,
                Value = comp.IsAchived ? 1 : 0
            };

            statistics.Add(statistic);
        }

        var request = new UpdatePlayerStatisticsRequest() { Statistics = statistics };
        PlayFabClientAPI.UpdatePlayerStatistics(request, OnUpdatePlayerStatistics, error =>
        {
            // Resetting NetworkState on failure makes HasChanges true again, so the next
            // CheckAndUpdateCompetitions or login retries the upload.
            foreach (Competition comp in competitions)
                comp.NetworkState = false;
            OnError(error);
        }, null);
    }


    private static void RefreshCompetitions()
    {
        // First throws when there are no campaigns, and stars in later campaigns get no
        // competition.
        Campaign campaign = Game.Campaigns.First();
        _competitions = new List<Competition>();

        foreach (CampaignNode node in campaign.Nodes)
            foreach (CampaignNode.Star star in node.Stars)
                _competitions.Add(new Competition(star));
    }

    private static void OnLogin(LoginResult result)
    {
        PlayFabId = result.PlayFabId;

        // IsFirstLogin is kept only in memory, so after a restart only a newly created account
        // takes this branch.
        if (result.NewlyCreated || IsFirstLogin)
        {
            // Local values win here: they are pushed to the server rather than read from it.
            SetPlayfabEmail(Email);
            SetPlayfabDisplayName(DisplayName);
            CheckAndUpdateCompetitions();
            IsFirstLogin = false;
        }
        else
        {
            RequestCompetitions();
            GetPlayfabUserData();
        }

        if (LoginEvent != null) LoginEvent(true);
    }

    private static void GetPlayfabUserData()
    {
        var request = new GetUserDataRequest() { PlayFabId = PlayFabId };
        PlayFabClientAPI.GetUserData(request, OnGetUserData, OnError, null);
    }

    private static void OnLoginError(PlayFabError error)
    {
        Debug.LogError(error.GenerateErrorReport());
        if (LoginEvent != null) LoginEvent(false);
    }


    private static void OnDisplayNameUpdated(UpdateUserTitleDisplayNameResult result)
    {
        // Stores the name the server reports without sending it back.
        SetDisplayName(result.DisplayName, false);
    }


    private static void OnGetUserData(GetUserDataResult result)
    {
        foreach (KeyValuePair<string, UserDataRecord> item in result.Data)
        {
            if (item.Key == "email")
            {
                // The server's email replaces the local one and also becomes the display name.
                // Passing true resends it only when it differs from the stored value, ignoring
                // case.
                SetEmail(item.Value.Value, true);
                SetDisplayName(item.Value.Value, true);
                break;
            }
        }
    }


    private static void OnReceivePlayerStatistics(GetPlayerStatisticsResult result)
    {
        var competitions = new List<Competition>();
        foreach (StatisticValue item in result.Statistics)
        {
            Competition competition = GetCompetition(item.StatisticName);
            if (competition == null)
            {
                Debug.LogWarning(string.Format("No such competition:{0}", item.StatisticName));
                continue;
            }

            // Records what the server holds: any value above 0 means achieved.
            competition.NetworkState = item.Value > 0;
            if (!competition.HasChanges) continue;

            // If the star is achieved here but not on the server, it is queued for upload and
            // NetworkState is set before sending. If it is achieved on the server but not here,
            // the server wins and the local star is marked achieved.
            if (competition.IsAchived)
            {
                competitions.Add(competition);
                competition.NetworkState = true;
            }
            else
                competition.Star.IsAchieved = true;
        }

        //Resend uploaded competitions
        foreach (Competition unsynced in Competitions)
        {
            // Competitions missing from the reply keep NetworkState false, so locally achieved
            // ones still differ and are queued here. Contains stops any competition from being
            // sent twice.
            if (!unsynced.HasChanges || !unsynced.IsAchived || competitions.Contains(unsynced)) continue;
            unsynced.NetworkState = true;
            competitions.Add(unsynced);
        }

        if (competitions.Count == 0) return;
        
        UpdateCompetitions(competitions);
    }

    private static void OnUpdatePlayerStatistics(UpdatePlayerStatisticsResult result)
    {
    }

    private static void OnError(PlayFabError error)
    {
        Debug.LogError(error.GenerateErrorReport());
        if (error.ErrorDetails == null)
            return;

        // ErrorDetails maps each key to a list of messages. Keys and messages are logged one per
        // line, and null entries are skipped.
        foreach (var item in error.ErrorDetails)
        {
            if (item.Key == null || item.Value == null)
                continue;

            Debug.Log(item.Key);

            foreach (string message in item.Value)
                Debug.Log(message);
        }
    }

    /// <summary>
    /// Pairs a star with NetworkState. HasChanges is true whenever the local achievement differs
    /// from it, in either direction.
    /// </summary>
    public class Competition
    {
        public Competition(CampaignNode.Star star) { Star = star; }
        public CampaignNode.Star Star { get; private set; }
        public bool NetworkState { get; set; }
        public bool IsAchived { get { return Star.IsAchieved; } }
        public bool HasChanges { get { return Star.IsAchieved != NetworkState; } }
        public int ID { get { return Star.Id; } }
        /// <summary>
        /// The PlayFab statistic name: star Id 7 gives COMPETITION_7, which GetCompetition uses to
        /// match replies.
        /// </summary>
        public string Name { get { return string.Format("COMPETITION_{0}", ID); } }
    }
}
