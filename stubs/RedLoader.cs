// Stand-in for the game's mod loader, RedLoader: the config file, and the loader filling a mod's
// asset references from its bundles and starting it.
using System.Reflection;
using SonsSdk;
using SonsSdk.Attributes;
using UnityEngine;

namespace RedLoader {
    public delegate void LemonAction();

    /// <summary>
    /// Holds nothing in this stub, while RedLoader's category creates and keeps its config entries.
    /// </summary>
    public class ConfigCategory { }

    public static class ConfigSystem {
        public static ConfigCategory CreateFileCategory(string identifier, string displayName, string fileName) {
            var path = Path.Combine(AppContext.BaseDirectory, "UserData", fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, $"[{identifier}]\n# {displayName}\n");
            return new ConfigCategory();
        }
    }

    public static class Loader {
        public static SonsMod Load(Assembly assembly) {
            foreach (var type in assembly.GetTypes()) {
                var bundleName = type.GetCustomAttribute<AssetBundleAttribute>()?.Name;
                if (bundleName == null) {
                    continue;
                }
                var bundle = AssetBundle.LoadFromFile(Path.Combine(AppContext.BaseDirectory, "Mods", assembly.GetName().Name, bundleName));
                foreach (var property in type.GetProperties()) {
                    var assetName = property.GetCustomAttribute<AssetReferenceAttribute>()?.Name;
                    if (assetName != null) {
                        property.SetValue(null, bundle?.LoadAsset(assetName, property.PropertyType));
                        if (property.GetValue(null) == null) {
                            Console.WriteLine($"Asset {assetName} of bundle {bundleName} not found");
                        }
                    }
                }
            }
            var mod = (SonsMod)Activator.CreateInstance(assembly.GetTypes().First(type => type.IsSubclassOf(typeof(SonsMod))));
            mod.OnInitializeMod();
            mod.OnSdkInitialized();
            return mod;
        }
    }
}
