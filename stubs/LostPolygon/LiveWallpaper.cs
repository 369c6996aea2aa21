// Stand-in for the live wallpaper plug-in's LiveWallpaper class, the phone's side of the
// wallpaper: preferences, events and the settings screen. Not the plug-in; written from the
// callers in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LostPolygon.uLiveWallpaper
{
    public static class LiveWallpaper
    {
        public delegate void PreferenceChangedHandler(string key);

        public delegate void VisibilityChangedHandler(bool isVisible);

        public delegate void MultiTapDetectedHandler(Vector2 lastTapPosition);

        public static event PreferenceChangedHandler PreferenceChanged;

        public static event VisibilityChangedHandler VisibilityChanged;

        public static event MultiTapDetectedHandler MultiTapDetected;

        /// <summary>
        /// Whether the wallpaper shows in the system's preview; the host sets it.
        /// </summary>
        public static bool IsPreview { get; set; }

        /// <summary>
        /// Stand-in only: how often the settings screen was asked to open.
        /// </summary>
        public static int SettingsActivityStarts { get; private set; }

        public static void StartDefaultSettingsActivity()
        {
            SettingsActivityStarts++;
            Console.WriteLine("Settings screen asked to open");
        }

        /// <summary>
        /// Stand-in only: the settings screen stores a value, then the wallpaper hears of its key.
        /// </summary>
        public static void StoreFromSettings(string key, string value)
        {
            Preferences.SetString(key, value);
            PreferenceChanged?.Invoke(key);
        }

        /// <summary>
        /// Stand-in only: the wallpaper is shown or hidden.
        /// </summary>
        public static void RaiseVisibilityChanged(bool isVisible)
        {
            VisibilityChanged?.Invoke(isVisible);
        }

        /// <summary>
        /// Stand-in only: the user tapped several times.
        /// </summary>
        public static void RaiseMultiTapDetected(Vector2 lastTapPosition)
        {
            MultiTapDetected?.Invoke(lastTapPosition);
        }

        /// <summary>
        /// Stand-in only: a new install, with no stored preferences and out of preview.
        /// </summary>
        public static void Reset()
        {
            Preferences.clear();
            IsPreview = false;
        }

        /// <summary>
        /// An in-memory store like the phone's shared preferences: values set between StartEditing
        /// and FinishEditing are committed at FinishEditing.
        /// </summary>
        public static class Preferences
        {
            private static readonly Dictionary<string, string> committed = new Dictionary<string, string>();
            private static readonly Dictionary<string, string> pending = new Dictionary<string, string>();
            private static bool editing;

            public static string GetString(string key, string defaultValue)
            {
                return committed.TryGetValue(key, out string value) ? value : defaultValue;
            }

            public static void SetString(string key, string value)
            {
                (editing ? pending : committed)[key] = value;
            }

            public static void StartEditing()
            {
                editing = true;
            }

            public static void FinishEditing()
            {
                foreach (KeyValuePair<string, string> entry in pending)
                {
                    committed[entry.Key] = entry.Value;
                }
                pending.Clear();
                editing = false;
            }

            internal static void clear()
            {
                committed.Clear();
                pending.Clear();
                editing = false;
            }
        }
    }
}
