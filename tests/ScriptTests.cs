/*
 * Tests single behaviours on bare GameObjects without a WallpaperScene: ScreenShot writing a PNG
 * on a key press, TunnelRotator turning the tunnel, and ShipController setting the tilt from
 * acceleration. Frames are advanced with EngineLoop.RunFrame or WallpaperScene.Wait.
 */
using IxreDex.Utils;
using Selrilin.LiveWallppaper.Example;
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Selrilin.LiveWallppaper.Tests
{
    public class ScriptTests : SceneTest
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void KeyPressSavesScreenshotOfSetSizeNextFrame(bool folderExists)
        {
            // A fresh temporary folder holds no PNGs yet. The two theory cases check that the
            // screenshots folder is used whether or not it already exists.
            Application.dataPath = Directory.CreateTempSubdirectory().FullName;
            if (folderExists)
            {
                Directory.CreateDirectory(Path.Combine(Application.dataPath, "screenshots"));
            }
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            var screenShot = camera.AddComponent<ScreenShot>();
            screenShot.Width = 8;
            screenShot.Height = 6;

            EngineLoop.RunFrame(WallpaperScene.FrameTime);
            Assert.Empty(Directory.GetFiles(Application.dataPath, "*.png", SearchOption.AllDirectories));
            // The name is computed both before and after the frame, and the file may match either
            // one, since the name can change between the two calls.
            string before = ScreenShot.ScreenShotName(8, 6);
            Input.PressKey("k");
            EngineLoop.RunFrame(WallpaperScene.FrameTime);

            string file = Assert.Single(Directory.GetFiles(Path.Combine(Application.dataPath, "screenshots")));
            Assert.Contains(file, new[] { before, ScreenShot.ScreenShotName(8, 6) });
            byte[] png = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
            // The IHDR chunk holds width and height as big-endian integers.
            Assert.Equal(8, png[19]);
            // Width 8 and height 6 each fit in one byte, so the last byte of each four-byte field
            // (offsets 19 and 23) holds the whole value.
            Assert.Equal(6, png[23]);
            // The flag is cleared once the shot is saved.
            Assert.False(screenShot.TakeScreenShoot);
        }

        [Fact]
        public void TunnelTurnsAroundYAndClearsXAndZ()
        {
            var tunnel = new GameObject("Tunnel");
            tunnel.transform.rotation = Quaternion.Euler(10.0f, 20.0f, 30.0f);
            tunnel.AddComponent<TunnelRotator>();

            // Yaw goes from 20 to 80 degrees over one second of frames, which is 60 degrees per
            // second, while the starting X of 10 and Z of 30 are reset to zero.
            WallpaperScene.Wait(1.0f);

            Vector3 angles = tunnel.transform.rotation.eulerAngles;
            Assert.Equal(80.0f, angles.y, 2);
            Assert.Equal(0.0f, angles.x);
            Assert.Equal(0.0f, angles.z);
        }

        [Theory]
        [InlineData(0.3f, 0.6f)]
        [InlineData(0.9f, 1.0f)]
        public void ShipTiltFollowsClampedAcceleration(float accelerationX, float tilt)
        {
            var ship = new GameObject("Ship Holder");
            ship.AddComponent<ShipController>();
            Input.acceleration = new Vector3(accelerationX, 0.0f, 0.0f);

            // Ten seconds of frames let the animator value reach the tilt for the held
            // acceleration.
            WallpaperScene.Wait(10.0f);

            Assert.Equal(tilt, ship.GetComponent<Animator>().GetFloat("Tilt"), 3);
        }
    }
}
