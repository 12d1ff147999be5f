/*
 * Stand-in for BepInEx, the mod loader: the plugin base class and the two attributes that the
 * plugin wears. The example host plays the loader's part: it adds the plugin to a GameObject and
 * runs the frames.
 */
using System;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }
        public BepInDependency(string dependencyGUID) => DependencyGUID = dependencyGUID;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }
}
