/*
 * Serves as the base for the wallpaper scene managers. It keeps the ship model in step with a
 * stored preference and can reroll the preferences once a day. OnEnable reads the two on/off
 * preferences and subscribes to the wallpaper's preference, visibility and multi-tap events, and
 * OnDisable removes the same handlers. Subclasses extend the virtual randomize, apply and
 * preference-change methods, and the visibility handler calls randomize and then apply.
 */
using LostPolygon.uLiveWallpaper;
using System;
using System.Collections;
using UnityEngine;

namespace Selrilin.LiveWallppaper.Scene
{
    public class WallpaperManagerBase : MonoBehaviour
    {
        [Header("Wallpaper random")]
        [SerializeField] protected bool isWallpaperChangeActive = false;
        /// <summary>
        /// Reset to the current time on every OnEnable, so the one-day count starts again each time
        /// the component is enabled.
        /// </summary>
        protected DateTime lastChangeTime;
        protected const string _ChangeWallpaperPreferencesKey = "Change_Wallpaper";

        [Header("Ship")]
        [SerializeField] protected GameObject shipHolder;
        [SerializeField] protected GameObject shipGameObject;
        /// <summary>
        /// Each name is appended to resourceObjectBasePath to load a ship prefab, and the ship
        /// preference holds an index into this array.
        /// </summary>
        [SerializeField] protected string[] availableShipNames;
        /// <summary>
        /// Starts at 0, which is also the preference default. With nothing stored, no prefab is
        /// loaded and the ship already under shipHolder stays.
        /// </summary>
        [SerializeField] protected int currentShipIndex = 0;
        protected const string _mainObjectPreferencesKey = "SHIP_MODEL";
        [SerializeField] protected string resourceObjectBasePath = String.Empty;

        [Header("Open settings by multiple taps in preview.")]
        [SerializeField] protected bool openSettingsByMultipleTaps = true;
        protected const string _openSettingsByTapPreferenceKey = "OPEN_SETTINGS_BY_TAPS";


        protected virtual void Awake()
        {
            StartCoroutine(changeShip(_mainObjectPreferencesKey));
        }

        protected void OnEnable()
        {
            // The string "1" means on. Change-wallpaper defaults to off and tap-to-settings
            // defaults to on when nothing is stored.
            isWallpaperChangeActive =
                LiveWallpaper.Preferences.GetString(_ChangeWallpaperPreferencesKey, "0") == "1";

            openSettingsByMultipleTaps =
                LiveWallpaper.Preferences.GetString(_openSettingsByTapPreferenceKey, "1") == "1";

            lastChangeTime = DateTime.Now;
            LiveWallpaper.PreferenceChanged += liveWallpaperOnPreferenceChanged;
            LiveWallpaper.VisibilityChanged += liveWallpaper_VisibilityChanged;
            LiveWallpaper.MultiTapDetected += liveWallpaperOnMultytapDetected;
        }

        protected void OnDisable()
        {
            LiveWallpaper.PreferenceChanged -= liveWallpaperOnPreferenceChanged;
            LiveWallpaper.VisibilityChanged -= liveWallpaper_VisibilityChanged;
            LiveWallpaper.MultiTapDetected -= liveWallpaperOnMultytapDetected;
        }

        protected virtual void liveWallpaperOnMultytapDetected(Vector2 lastTapPosition)
        {
            if (LiveWallpaper.IsPreview && openSettingsByMultipleTaps)
            {
                LiveWallpaper.StartDefaultSettingsActivity();
            }
        }

        protected void liveWallpaper_VisibilityChanged(bool isVisible)
        {
            if (isVisible && isWallpaperChangeActive)
            {
                DateTime currentDateTime = DateTime.Now;
                // TimeSpan.Days truncates, so 23 hours gives 0 and no change, while 25 hours gives
                // 1. Abs also accepts a clock moved back by a day or more.
                int timeDiff = (currentDateTime - lastChangeTime).Days;
                if (Math.Abs(timeDiff) > 0)
                {
                    lastChangeTime = currentDateTime;
                    // The random values are written inside one edit, so all of them are saved
                    // before applyWallpaperValues reads them again.
                    LiveWallpaper.Preferences.StartEditing();
                    randomizeWallpaperValues();
                    LiveWallpaper.Preferences.FinishEditing();
                    applyWallpaperValues();
                }
            }
        }

        protected virtual void randomizeWallpaperValues()
        {
            // Random.Range with int bounds excludes the maximum, which gives 0 to Length-1.
            LiveWallpaper.Preferences.SetString(_mainObjectPreferencesKey,
                UnityEngine.Random.Range(0, availableShipNames.Length).ToString());
        }

        protected virtual void applyWallpaperValues()
        {
            StartCoroutine(changeShip(_mainObjectPreferencesKey));
        }

        protected virtual void liveWallpaperOnPreferenceChanged(string key)
        {
            switch (key)
            {
                case _mainObjectPreferencesKey:
                    StartCoroutine(changeShip(_mainObjectPreferencesKey));
                    break;

                case _ChangeWallpaperPreferencesKey:
                    isWallpaperChangeActive =
                        LiveWallpaper.Preferences.GetString(_ChangeWallpaperPreferencesKey, "0") == "1";
                    break;

                case _openSettingsByTapPreferenceKey:
                    openSettingsByMultipleTaps =
                        LiveWallpaper.Preferences.GetString(_openSettingsByTapPreferenceKey, "1") == "1";
                    break;
            }
        }

        /// <summary>
        /// Searches for new ship through preferences and comperes wint current ship.
        /// Pass <paramref name="preferenceName"/> to 
        /// <see cref="M:LiveWallpaper.Preferences.GetString(string, string)"/> as first parameter
        /// </summary>
        /// <param name="preferenceName">Prefernce name</param>
        protected IEnumerator changeShip(string preferenceName)
        {
            // The stored string must parse as an int and fall within availableShipNames. A value
            // equal to currentShipIndex loads nothing.
            int newShipIndex = Convert.ToInt32(LiveWallpaper.Preferences.GetString(preferenceName, "0"));
            if (newShipIndex != currentShipIndex)
            {
                currentShipIndex = newShipIndex;

                yield return null;

                string newShipName = availableShipNames[currentShipIndex];
                var resourceRequest = Resources.LoadAsync<GameObject>(resourceObjectBasePath + newShipName);

                yield return resourceRequest;

                // If no prefab exists at the path, the current ship stays in place.
                if (resourceRequest.asset != null)
                {
                    // Destroys the old ship at once, before the new one is created under
                    // shipHolder at the holder's position and rotation.
                    DestroyImmediate(shipGameObject);
                    shipGameObject = Instantiate(resourceRequest.asset, shipHolder.transform.position, shipHolder.transform.rotation, shipHolder.transform) as GameObject;
                }

                // Frees assets that are no longer referenced, such as the replaced ship prefab.
                yield return Resources.UnloadUnusedAssets();
            }
        }
    }
}
