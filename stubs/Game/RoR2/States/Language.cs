// Stand-in for the game's language table: tokens with their text, and overlays that win over the plain
// tokens (the last overlay added for a token wins).
using System;
using System.Collections.Generic;
using System.Linq;

namespace RoR2
{
    public static class Language
    {
        private static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> overlays = new Dictionary<string, string>();

        public static string GetString(string token)
        {
            if (token == null) return null;
            if (overlays.TryGetValue(token, out string overlay)) return overlay;
            return tokens.TryGetValue(token, out string text) ? text : token;
        }

        /// <summary>Stand-in listing: every token with plain text or an overlay, sorted.</summary>
        public static IEnumerable<string> GetAllTokens() =>
            tokens.Keys.Union(overlays.Keys).OrderBy(t => t, StringComparer.Ordinal).ToArray();

        internal static void SetToken(string token, string text)
        {
            if (token != null) tokens[token] = text;
        }

        internal static void AddOverlay(string token, string text)
        {
            if (token != null) overlays[token] = text;
        }
    }
}
