using LostPolygon.uLiveWallpaper;
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine and the plug-in keep their state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selrilin.LiveWallppaper.Tests
{
    /// <summary>
    /// Each test starts with no scene, no stored preferences and the placeholder art.
    /// </summary>
    public abstract class SceneTest
    {
        protected SceneTest()
        {
            EngineLoop.Reset();
            LiveWallpaper.Reset();
            Input.acceleration = new Vector3(0.0f, 0.0f, 0.0f);
            Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        }
    }
}
