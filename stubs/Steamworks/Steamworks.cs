// Stand-in for Steamworks.NET (and its SteamManager). Lobbies are files in a folder shared by
// every running copy (STEAM_LOBBY_DIR, else one under the temp folder); the signed-in user's name
// and id come from STEAM_USER_NAME and STEAM_USER_ID. Callbacks are queued and run each frame by
// SteamManager, as SteamAPI.RunCallbacks does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }
    public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic, k_ELobbyTypeInvisible }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public static explicit operator CSteamID(ulong id) => new CSteamID(id);
        public override string ToString() => m_SteamID.ToString();
    }

    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }
    public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }
    public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public ulong m_ulSteamIDMember; public byte m_bSuccess; }
    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }

    public class Callback<T>
    {
        internal static readonly List<Callback<T>> registered = new List<Callback<T>>();
        readonly Action<T> handler;
        Callback(Action<T> handler) { this.handler = handler; }

        public static Callback<T> Create(Action<T> func)
        {
            Callback<T> c = new Callback<T>(func);
            registered.Add(c);
            return c;
        }

        internal static void Dispatch(T value)
        {
            // A handler whose object was destroyed is gone, as the garbage collector would unregister it.
            registered.RemoveAll(c => c.handler.Target is UnityEngine.Object o && o == null);
            foreach (Callback<T> c in registered.ToList()) c.handler(value);
        }
    }

    public static class SteamAPI
    {
        static readonly Queue<Action> queue = new Queue<Action>();
        internal static void Post<T>(T value) => queue.Enqueue(() => Callback<T>.Dispatch(value));

        public static void RunCallbacks()
        {
            int n = queue.Count;
            for (int i = 0; i < n; i++) queue.Dequeue()();
        }

        /// <summary>A friend's invite to a lobby arrives (the host program raises it).</summary>
        public static void Invite(ulong lobby) => Post(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(lobby) });
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() =>
            new CSteamID(ulong.Parse(Environment.GetEnvironmentVariable("STEAM_USER_ID") ?? "76561197960265729"));
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => Environment.GetEnvironmentVariable("STEAM_USER_NAME") ?? "Player";
    }

    public static class SteamMatchmaking
    {
        static List<CSteamID> lastList = new List<CSteamID>();
        static int resultCount = 50;

        static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("STEAM_LOBBY_DIR") ?? Path.Combine(Path.GetTempPath(), "steam-lobbies");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        static string FileOf(CSteamID lobby) => Path.Combine(Folder, lobby.m_SteamID + ".lobby");

        static Dictionary<string, string> Read(CSteamID lobby)
        {
            var data = new Dictionary<string, string>();
            if (File.Exists(FileOf(lobby)))
                foreach (string line in File.ReadAllLines(FileOf(lobby)))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) data[line.Substring(0, i)] = line.Substring(i + 1);
                }
            return data;
        }

        static void Write(CSteamID lobby, Dictionary<string, string> data) =>
            File.WriteAllLines(FileOf(lobby), data.Select(p => p.Key + "=" + p.Value));

        static List<string> Members(Dictionary<string, string> data) =>
            data.TryGetValue("\u0001members", out string m) && m != "" ? m.Split(',').ToList() : new List<string>();

        static bool Join(CSteamID lobby)
        {
            var data = Read(lobby);
            if (data.Count == 0) return false;
            List<string> members = Members(data);
            string me = SteamUser.GetSteamID().ToString();
            if (!members.Contains(me)) members.Add(me);
            data["\u0001members"] = string.Join(",", members);
            Write(lobby, data);
            return true;
        }

        public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            // The lobby type and member limit are ignored: every lobby with a member shows in
            // RequestLobbyList and any number may join, whereas Steam hides private and
            // friends-only lobbies from searches and caps members at cMaxMembers.
            CSteamID lobby = new CSteamID(109775240000000000UL + (ulong)System.Random.Shared.NextInt64(1, 999999999));
            Write(lobby, new Dictionary<string, string> { ["\u0001members"] = "" });
            Join(lobby);
            SteamAPI.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.m_SteamID });
            SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.m_SteamID });
        }

        public static void JoinLobby(CSteamID steamIDLobby)
        {
            // A lobby that does not exist gives no LobbyEnter_t here, whereas Steam still sends
            // one carrying a failure response.
            if (Join(steamIDLobby)) SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            var data = Read(steamIDLobby);
            if (data.Count == 0) return;
            List<string> members = Members(data);
            members.Remove(SteamUser.GetSteamID().ToString());
            if (members.Count == 0) { File.Delete(FileOf(steamIDLobby)); return; }
            data["\u0001members"] = string.Join(",", members);
            Write(steamIDLobby, data);
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) =>
            Read(steamIDLobby).TryGetValue(pchKey, out string v) ? v : "";

        /// <summary>
        /// Any caller may change a lobby's data here; Steam lets only the lobby's owner set it.
        /// </summary>
        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            var data = Read(steamIDLobby);
            if (data.Count == 0) return false;
            data[pchKey] = pchValue;
            Write(steamIDLobby, data);
            return true;
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby) => Members(Read(steamIDLobby)).Count;

        /// <summary>
        /// The limit stays for every later request here, whereas Steam clears list filters after
        /// each RequestLobbyList call.
        /// </summary>
        public static void AddRequestLobbyListResultCountFilter(int cMaxResults) => resultCount = cMaxResults;

        public static void RequestLobbyList()
        {
            lastList = Directory.GetFiles(Folder, "*.lobby").Select(f => new CSteamID(ulong.Parse(Path.GetFileNameWithoutExtension(f))))
                .Where(l => GetNumLobbyMembers(l) > 0).Take(resultCount).ToList();
            SteamAPI.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)lastList.Count });
        }

        public static CSteamID GetLobbyByIndex(int iLobby) => iLobby < lastList.Count ? lastList[iLobby] : new CSteamID(0);

        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            SteamAPI.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_ulSteamIDMember = steamIDLobby.m_SteamID, m_bSuccess = 1 });
            return true;
        }
    }
}

/// <summary>Starts the Steam stand-in and runs its callbacks each frame.</summary>
public class SteamManager : MonoBehaviour
{
    static SteamManager instance;
    /// <summary>
    /// True as soon as a SteamManager wakes, since no SteamAPI.Init runs here that could fail.
    /// </summary>
    public static bool Initialized => instance != null;

    void Awake()
    {
        if (instance != null) { Destroy(gameObject); return; }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Update() => Steamworks.SteamAPI.RunCallbacks();
}
