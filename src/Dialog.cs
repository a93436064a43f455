/*
 * Confirmation window whose message is picked by a text type from the strings list, localised, and
 * optionally formatted with one or two arguments. Init shows both OK and Cancel buttons, while
 * InitAsOneButton hides Cancel and shows a close button instead. Each click calls the mouse
 * dispatcher's input-release wait, closes the window, and then invokes the stored handler if there
 * is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class Dialog : MainWindowScript
{
    public List<DialogText> strings = new List<DialogText>();

    public Transform okButton;
    public GameObject cancelButton;
    public GameObject closeButton;


    public tk2dTextMesh textMesh;

    public Vector3 if2buttonsPos;

    public delegate void Handler();
    Handler okHandler;
    Handler cancelHandler;


    public void InitCommon(Handler _okHandler, Handler _cancelHandler, DialogTextTypes textType, params String[] param)
    {
        // First throws when no entry matches textType, so every type that callers use needs an
        // entry in strings.
        var text = LanguageDispatcher.instance.GetString( strings.AsEnumerable().First(a => a.type == textType).text );
        if (param != null && param.Length > 0)
        {
            // With three or more arguments, neither branch runs and the text mesh keeps its
            // previous text.
            if (param.Length == 1)
            {
                textMesh.text = String.Format(text, param[0]);
            }
            if (param.Length == 2)
            {
                textMesh.text = String.Format(text, param[0], param[1]);
            }
        }
        else
        {
            textMesh.text = text;
        }

        okHandler = _okHandler;
        cancelHandler = _cancelHandler;
    }

    public void Init(Handler _okHandler, Handler _cancelHandler, DialogTextTypes textType, params String[] param)
    {
        InitCommon(_okHandler, _cancelHandler, textType, param);

        okButton.localPosition = if2buttonsPos;
        if (cancelButton != null) cancelButton.SetActive(true);
        okButton.GetComponent<tk2dButton>().enabled = true;
        if (closeButton != null) closeButton.SetActive(false);
    }

    public void InitAsOneButton(Handler _okHandler, DialogTextTypes textType, params String[] param)
    {
        InitCommon(_okHandler, null, textType, param);

        // OK is translated by minus its local x, and no cancel handler is stored in this mode.
        okButton.Translate(-okButton.localPosition.x, 0, 0);
        if (cancelButton != null) cancelButton.SetActive(false);
        if (closeButton != null) closeButton.SetActive(true);
    }

    public void OkClick()
    {
        MouseDispatcher.instance.StartWaitForInputRelease();
        windowController.Close();
        // Cleared before the call so a handler runs at most once per Init, and a handler that
        // calls Init again keeps the new one.
        Handler handler = okHandler;
        okHandler = null;
        if (handler != null)
        {
            handler();
        }
    }
    public void CancelClick()
    {
        MouseDispatcher.instance.StartWaitForInputRelease();
		windowController.Close();
        Handler handler = cancelHandler;
        cancelHandler = null;
         if (handler != null)
        {
            handler();
        }
    }
    /// <summary>
    /// Closes without calling either handler, and leaves both of them stored.
    /// </summary>
    public void CloseClick()
    {
        MouseDispatcher.instance.StartWaitForInputRelease();
        windowController.Close();
    }
}
