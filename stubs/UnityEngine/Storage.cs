/*
 * Part of the stand-in for the Unity engine: Resources (assets found under Assets/Resources),
 * PlayerPrefs (kept as JSON in a file under Application.persistentDataPath, read again by a later
 * run) and JsonUtility (public fields, not [NonSerialized], through System.Text.Json).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] Images = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".exr", ".tif" };
        static readonly string[] Models = { ".prefab", ".fbx", ".obj", ".blend" };

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>The same object for every load of a path; null when no file has that name.</summary>
        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out var cached)) return cached;
            var folder = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            Object asset = null;
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
                {
                    asset = Create(file);
                    if (asset != null) break;
                }
            }
            cache[path] = asset;
            return asset;
        }

        static Object Create(string file)
        {
            var extension = Path.GetExtension(file).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(file);
            if (extension == ".shader")
            {
                var declared = Regex.Match(File.ReadAllText(file), "Shader\\s+\"([^\"]+)\"");
                return new Shader(declared.Success ? declared.Groups[1].Value : name);
            }
            if (Array.IndexOf(Images, extension) >= 0)
            {
                // Every image file becomes a 1×1 white texture named after the file, whatever it
                // holds; Unity loads the image's real pixels and size.
                var texture = new Texture2D(1, 1) { name = name };
                texture.SetPixel(0, 0, Color.white);
                texture.Apply();
                return texture;
            }
            if (Array.IndexOf(Models, extension) >= 0) return GameObject.Asset(name);
            if (extension == ".ttf" || extension == ".otf") return new Font { name = name };
            return null;
        }

        /// <summary>The placeholder models hold no clips, so a model path gives none.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            // Gives at most the single asset at the path itself, while Unity's LoadAll also
            // returns every asset in a folder at that path.
            if (Load(path) is T single) found.Add(single);
            return found.ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!cache.TryGetValue("builtin:" + path, out var asset))
            {
                // Any type and path give a new empty object named after the path, made once per
                // path; Unity returns its real built-in asset.
                asset = (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = Path.GetFileNameWithoutExtension(path);
                cache["builtin:" + path] = asset;
            }
            return (T)asset;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static PlayerPrefs() { Engine.Cleared += () => values = null; }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        try { values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? values; }
                        catch (JsonException) { }
                    }
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var value) ? value : defaultValue; }
        public static void SetString(string key, string value) { Values[key] = value; }
        /// <summary>
        /// Values reach the file only here, while Unity also writes pending prefs when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            var options = new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, options));
        }
    }

    public static class JsonUtility
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Only public fields count, while Unity also serializes private fields marked
            // [SerializeField].
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (!field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly) yield return field;
        }

        public static string ToJson(object value)
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                foreach (var field in Fields(value.GetType()))
                {
                    var item = field.GetValue(value);
                    writer.WritePropertyName(field.Name);
                    switch (item)
                    {
                        case string s: writer.WriteStringValue(s); break;
                        case bool b: writer.WriteBooleanValue(b); break;
                        case float f: writer.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture), true); break;
                        case Enum e: writer.WriteNumberValue(Convert.ToInt32(e)); break;
                        case int i: writer.WriteNumberValue(i); break;
                        case null: writer.WriteStringValue(""); break;
                        default: writer.WriteRawValue(Convert.ToString(item, CultureInfo.InvariantCulture)); break;
                    }
                }
                writer.WriteEndObject();
            }
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>Fields missing from the text keep their defaults; text that isn't JSON throws.</summary>
        public static T FromJson<T>(string json)
        {
            // Text that isn't JSON throws System.Text.Json's JsonException here, where Unity
            // throws ArgumentException.
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: not an object.");
            var result = (T)Activator.CreateInstance(typeof(T), true);
            foreach (var field in Fields(typeof(T)))
            {
                if (!document.RootElement.TryGetProperty(field.Name, out var element)) continue;
                var type = field.FieldType;
                object value;
                if (type == typeof(string)) value = element.GetString();
                else if (type == typeof(bool)) value = element.GetBoolean();
                else if (type == typeof(float)) value = (float)element.GetDouble();
                else if (type == typeof(double)) value = element.GetDouble();
                else if (type.IsEnum) value = Enum.ToObject(type, element.GetInt32());
                else value = Convert.ChangeType(element.GetInt64(), type);
                field.SetValue(result, value);
            }
            return result;
        }
    }
}
