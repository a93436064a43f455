using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start: plays the host's part (loads StartScene, steps the player loop, turns the player's
/// lines into pointer taps, drags and keys) and runs the game headless. Lines: "tap NAME",
/// "drag X1 Y1 X2 Y2", "key NAME", "wait SECONDS", "show", "quit"; the end of input quits too.
/// </summary>
public static class Program
{
    public const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        Start();
        PlayerLoop.Run(1f, FrameTime);
        string line;
        while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            Console.WriteLine(Do(line));
        }
        Quit();
        return 0;
    }

    public static void Start()
    {
        PlayerLoop.SceneBuilder = Scenes.Build;
        PlayerLoop.LoadScene("StartScene");
    }

    /// <summary>Runs one of the player's lines and returns what it has to say.</summary>
    public static string Do(string line)
    {
        var space = line.IndexOf(' ');
        var verb = space < 0 ? line : line.Substring(0, space);
        var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
        switch (verb)
        {
            case "wait":
                float seconds;
                if (!float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
                    return "wait needs seconds";
                PlayerLoop.Run(seconds, FrameTime);
                return "";
            case "tap":
                return Tap(arg);
            case "drag":
                return Drag(arg);
            case "key":
                if (arg.Length == 0) return "key needs a name";
                Input.Key(arg);
                PlayerLoop.Step(FrameTime);
                PlayerLoop.Step(FrameTime);
                PlayerLoop.Run(0.5f, FrameTime);
                return "";
            case "show":
                return Show();
            default:
                return "unknown: " + line + " (tap NAME, drag X1 Y1 X2 Y2, key NAME, wait SECONDS, show, quit)";
        }
    }

    /// <summary>As the application quits: focus lost, then OnApplicationQuit.</summary>
    public static void Quit()
    {
        PlayerLoop.SendToAll("OnApplicationFocus", false);
        PlayerLoop.SendToAll("OnApplicationQuit", null);
    }

    static Camera CameraFor(GameObject go)
    {
        var button = go.GetComponent<tk2dButton>();
        if (button != null && button.viewCamera != null) return button.viewCamera;
        return Camera.allCameras.LastOrDefault(c => (c.cullingMask & (1 << go.layer)) != 0);
    }

    static bool OnScreen(GameObject go, out Vector3 screenPoint)
    {
        screenPoint = Vector3.zero;
        var cam = CameraFor(go);
        if (cam == null) return false;
        var collider = go.GetComponent<Collider>();
        screenPoint = cam.WorldToScreenPoint(collider != null ? collider.bounds.center : go.transform.position);
        return screenPoint.x >= 0 && screenPoint.y >= 0 && screenPoint.x <= Screen.width && screenPoint.y <= Screen.height;
    }

    /// <summary>A press and a release over two frames on the active object of that name, as a touch.</summary>
    public static string Tap(string name)
    {
        var candidates = Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.name == name).Select(c => c.gameObject).ToList();
        if (candidates.Count == 0) return "no active object " + name + " to tap";
        Vector3 point = Vector3.zero;
        var target = candidates.FirstOrDefault(go => OnScreen(go, out point) && HitFirst(go, point)) ?? candidates[0];
        OnScreen(target, out point);
        return Gesture(point, point, 0);
    }

    /// <summary>A press at the first screen point, a move over several frames, a release at the second.</summary>
    public static string Drag(string args)
    {
        float v;
        var p = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(a => float.TryParse(a, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : float.NaN).ToArray();
        if (p.Length != 4 || p.Any(float.IsNaN)) return "drag needs X1 Y1 X2 Y2 (screen pixels)";
        return Gesture(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]), 10);
    }

    /// <summary>A press at from, moves over that many frames to to, and a release.</summary>
    static string Gesture(Vector2 from, Vector2 to, int moves)
    {
        Input.Press(from);
        PlayerLoop.Step(FrameTime);
        for (int i = 1; i <= moves; i++)
        {
            Input.Move(Vector2.Lerp(from, to, (float)i / moves));
            PlayerLoop.Step(FrameTime);
        }
        Input.Release();
        PlayerLoop.Step(FrameTime);
        PlayerLoop.Run(0.5f, FrameTime);
        return "";
    }

    static bool HitFirst(GameObject go, Vector3 screenPoint)
    {
        var cam = CameraFor(go);
        RaycastHit hit;
        return Physics.Raycast(cam.ScreenPointToRay(screenPoint), out hit, float.PositiveInfinity, cam.cullingMask) && hit.collider.gameObject == go;
    }

    /// <summary>The active objects on screen that can be tapped or show a text.</summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (var go in Object.FindObjectsOfType<GameObject>())
        {
            Vector3 point;
            if (!OnScreen(go, out point)) continue;
            var text = go.GetComponent<tk2dTextMesh>();
            var collider = go.GetComponent<Collider>();
            bool tappable = collider != null && collider.enabled && (go.GetComponent<tk2dButton>() != null || go.GetComponent<MouseEventReceiver>() != null);
            bool hasText = text != null && !string.IsNullOrEmpty(text.text);
            if (!tappable && !hasText) continue;
            sb.Append("  ").Append(Path(go.transform));
            if (tappable) sb.Append(" [tap ").Append(go.name).Append(']');
            if (hasText) sb.Append(" \"").Append(text.text.Replace("\n", " ")).Append('"');
            sb.AppendLine();
        }
        return sb.ToString().TrimEnd('\n');
    }

    static string Path(Transform t)
    {
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
