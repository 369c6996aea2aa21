using IxreDex.Utils;
using LostPolygon.uLiveWallpaper;
using Selrilin.LiveWallppaper.Scene;
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Selrilin.LiveWallppaper.Example
{
    /// <summary>
    /// The wallpaper's scene, built in code as the engine's loader would build it: the objects
    /// inactive, their serialized fields set, then activated. Commands play the phone's and the
    /// user's part.
    /// </summary>
    public class WallpaperScene
    {
        public const float FrameTime = 1.0f / 30.0f;
        public const string Usage =
            "usage: pref KEY VALUE | tap | preview on|off | visible on|off | tilt X | key K | wait SECONDS";

        public static readonly string[] ShipNames = { "Ship0", "Ship1" };
        public static readonly MaterialNameAndColor[] TunnelSettings =
        {
            new MaterialNameAndColor { materialName = "TunnelBlue", color = new Color(0.1f, 0.2f, 0.6f) },
            new MaterialNameAndColor { materialName = "TunnelRed", color = new Color(0.6f, 0.1f, 0.1f) }
        };
        public static readonly MaterialNameAndColor[] SkyboxSettings =
        {
            new MaterialNameAndColor { materialName = "Nebula", color = new Color(0.3f, 0.2f, 0.4f) },
            new MaterialNameAndColor { materialName = "Stars", color = new Color(0.8f, 0.8f, 0.9f) }
        };

        public readonly GameObject shipHolder;
        public readonly Animator shipAnimator;
        public readonly WallpaperManagerBase manager;
        public readonly GameObject tunnel, tunnelCamera, fade;

        /// <param name="managerType">DestinyWallpaperManager, WallpaperManagerWithSkybox or a
        /// subclass of either.</param>
        public WallpaperScene(Type managerType)
        {
            var root = new GameObject("Scene");
            root.SetActive(false);
            child(root, "Main Camera", typeof(Camera), typeof(ScreenShot));
            shipHolder = child(root, "Ship Holder", typeof(Animator), typeof(ShipController));
            shipAnimator = shipHolder.GetComponent<Animator>();
            var firstShip = UnityEngine.Object.Instantiate(load<GameObject>("Ships/" + ShipNames[0]),
                shipHolder.transform.position, shipHolder.transform.rotation, shipHolder.transform);
            manager = (WallpaperManagerBase)child(root, "Wallpaper Manager").AddComponent(managerType);
            Set(manager, "shipHolder", shipHolder);
            Set(manager, "shipGameObject", firstShip);
            Set(manager, "availableShipNames", ShipNames);
            Set(manager, "resourceObjectBasePath", "Ships/");
            if (manager is DestinyWallpaperManager destiny)
            {
                tunnel = child(root, "Tunnel", typeof(Renderer), typeof(TunnelRotator));
                tunnelCamera = child(root, "Tunnel Camera", typeof(Camera));
                fade = child(root, "Fade", typeof(Image));
                fade.SetActive(false);
                fade.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
                // The scene starts with the first tunnel and skybox and the tunnel's light.
                tunnel.GetComponent<Renderer>().material = load<Material>("Tunnels/" + TunnelSettings[0].materialName);
                RenderSettings.skybox = load<Material>("Skyboxes/" + SkyboxSettings[0].materialName);
                RenderSettings.ambientLight = TunnelSettings[0].color;
                destiny.tunnelRenderer = tunnel.GetComponent<Renderer>();
                destiny.TunnelCamera = tunnelCamera;
                destiny.fadeImage = fade.GetComponent<Image>();
                destiny.shipAnimator = shipAnimator;
                Set(destiny, "tunnelSettings", TunnelSettings);
                Set(destiny, "skyboxSettings", SkyboxSettings);
                Set(destiny, "resourceTunnelMaterialBasePath", "Tunnels/");
                Set(destiny, "resourceSkyboxMaterialBasePath", "Skyboxes/");
            }
            else
            {
                RenderSettings.skybox = load<Material>("Skyboxes/0");
                Set(manager, "skyboxesCount", 2);
                Set(manager, "resourceSkyboxBasePath", "Skyboxes/");
            }
            root.SetActive(true);
        }

        /// <summary>
        /// Sets a serialized field, public or not, as the engine's loader does.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, value);
        }

        /// <summary>
        /// Runs frames at 30 frames a second for the given time.
        /// </summary>
        public static void Wait(float seconds)
        {
            for (int i = 0; i < (int)Math.Round(seconds / FrameTime); i++)
            {
                EngineLoop.RunFrame(FrameTime);
            }
        }

        /// <summary>
        /// Carries out one command line and returns what a person would see then, or the usage.
        /// </summary>
        public string Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : String.Empty;
            string value = words.Length > 1 ? words[1] : null;
            bool onOff = value == "on" || value == "off";
            float number;
            bool isNumber = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            switch (command)
            {
                case "pref" when words.Length > 2:
                    LiveWallpaper.StoreFromSettings(value, words[2]);
                    break;
                case "tap":
                    LiveWallpaper.RaiseMultiTapDetected(new Vector2(0.0f, 0.0f));
                    break;
                case "preview" when onOff:
                    LiveWallpaper.IsPreview = value == "on";
                    break;
                case "visible" when onOff:
                    LiveWallpaper.RaiseVisibilityChanged(value == "on");
                    break;
                case "tilt" when isNumber:
                    Input.acceleration = new Vector3(number, 0.0f, 0.0f);
                    break;
                case "key" when value != null:
                    Input.PressKey(value);
                    break;
                case "wait" when isNumber:
                    Wait(number);
                    break;
                default:
                    return Usage;
            }
            return Describe();
        }

        /// <summary>
        /// One line with what a person would see, for each part that the variant has.
        /// </summary>
        public string Describe()
        {
            string ship = shipHolder.transform.childCount > 0 ? shipHolder.transform.GetChild(0).gameObject.name : "none";
            string skybox = RenderSettings.skybox?.name ?? "none";
            string tilt = shipAnimator.GetFloat("Tilt").ToString("F2", CultureInfo.InvariantCulture);
            if (!(manager is DestinyWallpaperManager destiny))
            {
                return string.Format("ship={0} skybox={1} tilt={2}", ship, skybox, tilt);
            }
            Image fadeImage = fade.GetComponent<Image>();
            return string.Format(CultureInfo.InvariantCulture,
                "scene={0} ship={1} tunnel={2} skybox={3} ambient={4} fade={5:F2} {6} tunnelY={7:F1} tilt={8}",
                destiny.ActiveScene, ship, tunnel.GetComponent<Renderer>().material?.name ?? "none", skybox,
                RenderSettings.ambientLight, fadeImage.color.a, fade.activeSelf ? "shown" : "hidden",
                tunnel.transform.rotation.eulerAngles.y, tilt);
        }

        private static GameObject child(GameObject parent, string name, params Type[] components)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.parent = parent.transform;
            foreach (Type type in components)
            {
                gameObject.AddComponent(type);
            }
            return gameObject;
        }

        private static T load<T>(string path) where T : UnityEngine.Object
        {
            return (T)Resources.LoadAsync<T>(path).asset;
        }
    }
}
