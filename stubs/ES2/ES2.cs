// A small replacement for Easy Save 2 (ES2), written for this project: it really saves, to files
// under Application.persistentDataPath, addressed as "FILE?tag=TAG". Each FILE is one JSON object
// (tag -> value), rewritten whole and atomically on every change. Writes are announced through
// EngineLoop.Log as "[save] FILE", at most once per file per frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public class ES2
{
    private static readonly Dictionary<string, int> announced = new Dictionary<string, int>();

    // The loop keeps its subscribers across resets, so this is added once.
    static ES2()
    {
        EngineLoop.Resetting += announced.Clear;
    }

    public static void Save<T>(T param, string path)
    {
        Write(path, JsonSerializer.SerializeToNode(param));
    }

    public static void Save<T>(List<T> param, string path)
    {
        Write(path, JsonSerializer.SerializeToNode(param));
    }

    public static void Save<TKey, TValue>(Dictionary<TKey, TValue> param, string path)
    {
        Write(path, JsonSerializer.SerializeToNode(param));
    }

    public static T Load<T>(string path)
    {
        return Read(path).Deserialize<T>();
    }

    public static List<T> LoadList<T>(string path)
    {
        return Read(path).Deserialize<List<T>>();
    }

    public static Dictionary<TKey, TValue> LoadDictionary<TKey, TValue>(string path)
    {
        return Read(path).Deserialize<Dictionary<TKey, TValue>>();
    }

    /// <summary>Without a tag: whether the file exists. With one: whether the file holds the tag.</summary>
    public static bool Exists(string path)
    {
        string file, tag;
        Parse(path, out file, out tag);
        string full = FullPath(file);
        if (!File.Exists(full)) return false;
        if (tag == null) return true;
        return ReadFile(full).ContainsKey(tag);
    }

    /// <summary>Removes the tag from the file.</summary>
    public static void Delete(string path)
    {
        string file, tag;
        Parse(path, out file, out tag);
        string full = FullPath(file);
        if (!File.Exists(full)) return;
        JsonObject data = ReadFile(full);
        if (data.Remove(tag))
        {
            WriteFile(full, data);
            Announce(file);
        }
    }

    private static void Write(string path, JsonNode value)
    {
        string file, tag;
        Parse(path, out file, out tag);
        string full = FullPath(file);
        JsonObject data = File.Exists(full) ? ReadFile(full) : new JsonObject();
        data[tag] = value;
        WriteFile(full, data);
        Announce(file);
    }

    private static JsonNode Read(string path)
    {
        string file, tag;
        Parse(path, out file, out tag);
        JsonNode value;
        if (!ReadFile(FullPath(file)).TryGetPropertyValue(tag, out value))
        {
            throw new KeyNotFoundException("Easy Save 2 Error: tag '" + tag + "' does not exist in file '" + file + "'.");
        }
        return value;
    }

    // "FILE?tag=TAG" -> FILE and TAG (null when there is no tag).
    private static void Parse(string path, out string file, out string tag)
    {
        tag = null;
        file = path;
        int q = path.IndexOf("?tag=", StringComparison.Ordinal);
        if (q < 0) return;
        file = path.Substring(0, q);
        tag = path.Substring(q + 5);
    }

    private static string FullPath(string file)
    {
        return Path.Combine(Application.persistentDataPath, file);
    }

    private static JsonObject ReadFile(string full)
    {
        return JsonNode.Parse(File.ReadAllText(full)).AsObject();
    }

    // Writes beside the file, then moves it over the old one.
    private static void WriteFile(string full, JsonObject data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        string temp = full + ".tmp";
        File.WriteAllText(temp, data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        File.Move(temp, full, true);
    }

    private static void Announce(string file)
    {
        int frame = EngineLoop.frameCount;
        int last;
        if (announced.TryGetValue(file, out last) && last == frame) return;
        announced[file] = frame;
        EngineLoop.Log("[save] " + file);
    }
}
