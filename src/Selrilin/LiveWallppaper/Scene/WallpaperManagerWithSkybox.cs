/*
 * Adds a skybox choice to the base manager, where the stored preference string itself is the
 * resource name under resourceSkyboxBasePath. Each override calls the base first and then handles
 * the skybox key. changeSkybox loads and applies a material only when the stored key differs from
 * activeSkyboxKey.
 */
using LostPolygon.uLiveWallpaper;
using System;
using System.Collections;
using UnityEngine;

namespace Selrilin.LiveWallppaper.Scene
{
    public class WallpaperManagerWithSkybox : WallpaperManagerBase
    {
        /// <summary>
        /// Because this is not const, it cannot be a switch case, so it is matched with an if after
        /// the base switch.
        /// </summary>
        protected string _skyboxObjectPreferencesKey = "Skybox_Index";
        [Header("Avaliable skyboxes")]
        [SerializeField] protected string resourceSkyboxBasePath = String.Empty;
        /// <summary>
        /// Equals defaultSkyboxPreferenceValue by default, so with nothing stored no skybox is
        /// loaded and the scene keeps its own skybox.
        /// </summary>
        [SerializeField] protected string activeSkyboxKey = "0";
        /// <summary>
        /// Randomizing picks 0 to skyboxesCount-1, so materials named with each of those numbers
        /// need to exist.
        /// </summary>
        [SerializeField, Range(1, 99)] protected int skyboxesCount = 1;
        [SerializeField] protected string defaultSkyboxPreferenceValue = "0";


        protected override void Awake()
        {
            base.Awake();
            StartCoroutine(changeSkybox(_skyboxObjectPreferencesKey, defaultSkyboxPreferenceValue));
        }

        protected override void liveWallpaperOnPreferenceChanged(string key)
        {
            base.liveWallpaperOnPreferenceChanged(key);

            if (key == _skyboxObjectPreferencesKey)
            {
                StartCoroutine(changeSkybox(_skyboxObjectPreferencesKey, defaultSkyboxPreferenceValue));
                return;
            }

        }

        protected override void randomizeWallpaperValues()
        {
            base.randomizeWallpaperValues();

            LiveWallpaper.Preferences.SetString(_skyboxObjectPreferencesKey,
                UnityEngine.Random.Range(0, skyboxesCount).ToString());

        }

        protected override void applyWallpaperValues()
        {
            base.applyWallpaperValues();

            StartCoroutine(changeSkybox(_skyboxObjectPreferencesKey, defaultSkyboxPreferenceValue));
        }

        /// <summary>
        /// Searches for new skybox through preferences and comperes wint current skybox.
        /// Pass <paramref name="preferenceName"/> to 
        /// <see cref="M:LiveWallpaper.Preferences.GetString(string, string)"/> as first parameter
        /// </summary>
        /// <param name="preferenceName">Prefernce name</param>
        protected IEnumerator changeSkybox(string preferenceName, string defaultValue)
        {
            // The value is used as text without parsing, so a stored "3" loads
            // resourceSkyboxBasePath + "3".
            string newKey = LiveWallpaper.Preferences.GetString(preferenceName, defaultValue);
            if (newKey != activeSkyboxKey)
            {
                activeSkyboxKey = newKey;

                yield return null;

                var resourceRequest = Resources.LoadAsync<Material>(resourceSkyboxBasePath + activeSkyboxKey);

                yield return resourceRequest;

                if (resourceRequest.asset != null)
                {
                    RenderSettings.skybox = (Material)resourceRequest.asset;
                    // Ambient lighting is refreshed from the new skybox on every change.
                    DynamicGI.UpdateEnvironment();
                }

                yield return Resources.UnloadUnusedAssets();
            }
        }
    }
}
