using System;
using System.IO;
using System.Reflection;
using Stubs;
using UnityEngine;
using Xunit;

namespace Rules
{
    // Base of the rule tests: a reset engine, fresh data folders and none of the app's static
    // listeners or cached singletons left over from another test (as in a fresh process).
    public abstract class RulesTest : IDisposable
    {
        protected readonly string data = Path.Combine(Path.GetTempPath(), "tests-rules-" + Guid.NewGuid().ToString("N"));

        protected RulesTest()
        {
            Host.SetDataFolders(Path.Combine(data, "persistent"), Path.Combine(data, "cache"));
            Host.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            Host.Reset();
            Player.Scene.ClearAppStatics();
        }

        public void Dispose()
        {
            Host.StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            Host.Reset();
            Player.Scene.ClearAppStatics();
            Directory.Delete(data, true);
        }

        // Raises a static event of the app as its sender would.
        protected static void Raise(Type type, string name, params object[] args)
        {
            ((Delegate)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.DynamicInvoke(args);
        }

        // An inactive object with component T, so fields can be set before Awake (SetActive(true) runs it).
        protected static T Make<T>(string name, Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        protected static void FramesUntil(Func<bool> done, int max = 300)
        {
            for (int i = 0; i < max && !done(); i++) Host.Frame();
            Assert.True(done(), string.Join("\n", Host.Logs));
        }
    }
}
