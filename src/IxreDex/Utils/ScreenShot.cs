using System;
using System.IO;
using UnityEngine;

namespace IxreDex.Utils
{
    public class ScreenShot : MonoBehaviour
    {
        public bool TakeScreenShoot;
        public Camera Camera;
        public int Width = 4096;
        public int Height = 4096;
        public string ButtonToShoot = "k";

        // Start is called before the first frame update
        private void Start()
        {
            if (Camera == null)
            {
                Camera = GetComponent<Camera>();
            }
        }

        public static string ScreenShotName(int width, int height)
        {
            return string.Format("{0}/screenshots/screen_{1}x{2}_{3}.png",
                Application.dataPath, width, height,
                DateTime.Now.ToString("yyyy - MM - dd_HH - mm - ss"));
        }

        private void LateUpdate()
        {
            // The flag can also be set from the inspector, and the key press is ORed in so a
            // pending request is not cleared by a frame without the key.
            TakeScreenShoot |= Input.GetKeyDown(ButtonToShoot);
            if (TakeScreenShoot)
            {
                // Rendering into an offscreen texture lets the image be larger than the screen,
                // 4096x4096 by default; depth buffer is 24 bits.
                RenderTexture rt = new RenderTexture(Width, Height, 24);
                Camera.targetTexture = rt;
                Texture2D screenShot = new Texture2D(Width, Height, TextureFormat.RGB24, false);
                Camera.Render();
                // ReadPixels reads from the active render texture, so it must be set after
                // rendering and before reading.
                RenderTexture.active = rt;
                screenShot.ReadPixels(new Rect(0, 0, Width, Height), 0, 0);
                // Both targets are reset so the camera draws to the screen again on the next
                // frame.
                Camera.targetTexture = null;
                RenderTexture.active = null;
                Destroy(rt);
                byte[] bytes = screenShot.EncodeToPNG();
                Destroy(screenShot);
                string filename = ScreenShotName(Width, Height);

                // The screenshots folder under the data path is made if it does not exist; the
                // timestamp in the name keeps shots from overwriting each other unless two land in
                // the same second.
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                File.WriteAllBytes(filename, bytes);
                Debug.Log(string.Format("Took screenshot to: {0}", filename));
                TakeScreenShoot = false;
            }
        }
    }
}
