// Stand-in for UnityEngine.Resources and TextAsset (Unity engine): text files are read from the Resources folder; engine assets (prefabs, sprites, ...) come back as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] s_textExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml" };
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        /// <summary>The Resources folder: env var UNITY_RESOURCES, else "Resources" next to the program.</summary>
        public static string Root => Environment.GetEnvironmentVariable("UNITY_RESOURCES") is string s && s != "" ? s : Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                foreach (var ext in s_textExtensions)
                {
                    var file = Path.Combine(Root, path + ext);
                    // Every call reads the file again and makes a new TextAsset; Unity gives back
                    // the same loaded asset for repeated loads of a path.
                    if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
                if (type == typeof(TextAsset)) return null;
                type = typeof(GameObject);
            }
            if (typeof(Component).IsAssignableFrom(type)) return ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
            if (s_cache.TryGetValue((path, type), out var o) && o) return o;
            var name = path.Substring(path.LastIndexOf('/') + 1);
            o = type == typeof(GameObject) ? new GameObject(name) { _asset = true, _lenient = true } : (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return s_cache[(path, type)] = o;
        }

        internal static void Reset() => s_cache.Clear();
    }
}
