using UnityEngine;

/// <summary>
/// The content script of a window; WindowManager joins it to the window's panel controller, whose
/// state changes reach OnChangeStateHandler.
/// </summary>
internal class MainWindowScript : MonoBehaviour
{
    public WindowPanelController windowController;

    internal void Bind(WindowPanelController controller)
    {
        windowController = controller;
        controller.Subscribe(OnChangeStateHandler);
    }

    protected virtual void OnChangeStateHandler(bool isOpened, bool isShown)
    {
    }
}
