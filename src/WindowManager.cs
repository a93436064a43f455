/*
 * Keeps a map from window type to its panel and a list of open panels in opening order, whose last
 * entry is the top window. OpenWindow looks the panel up, instantiating its view from Resources on
 * first use, moves it to the end of the list and opens it. Closing goes through the panel, which
 * must call OnWindowClosed so the list drops it and the close is announced. SetPositions turns the
 * list order into depth.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens and closes the windows and keeps the stack of open ones. A window comes from its view
/// ("windows/" + type) the first time, or from the panel that registered itself with InitWindow.
/// </summary>
internal class WindowManager
{
    private const string ViewsPath = "windows/";

    private static WindowManager _instance;
    private readonly Dictionary<WindowTypes, WindowPanelController> windows = new Dictionary<WindowTypes, WindowPanelController>();
    private readonly List<WindowPanelController> opened = new List<WindowPanelController>();

    public static WindowManager instance
    {
        get { return _instance ?? (_instance = new WindowManager()); }
    }

    public static bool HaveInstance()
    {
        return _instance != null;
    }

    public WindowPanelController TopWindow
    {
        get { return opened.Count > 0 ? opened[opened.Count - 1] : null; }
    }

    public void InitWindow(WindowTypes type, WindowPanelController controller)
    {
        // Replaces any panel already registered for this type.
        windows[type] = controller;
        if (controller.mainWindowScript != null)
            controller.mainWindowScript.Bind(controller);
    }

    public WindowPanelController GetWindowController(WindowTypes type)
    {
        WindowPanelController controller;
        // The null check also catches a registered panel whose Unity object was destroyed, since
        // such objects compare equal to null; OpenWindow then loads a new view.
        return windows.TryGetValue(type, out controller) && controller != null ? controller : null;
    }

    public WindowPanelController OpenWindow(WindowTypes type)
    {
        var controller = GetWindowController(type);
        if (controller == null)
        {
            var view = (GameObject)Object.Instantiate(Resources.Load(ViewsPath + type));
            controller = view.GetComponent<WindowPanelController>();
            InitWindow(type, controller);
        }
        // Remove then Add moves a window that is already open to the top instead of listing it
        // twice.
        opened.Remove(controller);
        opened.Add(controller);
        controller.Open();
        CommonEvents.WindowOpened(type);
        return controller;
    }

    public bool TryClose(WindowTypes type)
    {
        var controller = GetWindowController(type);
        if (controller == null || !controller.IsOpened)
            return false;
        controller.Close();
        return true;
    }

    public void OnWindowClosed(WindowPanelController controller)
    {
        // A panel not in the list, already closed or never opened, fires no close event.
        if (!opened.Remove(controller))
            return;
        // Every type mapped to this panel gets its own close event.
        foreach (var pair in windows)
            if (pair.Value == controller)
                CommonEvents.WindowClosed(pair.Key);
    }

    /// <summary>
    /// Puts each open window in front of the ones opened before it.
    /// </summary>
    public void SetPositions()
    {
        for (int i = 0; i < opened.Count; i++)
        {
            var t = opened[i].cachedTransform;
            var pos = t.position;
            // Example: three open windows get z of -100, -200 and -300, the last opened getting
            // the lowest.
            pos.z = -100f * (i + 1);
            t.position = pos;
        }
    }
}
