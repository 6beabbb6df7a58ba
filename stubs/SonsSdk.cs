// Stand-in for the loader's SonsSdk and the game's types that the mod names.
using UnityEngine;

namespace SonsSdk {
    public abstract class SonsMod {
        public RedLoader.LemonAction OnWorldUpdatedCallback { get; set; }

        protected internal virtual void OnInitializeMod() { }

        protected internal virtual void OnSdkInitialized() { }

        protected internal virtual void OnGameStart() { }
    }

    public static class GameObjectExtensions {
        public static List<GameObject> GetChildren(this GameObject gameObject) =>
            gameObject.transform.children.Select(child => child.gameObject).ToList();
    }
}

namespace SonsSdk.Attributes {
    public class AssetBundleAttribute(string name) : Attribute {
        public string Name => name;
    }

    public class AssetReferenceAttribute(string name) : Attribute {
        public string Name => name;
    }
}

namespace SUI {
    public static class SettingsRegistry {
        public class SettingsEntry { }
    }
}

namespace TheForest.Utils {
    public static class LocalPlayer {
        public static GameObject GameObject { get; internal set; }
    }
}
