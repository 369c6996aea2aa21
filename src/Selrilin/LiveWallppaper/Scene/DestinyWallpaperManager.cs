/*
 * Drives a live wallpaper that shows either a rotating tunnel or a skybox around a ship, with its
 * choices read from the wallpaper's stored string preferences. Awake, applyWallpaperValues and the
 * preference-change handler all go through coroutines that compare each stored index with the
 * current one, and they load a material from Resources only when the two differ, so repeated calls
 * cost little. Those coroutines fill activeTunnelSettings and activeSkyboxSettings, and
 * setTunnelSceneActive and setSkyboxSceneActive read their colors for ambient light. A multi-tap
 * starts changeScene, which fades fadeImage in through Update, swaps the scene while the screen is
 * covered, then fades back out.
 */
using LostPolygon.uLiveWallpaper;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Selrilin.LiveWallppaper.Scene
{
    /// <summary>
    /// Stored as its integer position in the behavior preference: 0 is Tunnel, 1 is Skybox and 2 is
    /// Both. Taps can switch scenes only under Both.
    /// </summary>
    public enum SceneBehavior { Tunnel, Skybox, Both }
    /// <summary>
    /// Names the scene now on screen, which is changed only by setTunnelSceneActive and
    /// setSkyboxSceneActive.
    /// </summary>
    public enum CurrentScene { Tunnel, Skybox }

    /// <summary>
    /// One selectable look. materialName is appended to the matching Resources base path, and color
    /// becomes the ambient light whenever that scene is shown.
    /// </summary>
    [System.Serializable]
    public class MaterialNameAndColor
    {
        public string materialName;
        public Color color;
    }

    public class DestinyWallpaperManager : WallpaperManagerBase
    {
        [Header("Active scene")]
        public CurrentScene ActiveScene = CurrentScene.Tunnel;
        /// <summary>
        /// Switched on and off together with the tunnel renderer's object: on for the tunnel, off
        /// for the skybox.
        /// </summary>
        public GameObject TunnelCamera;

        /// <summary>
        /// Starts at Both, so on the first read a stored 0 counts as a change to Tunnel; 0 is also
        /// what is read when nothing is stored.
        /// </summary>
        public SceneBehavior CurrentSceneBehavior = SceneBehavior.Both;

        protected const string _sceneBehaviorPreferencesKey = "ACTIVE_SCENE_BEHAVIOR";

        [Header("Tunnel")]
        public Renderer tunnelRenderer;

        [Header("Active tunnel settings")]
        [SerializeField] protected string resourceTunnelMaterialBasePath = String.Empty;
        /// <summary>
        /// Set at the end of every changeTunnel run, and one frame in when the index changes.
        /// setTunnelSceneActive reads its color, so it must be set before the tunnel is shown.
        /// </summary>
        protected MaterialNameAndColor activeTunnelSettings;
        [SerializeField] protected MaterialNameAndColor[] tunnelSettings;
        /// <summary>
        /// When this matches the stored value at start, no material is loaded and tunnelRenderer
        /// keeps the material it already has in the scene.
        /// </summary>
        [SerializeField] protected int currentTunnelSettingsIndex = 0;
        protected const string _tunnelPreferencesKey = "TUNNEL_COLOR";

        [Header("Skybox")]
        [SerializeField] protected string resourceSkyboxMaterialBasePath = String.Empty;
        protected MaterialNameAndColor activeSkyboxSettings;
        [SerializeField] protected MaterialNameAndColor[] skyboxSettings;
        [SerializeField] protected int currentSkyboxIndex = 0;
        protected const string _skyboxPreferencesKey = "SKYBOX_MATERIAL";

        [Header("Scene transition settings")]
        public Image fadeImage;
        public Animator shipAnimator;
        public float startFadeDelay = 1.0f;
        /// <summary>
        /// At +1, Update raises fadeImage alpha; at -1, it lowers it.
        /// </summary>
        protected int fadeDirection = 1;
        public float fadeSpeed = 0.5f;
        /// <summary>
        /// While true, Update moves the alpha every frame. changeScene turns it on only for timed
        /// spans of 1/fadeSpeed seconds.
        /// </summary>
        public bool inFadeTransition;

        /// <summary>
        /// Stays true for the whole Both transition so that further multi-taps do not start a
        /// second changeScene.
        /// </summary>
        private bool sceneChanging;


        protected override void Awake()
        {
            base.Awake();
            // StartCoroutine runs each coroutine up to its first yield straight away. An unchanged
            // setting is therefore applied before Awake returns, while a changed one loads over
            // the following frames.
            StartCoroutine(changeTunnel(_tunnelPreferencesKey));
            StartCoroutine(changeSkybox(_skyboxPreferencesKey));
            StartCoroutine(changeSceneBehavior(_sceneBehaviorPreferencesKey));
        }

        #region WallpaperManagerBase overrides

        /// <summary>
        /// Called inside the base class's StartEditing/FinishEditing block. Random.Range with int
        /// bounds excludes the maximum, so each pick is 0 to Length-1. Scene behavior is not
        /// randomized.
        /// </summary>
        protected override void randomizeWallpaperValues()
        {
            base.randomizeWallpaperValues();
            LiveWallpaper.Preferences.SetString(
                _tunnelPreferencesKey, UnityEngine.Random.Range(0, tunnelSettings.Length).ToString());
            LiveWallpaper.Preferences.SetString(
                _skyboxPreferencesKey, UnityEngine.Random.Range(0, skyboxSettings.Length).ToString());
        }

        /// <summary>
        /// Each coroutine reads its preference again, so only values the randomizing actually
        /// changed lead to a load.
        /// </summary>
        protected override void applyWallpaperValues()
        {
            base.applyWallpaperValues();
            StartCoroutine(changeTunnel(_tunnelPreferencesKey));
            StartCoroutine(changeSceneBehavior(_sceneBehaviorPreferencesKey));
            StartCoroutine(changeSkybox(_skyboxPreferencesKey));
        }

        /// <summary>
        /// Does not call the base handler, so the ship, change-wallpaper and tap cases are repeated
        /// here. Keys not listed are ignored.
        /// </summary>
        protected override void liveWallpaperOnPreferenceChanged(string key)
        {
            switch (key)
            {
                case _mainObjectPreferencesKey:
                    StartCoroutine(changeShip(_mainObjectPreferencesKey));
                    break;

                case _tunnelPreferencesKey:
                    StartCoroutine(changeTunnel(_tunnelPreferencesKey));
                    break;

                case _ChangeWallpaperPreferencesKey:
                    isWallpaperChangeActive =
                        LiveWallpaper.Preferences.GetString(_ChangeWallpaperPreferencesKey, "0") == "1";
                    break;

                case _openSettingsByTapPreferenceKey:
                    openSettingsByMultipleTaps =
                        LiveWallpaper.Preferences.GetString(_openSettingsByTapPreferenceKey, "1") == "1";
                    break;

                case _sceneBehaviorPreferencesKey:
                    StartCoroutine(changeSceneBehavior(_sceneBehaviorPreferencesKey));
                    break;

                case _skyboxPreferencesKey:
                    StartCoroutine(changeSkybox(_skyboxPreferencesKey));
                    break;
            }
        }

        /// <summary>
        /// Searches for new color scheme tunnel through preferences and comperes wint current scheme.
        /// Pass <paramref name="preferenceName"/> to 
        /// <see cref="M:LiveWallpaper.Preferences.GetString(string, string)"/> as first parameter
        /// </summary>
        /// <param name="preferenceName">Prefernce name</param>
        protected IEnumerator changeTunnel(string preferenceName)
        {
            // The stored string must parse as an int, because Convert throws otherwise, and it
            // must be a valid index into tunnelSettings.
            int newIndex = Convert.ToInt32(LiveWallpaper.Preferences.GetString(preferenceName, "0"));
            if (newIndex != currentTunnelSettingsIndex)
            {
                // Recorded before loading, so a request that comes in during the load compares
                // against the new index.
                currentTunnelSettingsIndex = newIndex;

                // Waits one frame before reading the array and starting the load.
                yield return null;

                activeTunnelSettings = tunnelSettings[currentTunnelSettingsIndex];
                var resourceRequest = Resources.LoadAsync<Material>(resourceTunnelMaterialBasePath + activeTunnelSettings.materialName);

                yield return resourceRequest;

                // If no material exists at that path, the renderer keeps its old material while
                // the index stays updated.
                if (resourceRequest.asset != null)
                {
                    tunnelRenderer.material = (Material)resourceRequest.asset;
                    // Ambient light follows the tunnel only while the tunnel is on screen.
                    // Otherwise setTunnelSceneActive applies the color on the next switch.
                    if (ActiveScene == CurrentScene.Tunnel)
                    {
                        RenderSettings.ambientLight = activeTunnelSettings.color;
                        DynamicGI.UpdateEnvironment();
                    }
                }

                // Releases assets that nothing references any more, such as the material just
                // replaced.
                yield return Resources.UnloadUnusedAssets();
            }
            // Runs on both paths, so the ambient color is ready even when nothing was loaded.
            activeTunnelSettings = tunnelSettings[currentTunnelSettingsIndex];
        }

        /// <summary>
        /// Handles live wallpaper's MultiTapDetected event. Opens settings in preview or switches the scene by multiple taps.
        /// </summary>
        /// <param name="lastTapPosition">Last tap position.</param>
        protected override void liveWallpaperOnMultytapDetected(Vector2 lastTapPosition)
        {
            // In the preview with tap-to-settings on, taps open settings. Everywhere else they
            // start changeScene, but only if no transition is already running.
            if (LiveWallpaper.IsPreview && openSettingsByMultipleTaps)
            {
                LiveWallpaper.StartDefaultSettingsActivity();
            }
            else
            {
                if (!sceneChanging)
                {
                    StartCoroutine(changeScene());
                }
            }
        }

        protected IEnumerator changeSceneBehavior(string preferenceName)
        {
            // The integer is cast straight to the enum. A value outside 0 to 2 matches no case
            // below, and the scene stays as it is.
            SceneBehavior newSceneBehavior = (SceneBehavior)Convert.ToInt32(LiveWallpaper.Preferences.GetString(preferenceName, "0"));
            if (newSceneBehavior != CurrentSceneBehavior)
            {
                CurrentSceneBehavior = newSceneBehavior;

                yield return null;

                switch (CurrentSceneBehavior)
                {
                    // Both keeps whichever scene is currently showing.
                    case SceneBehavior.Both:
                        {
                            yield break;
                        }

                    case SceneBehavior.Tunnel:
                        {
                            // If the skybox is showing, forces the tunnel and restarts the ship
                            // animation. One frame later it clears any fade overlay left by an
                            // interrupted changeScene.
                            if (ActiveScene == CurrentScene.Skybox)
                            {
                                setTunnelSceneActive();
                                shipAnimator.SetTrigger("ResetFly");
                                yield return null;
                                removeFadeImmediately();
                            }
                            yield break;
                        }

                    case SceneBehavior.Skybox:
                        {
                            // Mirrors the Tunnel case, forcing the skybox when the tunnel is on
                            // screen.
                            if (ActiveScene == CurrentScene.Tunnel)
                            {
                                setSkyboxSceneActive();
                                shipAnimator.SetTrigger("ResetFly");
                                yield return null;
                                removeFadeImmediately();
                            }
                            yield break;
                        }
                }
            }
        }

        protected IEnumerator changeScene()
        {
            yield return null;

            // Only Both does anything. Example with fadeSpeed 0.5: after startFadeDelay, alpha
            // rises by 0.5 × deltaTime each frame for 1/0.5 = 2 seconds, and then it is snapped to
            // exactly 1 because frame timing rarely lands on it. The scene is swapped while the
            // screen is fully covered, and the same 2-second fade runs back to 0.
            switch (CurrentSceneBehavior)
            {
                case SceneBehavior.Skybox:
                case SceneBehavior.Tunnel:
                    {
                        yield break;
                    }
                case SceneBehavior.Both:
                    {
                        sceneChanging = true;
                        if (ActiveScene != CurrentScene.Tunnel)
                        {
                            // EndFly fires only when leaving the skybox. StartFly follows in both
                            // directions once the screen is covered.
                            shipAnimator.SetTrigger("EndFly");
                        }

                        // The overlay's alpha starts wherever the last transition left it, which
                        // is 0 after a completed run or after removeFadeImmediately.
                        fadeImage.gameObject.SetActive(true);
                        yield return new WaitForSeconds(startFadeDelay);

                        inFadeTransition = true;
                        fadeDirection = 1;
                        yield return new WaitForSeconds(1.0f / fadeSpeed);
                        inFadeTransition = false;
                        setFadeImmediately(1.0f);
                        yield return null;

                        shipAnimator.SetTrigger("StartFly");
                        // Checked again because the behavior preference may have changed during
                        // the waits. If it has, the fade still finishes but no swap takes place.
                        if (CurrentSceneBehavior == SceneBehavior.Both)
                        {
                            if (ActiveScene == CurrentScene.Tunnel)
                            {
                                setSkyboxSceneActive();
                            }
                            else
                            {
                                setTunnelSceneActive();
                            }
                        }
                        yield return null;

                        fadeDirection = -1;
                        inFadeTransition = true;
                        yield return new WaitForSeconds(1.0f / fadeSpeed);
                        inFadeTransition = false;
                        setFadeImmediately(0.0f);
                        // Hides the overlay and releases the guard, so the next multi-tap can
                        // start a new transition.
                        fadeImage.gameObject.SetActive(false);
                        sceneChanging = false;
                        yield break;
                    }
            }

        }

        /// <summary>
        /// Shows the tunnel and applies its ambient color from activeTunnelSettings, which
        /// changeTunnel must already have filled.
        /// </summary>
        protected void setTunnelSceneActive()
        {
            tunnelRenderer.gameObject.SetActive(true);
            TunnelCamera.SetActive(true);
            ActiveScene = CurrentScene.Tunnel;
            RenderSettings.ambientLight = activeTunnelSettings.color;
            DynamicGI.UpdateEnvironment();
        }

        /// <summary>
        /// Hides the tunnel so the skybox is seen, then applies the skybox color from
        /// activeSkyboxSettings.
        /// </summary>
        protected void setSkyboxSceneActive()
        {
            tunnelRenderer.gameObject.SetActive(false);
            TunnelCamera.SetActive(false);
            ActiveScene = CurrentScene.Skybox;
            RenderSettings.ambientLight = activeSkyboxSettings.color;
            DynamicGI.UpdateEnvironment();
        }
        /// <summary>
        /// Searches for new color scheme skybox through preferences and comperes wint current scheme.
        /// Pass <paramref name="preferenceName"/> to 
        /// <see cref="M:LiveWallpaper.Preferences.GetString(string, string)"/> as first parameter
        /// </summary>
        /// <param name="preferenceName">Prefernce name</param>
        protected IEnumerator changeSkybox(string preferenceName)
        {
            // Follows the same flow as changeTunnel, using skyboxSettings. The loaded material
            // always replaces RenderSettings.skybox, but ambient light changes only while the
            // skybox scene is active.
            int newSkyboxIndex = Convert.ToInt32(LiveWallpaper.Preferences.GetString(preferenceName, "0"));
            if (newSkyboxIndex != currentSkyboxIndex)
            {
                currentSkyboxIndex = newSkyboxIndex;

                yield return null;

                activeSkyboxSettings = skyboxSettings[currentSkyboxIndex];
                var resourceRequest = Resources.LoadAsync<Material>(resourceSkyboxMaterialBasePath + activeSkyboxSettings.materialName);

                yield return resourceRequest;

                if (resourceRequest.asset != null)
                {
                    RenderSettings.skybox = (Material)resourceRequest.asset;
                    if (ActiveScene == CurrentScene.Skybox)
                    {
                        RenderSettings.ambientLight = activeSkyboxSettings.color;
                        DynamicGI.UpdateEnvironment();
                    }
                }

                yield return Resources.UnloadUnusedAssets();
            }
            // Runs on both paths, so setSkyboxSceneActive always has a color to use.
            activeSkyboxSettings = skyboxSettings[currentSkyboxIndex];
        }


        #endregion WallpaperManagerBase overrides

        private void Update()
        {
            if (inFadeTransition)
            {
                var c = fadeImage.color;
                // Clamping keeps alpha within 0 to 1, so frames beyond 1/fadeSpeed seconds cannot
                // overshoot.
                c.a = Mathf.Clamp01(c.a + fadeDirection * fadeSpeed * Time.deltaTime);
                fadeImage.color = c;
            }
        }

        /// <summary>
        /// Stops Update's fading and clears the overlay at once, even partway through a changeScene
        /// fade.
        /// </summary>
        protected void removeFadeImmediately()
        {
            inFadeTransition = false;
            var c = fadeImage.color;
            c.a = 0.0f;
            fadeImage.color = c;
            fadeImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sets alpha exactly, leaving inFadeTransition and the overlay's active state untouched.
        /// </summary>
        protected void setFadeImmediately(float alpha)
        {
            var c = fadeImage.color;
            c.a = alpha;
            fadeImage.color = c;
        }
    }
}
