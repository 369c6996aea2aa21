// Stand-in for the Unity engine's assets, loading, rendering and animation; not the engine and no
// renderer. Written from the callers in src/.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// The project's Assets folder: Assets under the current directory unless the host sets
        /// another.
        /// </summary>
        public static string dataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Loads finish when they are asked for, so an operation is always done.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone => true;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Loads dataPath/Resources/path.* (any extension) as an asset named after the file; the
        /// art is blank, so the file's content is not read. No such file gives a null asset.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            string file = Path.Combine(Application.dataPath, "Resources", path);
            string folder = Path.GetDirectoryName(file);
            var request = new ResourceRequest();
            if (Directory.Exists(folder) && Directory.GetFiles(folder, Path.GetFileName(file) + ".*").Length > 0)
            {
                request.asset = (T)Activator.CreateInstance(typeof(T), true);
                request.asset.name = Path.GetFileName(file);
            }
            return request;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }

    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }

        public static Material skybox { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Nothing to do: there is no lighting here.
        /// </summary>
        public static void UpdateEnvironment()
        {
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        /// <summary>
        /// Stand-in only: the triggers set, in order, for the host to read back.
        /// </summary>
        public readonly List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0.0f;
        }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }

        /// <summary>
        /// No renderer here: the target is filled with the ambient colour.
        /// </summary>
        public void Render()
        {
            targetTexture?.fill(RenderSettings.ambientLight);
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    /// <summary>
    /// Pixels are kept as 8-bit red, green and blue, row by row.
    /// </summary>
    public class Texture : Object
    {
        internal readonly byte[] pixels;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }

        public int width { get; }

        public int height { get; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
        }

        public static RenderTexture active { get; set; }

        internal void fill(Color color)
        {
            byte[] rgb = { toByte(color.r), toByte(color.g), toByte(color.b) };
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = rgb[i % 3];
            }
        }

        private static byte toByte(float value)
        {
            return (byte)Math.Round(Mathf.Clamp01(value) * 255.0f);
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height)
        {
        }

        /// <summary>
        /// Copies the source rectangle of the active render texture to destX, destY.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            int rowBytes = (int)source.width * 3;
            for (int row = 0; row < (int)source.height; row++)
            {
                Array.Copy(from.pixels, (((int)source.y + row) * from.width + (int)source.x) * 3,
                    pixels, ((destY + row) * width + destX) * 3, rowBytes);
            }
        }

        public byte[] EncodeToPNG()
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }
}
