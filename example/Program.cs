using Selrilin.LiveWallppaper.Scene;
using System;

namespace Selrilin.LiveWallppaper.Example
{
    /// <summary>
    /// The wallpaper's start: builds the scene ("skybox" as the first argument picks the skybox
    /// variant) and reads one command a line from standard input until its end.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Type managerType = args.Length > 0 && args[0] == "skybox"
                ? typeof(WallpaperManagerWithSkybox)
                : typeof(DestinyWallpaperManager);
            var scene = new WallpaperScene(managerType);
            Console.WriteLine(scene.Describe());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine(scene.Execute(line));
            }
        }
    }
}
