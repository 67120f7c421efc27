// Headless stand-in of the Unity engine written for this project (no renderer): Application, Time, Input, Screen, Debug, scenes.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage { English = 10, Japanese = 22 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        /// <summary>GAME_DATA_PATH, else ./save under the current directory; created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                var path = string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "save") : env;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Japanese when LANG starts with "ja", else English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                return lang.StartsWith("ja", StringComparison.OrdinalIgnoreCase) ? SystemLanguage.Japanese : SystemLanguage.English;
            }
        }

        /// <summary>The stand-in's one network: none while GoogleMobileAds.Api.AdNetwork.offline is set.</summary>
        public static NetworkReachability internetReachability => GoogleMobileAds.Api.AdNetwork.offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static void OpenURL(string url) => EngineLoop.Log("[url] " + url);
    }

    public static class Time
    {
        public static float deltaTime => EngineLoop.s_deltaTime;
        public static float unscaledDeltaTime => EngineLoop.FrameTime;
        public static float timeScale
        {
            get => EngineLoop.s_timeScale;
            set => EngineLoop.s_timeScale = value < 0 ? 0 : value;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    /// <summary>The one simulated touch of EngineLoop.Touch, seen as touch 0 and as mouse button 0.</summary>
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => EngineLoop.s_touchActive ? 1 : 0;
        public static Vector3 mousePosition => EngineLoop.s_mousePos;

        public static Touch GetTouch(int index)
        {
            if (index != 0 || !EngineLoop.s_touchActive) throw new ArgumentException("Index out of bounds.");
            return new Touch { fingerId = 0, phase = EngineLoop.s_touchPhase };
        }

        public static bool GetMouseButtonDown(int button) => button == 0 && EngineLoop.s_touchActive && EngineLoop.s_touchPhase == TouchPhase.Began;
        public static bool GetMouseButton(int button) => button == 0 && EngineLoop.s_touchActive && EngineLoop.s_touchPhase != TouchPhase.Ended;
    }

    public static class Screen
    {
        public static int width => 640;
        public static int height => 960;
    }

    /// <summary>Log goes to standard error; errors and exceptions also print "[error] ..." through EngineLoop.Log.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => EngineLoop.Log("[error] " + message);
        public static void LogException(Exception e, Object context)
        {
            var where = ReferenceEquals(context, null) ? "" : " (in " + context.GetType().Name + " of '" + SafeName(context) + "')";
            EngineLoop.Log("[error] " + e.GetType().Name + ": " + e.Message + where);
            Console.Error.WriteLine(e);
        }
        static string SafeName(Object o) { try { return o.name; } catch { return "?"; } }
    }

    /// <summary>Writes a blank 640x960 PNG, as there is no renderer.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            var path = Path.Combine(Application.persistentDataPath, filename);
            var tex = new Texture2D(Screen.width, Screen.height);
            File.WriteAllBytes(path, tex.EncodeToPNG());
            EngineLoop.Log("[capture] " + path);
        }
    }

    /// <summary>Unity's JSON of serializable objects: public fields, enums as numbers.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => Json.Write(obj);
        public static T FromJson<T>(string json) => (T)Json.Read(json, typeof(T));
    }
}

namespace UnityEngine.SceneManagement
{
    // Scripts import this namespace; the game is one scene built by the start, so nothing is used from it.
}
