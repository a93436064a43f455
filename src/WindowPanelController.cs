/*
 * Tracks a UI window's opened and shown flags, toggling its GameObject and raising onChangeState
 * on every change. Open pauses the game after showing, and Close hides the window, resumes play,
 * then reports to WindowManager. While this window is WindowManager's top window, it repositions
 * windows each frame and closes on Escape if CanBeClosedBuyBack is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

internal class WindowPanelController : BaseBehaviour
{

    public delegate void ChangeWindowStateDelegate(bool isOpened, bool isShown);
    public event ChangeWindowStateDelegate onChangeState;

    public MainWindowScript mainWindowScript;

    protected bool isOpened;
    protected bool isShown;

    public bool CanBeClosedBuyBack;

    public bool IsOpened { get { return isOpened; } }

    public virtual void BeforeOpen()
    {
       
    }
    public void Open()
    {
        BeforeOpen();
        // Set before Show so the event Show raises already reports isOpened as true; listeners
        // then get a second identical call below.
        isOpened = true;
        Show();
        if (onChangeState != null)
            onChangeState(isOpened, isShown);
        AfterOpen();
    }

    public virtual void AfterOpen()
    {
        GameService.instance.WindowPause();
    }


    public void LateUpdate()
    {

        if (WindowManager.instance.TopWindow == this)
            WindowManager.instance.SetPositions();
        

        if (CanBeClosedBuyBack
            && Input.GetKeyUp(KeyCode.Escape)
            && WindowManager.instance.TopWindow == this)
        {
            Close();
        }
    }

    public void Close()
    {
        // Hide raises the event while isOpened is still true, so listeners see (true, false) and
        // then (false, false).
        Hide();
        isOpened = false;

        if (onChangeState != null)
            onChangeState(isOpened, isShown);
        AfterClose();
        WindowManager.instance.OnWindowClosed(this);
    }

    private void OnDestroy()
    {
        if (WindowManager.HaveInstance())
            WindowManager.instance.OnWindowClosed(this);
    }

    public virtual void AfterClose()
    {
        GameService.instance.Play();
    }


    public virtual void Show()
    {
        gameObject.SetActive(true);
        isShown = true;
        if (onChangeState != null)
            onChangeState(isOpened, isShown);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
        isShown = false;
        if (onChangeState != null)
            onChangeState(isOpened, isShown);
    }


    public void Subscribe(ChangeWindowStateDelegate del)
    {
        if (onChangeState != null)
        {
            // Delegate equality matches the same target and method, so subscribing an already
            // registered handler changes nothing.
            foreach (Delegate t in onChangeState.GetInvocationList())
            {
                if (t.Equals(del))
                    return;
            }
            onChangeState += del;
        }
        else
            onChangeState += del;
    }
}
