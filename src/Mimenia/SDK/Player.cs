using System;
using System.Collections;
using System.Text.Json;
using Assets.Scripts.Core;
using Mimenia.SDK.Entities;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// A player's farm. Its saved parts are the PlayerStored components on the same GameObject. The
    /// local player (isLocal) is Current and saves to PlayerPrefs "data_0"; a visited friend is a
    /// clone of it loaded from the game server. Active is the farm shown now.
    /// </summary>
    public class Player : MonoBehaviour
    {
        private const string SaveKey = "data_0";
        private const string DateKey = "date";
        private const string UserIdKey = "uid";

        private static Player active;
        private static Player friend;

        public static Player Current { get; private set; }

        public static Player Active => active != null ? active : Current;

        /// <summary>
        /// Whether Facebook features are offered on this device.
        /// </summary>
        public static bool FBAvailible = true;

        public static event Action<Player, bool> OnBeforeLoad;
        public static event Action<Player, bool> OnAfterLoaded;
        public static event Action<Player> OnActiveChanged;

        [SerializeField, Tooltip("The player of this device; other players are visited friends")]
        private bool isLocal = true;

        private string userId;
        private bool loaded;
        private bool isLoading;
        /// <summary>
        /// Day number (local date of Clocks.time) of the last load or save.
        /// </summary>
        private long day;

        public PlayerItems Items => GetComponent<PlayerItems>();
        public PlayerTasks Tasks => GetComponent<PlayerTasks>();
        public PlayerQuests Quests => GetComponent<PlayerQuests>();
        public PlayerEntities Entities => GetComponent<PlayerEntities>();

        /// <summary>
        /// Level from the experience count: PlayerExperience.levels[i] is the experience needed for
        /// level i + 2, so below levels[0] the level is 1.
        /// </summary>
        public int level
        {
            get
            {
                PlayerExperience experience = PlayerExperience.instance;
                if (experience == null)
                {
                    return 1;
                }
                int exp = Items.ItemCount(ItemDatabase.instance.expId);
                int result = 1;
                while (result <= experience.levels.Length && exp >= experience.levels[result - 1])
                {
                    result++;
                }
                return result;
            }
        }

        /// <summary>
        /// A friend's id, or for the local player an id made once for this device.
        /// </summary>
        public string UserId
        {
            get
            {
                if (string.IsNullOrEmpty(userId) && isLocal)
                {
                    userId = PlayerPrefs.GetString(UserIdKey);
                    if (userId == "")
                    {
                        userId = Guid.NewGuid().ToString("N");
                        PlayerPrefs.SetString(UserIdKey, userId);
                    }
                }
                return userId;
            }
        }

        /// <summary>
        /// Set by Load: the loaded save was written on an earlier day than today.
        /// </summary>
        public bool IsDateChanged { get; private set; }

        /// <summary>
        /// True while a save runs that is the first one since the day changed (the parts read it in
        /// Serialize). The local player saves by itself when the day changes.
        /// </summary>
        public bool IsDateChangedNow { get; private set; }

        private static long Today => DateTimeOffset.FromUnixTimeSeconds(Clocks.time).ToLocalTime().Date.Ticks / TimeSpan.TicksPerDay;

        public bool IsCurrent()
        {
            return this == Current;
        }

        public static void SetActive(Player _player)
        {
            active = _player;
            OnActiveChanged.Execute(Active);
        }

        /// <summary>
        /// Writes the save of the local player: each savable part under its short name, every
        /// PlayerData key and the date. Asked during a load it is skipped unless forced.
        /// </summary>
        public void Save(bool _forced = false)
        {
            if (!IsCurrent() || (isLoading && !_forced))
            {
                return;
            }
            long today = Today;
            JsonObject data = new JsonObject();
            IsDateChangedNow = today != day;
            foreach (PlayerStored part in GetComponents<PlayerStored>())
            {
                if (part.CanSave())
                {
                    data[part.GetNameShort()] = part.Serialize();
                }
            }
            PlayerData.Serialize(this, data);
            IsDateChangedNow = false;
            data[DateKey] = today;
            day = today;
            PlayerPrefs.SetString(SaveKey, JSONHelper.ToJson(data));
        }

        /// <summary>
        /// Loads _data (null = an empty save): OnBeforeLoad, BeforeDeserialize of every part with its
        /// sub-object, Deserialize of every part, the PlayerData values, then OnAfterLoaded.
        /// </summary>
        public void Load(JsonObject _data, bool _isFirstLoad)
        {
            _data = _data ?? new JsonObject();
            day = Today;
            IsDateChanged = _data.ContainsKey(DateKey) && _data.Get(DateKey, day) < day;
            isLoading = true;
            OnBeforeLoad.Execute(this, _isFirstLoad);
            PlayerStored[] parts = GetComponents<PlayerStored>();
            foreach (PlayerStored part in parts)
            {
                part.BeforeDeserialize(_data.Get<JsonObject>(part.GetNameShort()));
            }
            foreach (PlayerStored part in parts)
            {
                part.Deserialize(_data.Get<JsonObject>(part.GetNameShort()));
            }
            PlayerData.Deserialize(this, _data);
            isLoading = false;
            loaded = true;
            OnAfterLoaded.Execute(this, _isFirstLoad);
            if (IsCurrent())
            {
                // The bank's special offers start once the local farm is loaded.
                SpecialOffers.CheckOffers();
            }
        }

        /// <summary>
        /// Shows the local farm again and loads the save kept in PlayerPrefs "data_0"; an absent
        /// save loads as empty.
        /// </summary>
        public void LoadLocal()
        {
            SetActive(this);
            Load(JSONHelper.Parse(PlayerPrefs.GetString(SaveKey)), !loaded);
        }

        /// <summary>
        /// Asks the game server for the friend's save and shows it: a second Player cloned from
        /// Current (made once and reused) becomes Active and loads it.
        /// </summary>
        public static Coroutine LoadFriend(string _userId)
        {
            return Current.StartCoroutineSafe(Current.LoadFriendRoutine(_userId));
        }

        private IEnumerator LoadFriendRoutine(string _userId)
        {
            WWWForm form = ServerDataTransfer.makeRequest(ServerModeName.PROFILE, new MessageArgs { { StoreParamName.USER_ID, _userId } });
            WWW www = new WWW(ServerConfig.uServer + ServerConfig.uProfile, form);
            yield return www;

            JsonObject data = null;
            try
            {
                data = string.IsNullOrEmpty(www.error) ? JSONHelper.Parse(www.text) : null;
            }
            catch (JsonException e)
            {
                Debug.LogWarning(e.Message);
            }
            if (data == null)
            {
                Debug.LogWarning("Profile of " + _userId + " is not loaded: " + www.error);
                yield break;
            }

            bool isNew = friend == null;
            if (isNew)
            {
                // The clone runs Awake during Instantiate, so it must not see itself as local.
                isLocal = false;
                friend = Instantiate(this);
                isLocal = true;
                friend.name = "Friend";
            }
            friend.userId = _userId;
            // Active first, so the handlers of the load see the friend's farm as the one shown.
            SetActive(friend);
            friend.Load(data, isNew);
        }

        private void Awake()
        {
            day = Today;
            if (isLocal)
            {
                Current = this;
                Clocks.OnTick += CheckDay;
            }
        }

        /// <summary>
        /// The local player loads its save when the game starts.
        /// </summary>
        private void Start()
        {
            if (isLocal)
            {
                LoadLocal();
            }
        }

        private void OnDestroy()
        {
            Clocks.OnTick -= CheckDay;
        }

        private void CheckDay()
        {
            if (loaded && Today != day)
            {
                Save();
            }
        }
    }
}
