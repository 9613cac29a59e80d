// Stand-in for the Wwise sound engine (AkSoundEngine, AkBankManager), R2API's SoundAPI and the game's
// network sound events: posting returns a non-zero playing id, ids are FNV-1a hashes of lower-cased
// names, banks load, and network sound events play by catalog index.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Log3,
    AkCurveInterpolation_Sine,
    AkCurveInterpolation_Log1,
    AkCurveInterpolation_InvSCurve,
    AkCurveInterpolation_Linear,
    AkCurveInterpolation_SCurve,
    AkCurveInterpolation_Exp1,
    AkCurveInterpolation_SineRecip,
    AkCurveInterpolation_Exp3,
    AkCurveInterpolation_Constant
}

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;

    private static uint nextPlayingId = 1;
    private static readonly Dictionary<uint, string> names = new Dictionary<uint, string>();
    private static readonly Dictionary<uint, string> playing = new Dictionary<uint, string>();

    /// <summary>FNV-1a (32 bit) of the lower-cased name, as Wwise ids are.</summary>
    public static uint GetIDFromString(string name)
    {
        if (name == null) return 0;
        uint hash = 2166136261;
        foreach (char c in name.ToLowerInvariant())
        {
            hash ^= (byte)c;
            hash *= 16777619;
        }
        names[hash] = name;
        return hash;
    }

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (string.IsNullOrEmpty(eventName)) return AK_INVALID_PLAYING_ID;
        GetIDFromString(eventName);
        return Post(eventName, gameObject ? gameObject.name : "nothing");
    }

    public static uint PostEvent(uint eventId, GameObject gameObject)
    {
        if (eventId == 0) return AK_INVALID_PLAYING_ID;
        return Post(names.TryGetValue(eventId, out string eventName) ? eventName : "event " + eventId,
            gameObject ? gameObject.name : "nothing");
    }

    internal static uint Post(string eventName, string where)
    {
        uint id = nextPlayingId++;
        if (nextPlayingId == 0) nextPlayingId = 1;
        playing[id] = eventName;
        EngineLoop.Report("sound", eventName + " on " + where + " (id " + id + ")");
        return id;
    }

    public static void StopPlayingID(uint playingId)
    {
        StopPlayingID(playingId, 0, AkCurveInterpolation.AkCurveInterpolation_Linear);
    }

    public static void StopPlayingID(uint playingId, int transitionDuration, AkCurveInterpolation fadeCurve)
    {
        if (!playing.TryGetValue(playingId, out string eventName)) return;
        playing.Remove(playingId);
        EngineLoop.Report("sound", "stopped " + eventName + " (id " + playingId + ", fade " + transitionDuration + " ms)");
    }

    /// <summary>Stand-in: whether a playing id has not been stopped.</summary>
    public static bool IsPlaying(uint playingId) => playing.ContainsKey(playingId);
}

public static class AkBankManager
{
    private static readonly List<string> banks = new List<string>();

    /// <summary>Stand-in listing of the banks loaded so far.</summary>
    public static IReadOnlyList<string> loadedBanks => banks;

    public static void LoadBank(string name, bool decodeBank, bool saveDecodedBank)
    {
        if (string.IsNullOrEmpty(name)) throw new System.ArgumentException("bank name is empty");
        AddBank(name);
    }

    internal static void AddBank(string name)
    {
        if (banks.Contains(name)) return;
        banks.Add(name);
        EngineLoop.Report("info", "sound bank " + name + " loaded");
    }
}

namespace R2API
{
    // Stand-in for R2API's SoundAPI: adds sound banks from bytes.
    public static class SoundAPI
    {
        public const string PluginGUID = "com.bepis.r2api.sound";

        public static class SoundBanks
        {
            /// <summary>Loads the bank and returns its id (a hash of its bytes).</summary>
            public static uint Add(byte[] bank)
            {
                if (bank == null) throw new System.ArgumentNullException(nameof(bank));
                uint hash = 2166136261;
                foreach (byte b in bank)
                {
                    hash ^= b;
                    hash *= 16777619;
                }
                AkBankManager.AddBank("bank " + hash.ToString("X8") + " (" + bank.Length + " bytes)");
                return hash;
            }
        }
    }
}

namespace RoR2
{
    public enum NetworkSoundEventIndex
    {
        Invalid = -1
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
        public uint akId;
        public string eventName;
    }

    public static class NetworkSoundEventCatalog
    {
        private static NetworkSoundEventDef[] defs = new NetworkSoundEventDef[0];

        public static int eventCount => defs.Length;

        /// <summary>Registration (called when the catalogs are built): each def gets its position as index.</summary>
        public static void SetNetworkSoundEvents(NetworkSoundEventDef[] newDefs)
        {
            foreach (NetworkSoundEventDef def in defs) if (def) def.index = NetworkSoundEventIndex.Invalid;
            List<NetworkSoundEventDef> list = new List<NetworkSoundEventDef>();
            if (newDefs != null) foreach (NetworkSoundEventDef def in newDefs) if (def && !list.Contains(def)) list.Add(def);
            defs = list.ToArray();
            for (int i = 0; i < defs.Length; i++)
            {
                defs[i].index = (NetworkSoundEventIndex)i;
                if (defs[i].akId == 0 && !string.IsNullOrEmpty(defs[i].eventName))
                    defs[i].akId = AkSoundEngine.GetIDFromString(defs[i].eventName);
            }
        }

        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex index) =>
            index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;

        public static NetworkSoundEventIndex FindNetworkSoundEventIndex(string eventName)
        {
            foreach (NetworkSoundEventDef def in defs) if (def.eventName == eventName) return def.index;
            return NetworkSoundEventIndex.Invalid;
        }

        public static uint GetAkIdFromNetworkSoundEventIndex(NetworkSoundEventIndex index)
        {
            NetworkSoundEventDef def = GetNetworkSoundEventDef(index);
            return def ? def.akId : 0;
        }

        internal static string GetEventName(NetworkSoundEventDef def) =>
            !string.IsNullOrEmpty(def.eventName) ? def.eventName : "event " + def.akId;
    }
}

namespace RoR2.Audio
{
    public static class PointSoundManager
    {
        /// <summary>Plays the catalogued network sound at a point; returns the playing id (0 when unknown).</summary>
        public static uint EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, Vector3 position)
        {
            NetworkSoundEventDef def = NetworkSoundEventCatalog.GetNetworkSoundEventDef(networkSoundEventIndex);
            if (!def) return 0;
            return AkSoundEngine.Post(NetworkSoundEventCatalog.GetEventName(def),
                "(" + position.x.ToString("F1") + ", " + position.y.ToString("F1") + ", " + position.z.ToString("F1") + ")");
        }
    }

    public static class EntitySoundManager
    {
        /// <summary>Plays the catalogued network sound on the object; returns the playing id (0 when unknown).</summary>
        public static uint EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, GameObject gameObject)
        {
            NetworkSoundEventDef def = NetworkSoundEventCatalog.GetNetworkSoundEventDef(networkSoundEventIndex);
            if (!def) return 0;
            return AkSoundEngine.Post(NetworkSoundEventCatalog.GetEventName(def), gameObject ? gameObject.name : "nothing");
        }
    }
}
