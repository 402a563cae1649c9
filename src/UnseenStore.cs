using System;
using System.Collections.Generic;

namespace UnlockAwareness
{
    public enum UnlockKind { Recipe, Piece, Item }

    /// <summary>
    /// The set of unseen references, one list per player. State lives in the
    /// player's custom data, so it survives game restarts and is kept per
    /// character: the store re-syncs whenever the local player changes.
    /// </summary>
    internal static class UnseenStore
    {
        private const string CustomDataKey = "UnlockAwareness_Unseen";
        private const string FlaggedAllKey = "UnlockAwareness_FlaggedAllKnown";
        private const char Separator = ';';

        private static readonly HashSet<string> s_unseen = new HashSet<string>();
        private static readonly HashSet<string> s_items = new HashSet<string>();
        private static int s_itemsVersion = -1;
        private static Player s_owner;
        // Bumped on any change, so state memos can detect that the list moved.
        private static int s_version;

        /// <summary>
        /// Fires after this client's local unseen set actually changed, so UI can
        /// refresh badges/indicators. Fires on the local marking action.
        /// </summary>
        public static event Action Changed;

        // Keys are namespaced by kind because the record name alone cannot tell a base item
        // apart from a recipe or a buildable piece of the same name.
        public static string MakeKey(UnlockKind kind, string name)
        {
            // Prefixes are exactly two characters; IsUnseenItem relies on that when it strips
            // "i:".
            return (kind == UnlockKind.Piece ? "p:" : kind == UnlockKind.Recipe ? "r:" : "i:") + name;
        }

        /// <summary>
        /// Sync runs first, so with no local player every query returns false and nothing is read
        /// or written.
        /// </summary>
        public static bool HasAnyUnseen => Sync() && s_unseen.Count > 0;

        public static bool IsUnseen(UnlockKind kind, string name) => Sync() && s_unseen.Contains(MakeKey(kind, name));
        public static bool IsUnseenItem(string name)
        {
            if (!Sync())
            {
                return false;
            }
            // Item lookups run for many items on each crafting rebuild.
            // Rebuild the item-name view only when the unseen set version moved.
            if (s_itemsVersion != s_version)
            {
                s_items.Clear();
                foreach (string key in s_unseen)
                {
                    // Ordinal comparison keeps culture rules out of the prefix test.
                    if (key.StartsWith("i:", StringComparison.Ordinal))
                    {
                        s_items.Add(key.Substring(2));
                    }
                }
                s_itemsVersion = s_version;
            }
            return s_items.Contains(name);
        }

        public static void MarkUnseen(UnlockKind kind, string name)
        {
            if (Sync() && s_unseen.Add(MakeKey(kind, name)))
            {
                Save();
            }
        }

        /// <summary>
        /// Adds the keys only the first time it is called for the current player
        /// (per-character), so the catalogue is flagged once instead of on every
        /// login. Returns whether they were flagged. Keys merge in the set, so
        /// overlapping lists are safe.
        /// </summary>
        public static bool FlagAllOnce(IEnumerable<string> keys)
        {
            // The flag is written into the same custom data, so it is saved with the character and
            // switching characters flags the new one once.
            if (!Sync() || s_owner.m_customData.ContainsKey(FlaggedAllKey))
            {
                return false;
            }
            s_owner.m_customData[FlaggedAllKey] = "1";
            foreach (string key in keys)
            {
                s_unseen.Add(key);
            }
            Save();
            return true;
        }

        public static void MarkSeen(string key)
        {
            if (Sync() && s_unseen.Remove(key))
            {
                Save();
            }
        }

        public static void MarkSeen(IEnumerable<string> keys)
        {
            if (!Sync())
            {
                return;
            }
            bool removed = false;
            foreach (string key in keys)
            {
                // Without short-circuiting, every key is still removed after the first hit; Save
                // runs once for the whole batch.
                removed |= s_unseen.Remove(key);
            }
            if (removed)
            {
                Save();
            }
        }

        private static bool Sync()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return false;
            }
            // Unity's == on Player is also false once the old object has been destroyed, which
            // forces a reload.
            if (s_owner == player)
            {
                return true;
            }

            s_owner = player;
            s_unseen.Clear();
            // The version bump forces IsUnseenItem to rebuild its cache for the new character.
            s_version++;
            if (player.m_customData.TryGetValue(CustomDataKey, out string value) && !string.IsNullOrEmpty(value))
            {
                foreach (string key in value.Split(Separator))
                {
                    // Empty pieces from doubled or trailing separators are skipped.
                    if (key.Length > 0)
                    {
                        s_unseen.Add(key);
                    }
                }
            }
            return true;
        }

        private static void Save()
        {
            s_version++;
            if (s_unseen.Count == 0)
            {
                // An empty set removes the key rather than storing an empty string.
                s_owner.m_customData.Remove(CustomDataKey);
            }
            else
            {
                // Names must not contain ';', or they would split into separate keys on reload.
                s_owner.m_customData[CustomDataKey] = string.Join(Separator.ToString(), s_unseen);
            }
            // Indicator UI subscribes so it reacts to changes instantly.
            Changed?.Invoke();
        }
    }
}
