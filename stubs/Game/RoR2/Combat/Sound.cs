// Stand-in for the Wwise sound engine (AkSoundEngine, AkBankManager), R2API's SoundAPI and the game's
// network sound events: posting returns a non-zero playing id, ids are FNV-1a hashes of lower-cased
// names, banks load, and network sound events play by catalog index.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Linear = 4
}

public static class AkSoundEngine
{
    private static uint nextPlayingId = 1;
    private static readonly Dictionary<uint, string> playing = new Dictionary<uint, string>();

    public static uint GetIDFromString(string name)
    {
        if (name == null) return 0;
        var bytes = new List<byte>();
        foreach (char c in name.ToLowerInvariant()) bytes.Add((byte)c);
        return Fnv1a(bytes);
    }

    internal static uint Fnv1a(IEnumerable<byte> bytes)
    {
        uint hash = 2166136261;
        foreach (byte b in bytes)
        {
            hash ^= b;
            hash *= 16777619;
        }
        return hash;
    }

    /// <summary>
    /// No audio plays in this stub: posting only hands out the next id and reports the event, which
    /// Wwise would play on the game object.
    /// </summary>
    public static uint PostEvent(string eventName, GameObject gameObject) =>
        string.IsNullOrEmpty(eventName) ? 0 : Post(eventName, gameObject ? gameObject.name : "nothing");

    internal static uint Post(string eventName, string where)
    {
        uint id = nextPlayingId++;
        if (nextPlayingId == 0) nextPlayingId = 1;
        playing[id] = eventName;
        EngineLoop.Report("sound", eventName + " on " + where + " (id " + id + ")");
        return id;
    }

    /// <summary>
    /// The fade is only reported: this stub drops the id at once and plays nothing, so
    /// transitionDuration and fadeCurve change nothing.
    /// </summary>
    public static void StopPlayingID(uint playingId, int transitionDuration, AkCurveInterpolation fadeCurve)
    {
        if (!playing.TryGetValue(playingId, out string eventName)) return;
        playing.Remove(playingId);
        EngineLoop.Report("sound", "stopped " + eventName + " (id " + playingId + ", fade " + transitionDuration + " ms)");
    }
}

public static class AkBankManager
{
    private static readonly List<string> banks = new List<string>();

    // Stand-in listing of the banks loaded so far.
    public static IReadOnlyList<string> loadedBanks => banks;

    /// <summary>
    /// No bank file is read and both decode flags are ignored; this stub only records the name,
    /// while Wwise loads the bank's data.
    /// </summary>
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
        public static class SoundBanks
        {
            // Loads the bank and returns its id (a hash of its bytes).
            public static uint Add(byte[] bank)
            {
                uint hash = AkSoundEngine.Fnv1a(bank);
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

        // Called when the catalogs are built: each def gets its position as index.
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

        // Plays the catalogued sound; returns the playing id (0 when unknown).
        internal static uint Emit(NetworkSoundEventIndex index, string where)
        {
            NetworkSoundEventDef def = index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
            if (!def) return 0;
            return AkSoundEngine.Post(!string.IsNullOrEmpty(def.eventName) ? def.eventName : "event " + def.akId, where);
        }
    }
}

namespace RoR2.Audio
{
    public static class PointSoundManager
    {
        public static uint EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, Vector3 position) =>
            NetworkSoundEventCatalog.Emit(networkSoundEventIndex,
                "(" + position.x.ToString("F1") + ", " + position.y.ToString("F1") + ", " + position.z.ToString("F1") + ")");
    }

    public static class EntitySoundManager
    {
        public static uint EmitSoundServer(NetworkSoundEventIndex networkSoundEventIndex, GameObject gameObject) =>
            NetworkSoundEventCatalog.Emit(networkSoundEventIndex, gameObject ? gameObject.name : "nothing");
    }
}
