// Stand-in for the PlayFab client SDK: a local server keeping accounts (custom id login, user data, display name, statistics) in a JSON file; answers come on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public class PlayFabError
    {
        readonly string _api, _code, _message;

        public Dictionary<string, List<string>> ErrorDetails;

        internal PlayFabError(string api, string code, string message, Dictionary<string, List<string>> details = null)
        {
            _api = api;
            _code = code;
            _message = message;
            ErrorDetails = details;
        }

        public string GenerateErrorReport()
        {
            var report = new StringBuilder(string.Format("{0} failed ({1}): {2}", _api, _code, _message));
            if (ErrorDetails != null)
                foreach (var detail in ErrorDetails) report.Append('\n').Append(detail.Key).Append(": ").Append(string.Join(" ", detail.Value));
            return report.ToString();
        }
    }

    public static class PlayFabClientAPI
    {
        const int MinDisplayNameLength = 3, MaxDisplayNameLength = 25;

        // The login belongs to this process and to the data folder it was made in (a fresh folder is a fresh device).
        static string _playFabId, _sessionStore;

        public static bool IsClientLoggedIn() { return _playFabId != null && _sessionStore == AccountStore.FilePath; }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LoginWithCustomID", false, resultCallback, errorCallback, (store, self) =>
            {
                // An empty TitleId fails here. The PlayFab SDK first falls back to the title id in
                // PlayFabSettings, and only fails when both are empty.
                if (string.IsNullOrEmpty(request.TitleId)) throw new Failure("InvalidTitleId", "A title id is required to log in");
                if (string.IsNullOrEmpty(request.CustomId)) throw Failure.InvalidParams("CustomId", "The CustomId field is required.");
                var account = store.Accounts.FirstOrDefault(a => a.TitleId == request.TitleId && a.CustomId == request.CustomId);
                bool created = account == null;
                if (created)
                {
                    if (request.CreateAccount != true) throw new Failure("AccountNotFound", "User not found");
                    account = store.Create(request.TitleId, request.CustomId);
                }
                _playFabId = account.PlayFabId;
                _sessionStore = AccountStore.FilePath;
                return new LoginResult { PlayFabId = account.PlayFabId, NewlyCreated = created };
            });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UpdateUserData", true, resultCallback, errorCallback, (store, self) =>
            {
                if (request.Data == null) throw Failure.InvalidParams("Data", "The Data field is required.");
                foreach (var key in request.Data.Keys)
                    if (string.IsNullOrWhiteSpace(key) || key.StartsWith("!")) throw Failure.InvalidParams("Data", "Invalid key: '" + key + "'.");
                foreach (var pair in request.Data)
                {
                    if (pair.Value == null) self.Data.Remove(pair.Key);
                    else self.Data[pair.Key] = pair.Value;
                }
                return new UpdateUserDataResult();
            });
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetUserData", true, resultCallback, errorCallback, (store, self) =>
            {
                // Another player's data comes back in full here. PlayFab returns only the keys
                // whose permission is Public when the PlayFabId is not the caller's own.
                var account = string.IsNullOrEmpty(request.PlayFabId) ? self : store.Find(request.PlayFabId);
                if (account == null) throw new Failure("AccountNotFound", "No account with PlayFabId " + request.PlayFabId);
                var result = new GetUserDataResult();
                foreach (var pair in account.Data) result.Data[pair.Key] = new UserDataRecord { Value = pair.Value };
                return result;
            });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UpdateUserTitleDisplayName", true, resultCallback, errorCallback, (store, self) =>
            {
                string name = request.DisplayName;
                if (name == null) throw Failure.InvalidParams("DisplayName", "The DisplayName field is required.");
                if (name.Length < MinDisplayNameLength || name.Length > MaxDisplayNameLength)
                    throw Failure.InvalidParams("DisplayName", string.Format("The field DisplayName must be a string with a minimum length of {0} and a maximum length of {1}.", MinDisplayNameLength, MaxDisplayNameLength));
                // Any name of valid length is accepted, even one that another account already
                // uses. PlayFab keeps display names unique within a title and refuses a taken one
                // with NameNotAvailable.
                self.DisplayName = name;
                return new UpdateUserTitleDisplayNameResult { DisplayName = name };
            });
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UpdatePlayerStatistics", true, resultCallback, errorCallback, (store, self) =>
            {
                if (request.Statistics == null || request.Statistics.Count == 0) throw Failure.InvalidParams("Statistics", "The Statistics field is required.");
                if (request.Statistics.Any(s => s == null || string.IsNullOrWhiteSpace(s.StatisticName)))
                    throw Failure.InvalidParams("Statistics", "Every statistic needs a StatisticName.");
                // Every statistic is written here, and each new value replaces the old one.
                // PlayFab refuses statistics posted from the client unless the title's API
                // settings allow it.
                foreach (var statistic in request.Statistics) self.Statistics[statistic.StatisticName] = statistic.Value;
                return new UpdatePlayerStatisticsResult();
            });
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetPlayerStatistics", true, resultCallback, errorCallback, (store, self) =>
            {
                var names = request.StatisticNames ?? self.Statistics.Keys.ToList();
                var result = new GetPlayerStatisticsResult();
                foreach (var name in names.Distinct())
                    if (name != null && self.Statistics.TryGetValue(name, out int value)) result.Statistics.Add(new StatisticValue { StatisticName = name, Value = value });
                return result;
            });
        }

        /// <summary>The server handles the call and answers through a callback on a later frame; a failed call changes nothing.</summary>
        static void Send<TResult>(string api, bool needsLogin, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, Func<AccountStore, Account, TResult> handle)
        {
            string playFabId = IsClientLoggedIn() ? _playFabId : null;
            bool refused = needsLogin && playFabId == null;
            PlayFabRequests.Queue(() =>
            {
                TResult result = default(TResult);
                PlayFabError error = refused ? new PlayFabError(api, "NotLoggedIn", "Must be logged in to call this method") : null;
                if (!refused)
                {
                    try
                    {
                        var store = AccountStore.Load();
                        Account self = needsLogin ? store.Find(playFabId) : null;
                        if (needsLogin && self == null) throw new Failure("AccountNotFound", "No account with PlayFabId " + playFabId);
                        result = handle(store, self);
                        store.Save();
                    }
                    catch (Failure f) { error = new PlayFabError(api, f.Code, f.Message, f.Details); }
                    catch (Exception e) { error = new PlayFabError(api, "InternalServerError", e.Message); }
                }
                if (error == null) { if (resultCallback != null) resultCallback(result); }
                else if (errorCallback != null) errorCallback(error);
            });
        }

        sealed class Failure : Exception
        {
            public readonly string Code;
            public readonly Dictionary<string, List<string>> Details;

            public Failure(string code, string message, Dictionary<string, List<string>> details = null) : base(message)
            {
                Code = code;
                Details = details;
            }

            public static Failure InvalidParams(string field, string detail)
            {
                return new Failure("InvalidParams", "Invalid input parameters", new Dictionary<string, List<string>> { { field, new List<string> { detail } } });
            }
        }
    }

    /// <summary>The server's accounts, read from and written back to playfab-accounts.json in the data folder on every call.</summary>
    sealed class AccountStore
    {
        public List<Account> Accounts { get; set; } = new List<Account>();

        internal static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playfab-accounts.json"); } }

        internal static AccountStore Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<AccountStore>(File.ReadAllText(FilePath)) : new AccountStore();
        }

        static readonly JsonSerializerOptions _options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(this, _options)); }

        internal Account Find(string playFabId) { return Accounts.FirstOrDefault(a => a.PlayFabId == playFabId); }

        internal Account Create(string titleId, string customId)
        {
            // PlayFab ids look like 16 hex digits; made from the login and the account count so runs stay repeatable.
            ulong hash = 14695981039346656037UL;
            string id;
            int salt = Accounts.Count;
            do
            {
                foreach (char c in titleId + "/" + customId + "/" + salt++) hash = (hash ^ c) * 1099511628211UL;
                id = hash.ToString("X16");
            } while (Find(id) != null);
            var account = new Account { TitleId = titleId, CustomId = customId, PlayFabId = id };
            Accounts.Add(account);
            return account;
        }
    }

    sealed class Account
    {
        public string TitleId { get; set; }
        public string CustomId { get; set; }
        public string PlayFabId { get; set; }
        public string DisplayName { get; set; }
        public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, int> Statistics { get; set; } = new Dictionary<string, int>();
    }

    /// <summary>A hidden kept object whose Update hands out the answers queued on earlier frames.</summary>
    sealed class PlayFabRequests : MonoBehaviour
    {
        static PlayFabRequests _instance;
        readonly List<(int frame, Action answer)> _pending = new List<(int, Action)>();

        internal static void Queue(Action answer)
        {
            // Made on first use and again after anything (such as an engine reset) destroyed it, dropping its unanswered calls.
            if (!_instance)
            {
                var go = new GameObject("PlayFabRequests");
                go.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<PlayFabRequests>();
            }
            _instance._pending.Add((Time.frameCount, answer));
        }

        void Update()
        {
            while (_pending.Count > 0 && _pending[0].frame < Time.frameCount)
            {
                var answer = _pending[0].answer;
                _pending.RemoveAt(0);
                try { answer(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
