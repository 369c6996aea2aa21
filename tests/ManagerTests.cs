/*
 * Tests build a WallpaperScene around a given manager type and drive it with text commands:
 * preference changes, waits, taps, and visibility and preview switches. They then check the ship
 * holder's child, the tunnel and fade objects, render settings and stored preferences. Two private
 * subclasses let the daily-change test push the last change time back two days. Preferences are
 * read back through LiveWallpaper.Preferences with a null default, so an unwritten key shows as
 * null. The SceneTest constructor resets the engine loop, plug-in state and input before each
 * test.
 */
using LostPolygon.uLiveWallpaper;
using Selrilin.LiveWallppaper.Example;
using Selrilin.LiveWallppaper.Scene;
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Selrilin.LiveWallppaper.Tests
{
    public class ManagerTests : SceneTest
    {
        /// <summary>
        /// Setting lastChangeTime two days back makes the next "visible on" count as more than a
        /// day since the last change, so new values get written.
        /// </summary>
        private class AgedDestinyManager : DestinyWallpaperManager
        {
            public void Age()
            {
                lastChangeTime = DateTime.Now.AddDays(-2);
            }
        }

        private class AgedSkyboxManager : WallpaperManagerWithSkybox
        {
            public void Age()
            {
                lastChangeTime = DateTime.Now.AddDays(-2);
            }
        }

        /// <summary>
        /// Fails unless exactly one ship is under the holder, which catches a swap that leaves the
        /// old ship attached. It then returns that ship's name, such as "Ship1(Clone)" for an
        /// instantiated prefab.
        /// </summary>
        private static string ship(WallpaperScene scene)
        {
            Assert.Equal(1, scene.shipHolder.transform.childCount);
            return scene.shipHolder.transform.GetChild(0).gameObject.name;
        }

        private static string preference(string key)
        {
            return LiveWallpaper.Preferences.GetString(key, null);
        }

        [Fact]
        public void ShipModelSwapsShipUnlessItsAssetIsMissing()
        {
            var scene = new WallpaperScene(typeof(DestinyWallpaperManager));
            Transform firstShip = scene.shipHolder.transform.GetChild(0);

            // Index 1 picks the second ship. After the wait, its clone is the holder's only child
            // and the first ship has been detached.
            scene.Execute("pref SHIP_MODEL 1");
            scene.Execute("wait 0.2");
            Assert.Equal("Ship1(Clone)", ship(scene));
            Assert.Null(firstShip.parent);

            Transform secondShip = scene.shipHolder.transform.GetChild(0);
            // Index 2 now points at a name with no asset, so the expected outcome is that the
            // current ship object stays in place.
            WallpaperScene.Set(scene.manager, "availableShipNames", new[] { "Ship0", "Ship1", "NoSuchShip" });
            scene.Execute("pref SHIP_MODEL 2");
            scene.Execute("wait 0.2");
            Assert.Same(secondShip, scene.shipHolder.transform.GetChild(0));
        }

        [Fact]
        public void TapsInPreviewOpenSettingsOnlyWhileEnabled()
        {
            var scene = new WallpaperScene(typeof(DestinyWallpaperManager));
            scene.Execute("preview on");
            // Counts are compared with this baseline rather than with zero.
            int opened = LiveWallpaper.SettingsActivityStarts;

            scene.Execute("tap");
            Assert.Equal(opened + 1, LiveWallpaper.SettingsActivityStarts);

            // With the preference off, a tap in preview leaves the count at the baseline plus one.
            scene.Execute("pref OPEN_SETTINGS_BY_TAPS 0");
            scene.Execute("tap");
            Assert.Equal(opened + 1, LiveWallpaper.SettingsActivityStarts);
        }

        [Theory]
        [InlineData(typeof(AgedDestinyManager))]
        [InlineData(typeof(AgedSkyboxManager))]
        public void DailyChangeWritesAndAppliesNewValuesOnlyAfterADay(Type managerType)
        {
            var scene = new WallpaperScene(managerType);
            scene.Execute("pref Change_Wallpaper 1");

            // Without aging, a visible event writes no SHIP_MODEL value because less than a day
            // has passed.
            scene.Execute("visible on");
            Assert.Null(preference("SHIP_MODEL"));

            // Age is found by reflection because the theory parameter can be either subclass, and
            // each declares its own Age.
            managerType.GetMethod("Age").Invoke(scene.manager, null);
            scene.Execute("visible on");
            scene.Execute("wait 0.2");

            // Each written index must match what is shown: SHIP_MODEL indexes ShipNames, and the
            // clone carries that name plus "(Clone)".
            int shipIndex = int.Parse(preference("SHIP_MODEL"));
            Assert.Equal(WallpaperScene.ShipNames[shipIndex] + "(Clone)", ship(scene));
            if (scene.manager is DestinyWallpaperManager)
            {
                int tunnelIndex = int.Parse(preference("TUNNEL_COLOR"));
                Assert.Equal(WallpaperScene.TunnelSettings[tunnelIndex].materialName, scene.tunnel.GetComponent<Renderer>().material.name);
                int skyboxIndex = int.Parse(preference("SKYBOX_MATERIAL"));
                Assert.Equal(WallpaperScene.SkyboxSettings[skyboxIndex].materialName, RenderSettings.skybox.name);
            }
            else
            {
                // The skybox manager stores Skybox_Index as 0 or 1, and the applied skybox
                // material is named by that same digit.
                Assert.InRange(int.Parse(preference("Skybox_Index")), 0, 1);
                Assert.Equal(preference("Skybox_Index"), RenderSettings.skybox.name);
            }
        }

        [Fact]
        public void SkyboxIndexNamesTheSkyboxMaterial()
        {
            var scene = new WallpaperScene(typeof(WallpaperManagerWithSkybox));

            scene.Execute("pref Skybox_Index 1");
            scene.Execute("wait 0.2");

            Assert.Equal("1", RenderSettings.skybox.name);
        }

        [Fact]
        public void TunnelColourSetsMaterialAndAmbientWhileTunnelShows()
        {
            var scene = new WallpaperScene(typeof(DestinyWallpaperManager));

            scene.Execute("pref TUNNEL_COLOR 1");
            scene.Execute("wait 0.2");

            // Index 1 maps to the TunnelRed material, and the colour of TunnelSettings[1] becomes
            // the ambient light.
            Assert.Equal("TunnelRed", scene.tunnel.GetComponent<Renderer>().material.name);
            Assert.Equal(WallpaperScene.TunnelSettings[1].color, RenderSettings.ambientLight);
        }

        [Fact]
        public void SkyboxSchemeSetsSkyboxButKeepsTunnelAmbient()
        {
            var scene = new WallpaperScene(typeof(DestinyWallpaperManager));

            scene.Execute("pref SKYBOX_MATERIAL 1");
            scene.Execute("wait 0.2");

            Assert.Equal("Stars", RenderSettings.skybox.name);
            // The tunnel scene is still active, so ambient stays at tunnel colour 0 even though
            // the skybox material changed to Stars.
            Assert.Equal(WallpaperScene.TunnelSettings[0].color, RenderSettings.ambientLight);
        }

        [Fact]
        public void SceneBehaviourShowsOneSceneAndIgnoresNonNumbers()
        {
            var scene = new WallpaperScene(typeof(DestinyWallpaperManager));
            var manager = (DestinyWallpaperManager)scene.manager;

            // Behaviour 1 shows only the skybox scene: tunnel, tunnel camera and fade are off,
            // ambient comes from SkyboxSettings[0], and the ship gets a single ResetFly trigger.
            scene.Execute("pref ACTIVE_SCENE_BEHAVIOR 1");
            scene.Execute("wait 0.2");
            Assert.Equal(CurrentScene.Skybox, manager.ActiveScene);
            Assert.False(scene.tunnel.activeSelf);
            Assert.False(scene.tunnelCamera.activeSelf);
            Assert.False(scene.fade.activeSelf);
            Assert.Equal(WallpaperScene.SkyboxSettings[0].color, RenderSettings.ambientLight);
            Assert.Equal(new[] { "ResetFly" }, scene.shipAnimator.triggers);

            // Execute returns the scene description, so equal text shows that a non-numeric value
            // changed nothing.
            string before = scene.Describe();
            Assert.Equal(before, scene.Execute("pref ACTIVE_SCENE_BEHAVIOR x"));

            scene.Execute("pref ACTIVE_SCENE_BEHAVIOR 0");
            scene.Execute("wait 0.2");
            Assert.Equal(CurrentScene.Tunnel, manager.ActiveScene);
            Assert.True(scene.tunnel.activeSelf);
            Assert.True(scene.tunnelCamera.activeSelf);
            Assert.Equal(WallpaperScene.TunnelSettings[0].color, RenderSettings.ambientLight);
        }

        [Fact]
        public void TapFadesToOtherSceneOnceAndBack()
        {
            var scene = new WallpaperScene(typeof(DestinyWallpaperManager));
            var manager = (DestinyWallpaperManager)scene.manager;
            Image fade = scene.fade.GetComponent<Image>();
            // Behaviour 2 lets taps switch between the tunnel and skybox scenes through a fade.
            scene.Execute("pref ACTIVE_SCENE_BEHAVIOR 2");
            scene.Execute("wait 0.2");

            scene.Execute("tap");
            scene.Execute("wait 0.5");
            // This tap falls during the first fade, and the later checks show that only one switch
            // took place.
            scene.Execute("tap");
            // Halfway through the fade in: a second after the start delay, at fadeSpeed 0.5.
            scene.Execute("wait 1.5");
            Assert.True(scene.fade.activeSelf);
            Assert.InRange(fade.color.a, 0.4f, 0.6f);
            // Switched, and halfway through the fade out.
            scene.Execute("wait 2");
            Assert.Equal(CurrentScene.Skybox, manager.ActiveScene);
            Assert.InRange(fade.color.a, 0.4f, 0.6f);
            // Timeline from the first tap: a 1 s delay, then the fade-in reaches alpha 1 at 3 s
            // and the scene switches. The fade-out is at alpha 0.5 at 4 s and 0 at 5 s, so by 5.5
            // s the fade object is off.
            scene.Execute("wait 1.5");
            Assert.False(scene.fade.activeSelf);
            Assert.Equal(0.0f, fade.color.a);
            Assert.Equal(new[] { "StartFly" }, scene.shipAnimator.triggers);

            // The return trip takes the same five seconds, so 5.5 s is enough to land back in the
            // tunnel, after which the ship records EndFly and another StartFly.
            scene.Execute("tap");
            scene.Execute("wait 5.5");
            Assert.Equal(CurrentScene.Tunnel, manager.ActiveScene);
            Assert.True(scene.tunnel.activeSelf);
            Assert.Equal(new[] { "StartFly", "EndFly", "StartFly" }, scene.shipAnimator.triggers);
        }
    }
}
