/*
 * Shows a message with an OK button and an optional Cancel button, then passes the choice to a
 * callback that runs only once: 0 for OK, 1 for Cancel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupTop : MonoBehaviour {
    public Text _TxtMessage, _TxtOK, _TxtCancel;
    public GameObject _BtnCancel;
    Action<int> _Callback;

    // sel: 0 = OK, 1 = Cancel
    public void On(string msg, string ok, string cancel, bool only_ok, Action<int> callback) {
        _TxtMessage.text = msg;
        _TxtOK.text = ok;
        _TxtCancel.text = cancel;
        _BtnCancel.SetActive(!only_ok);
        _Callback = callback;
        gameObject.SetActive(true);
    }

    public void OnBtnOK() {
        Close(0);
    }

    public void OnBtnCancel() {
        Close(1);
    }

    /// <summary>
    /// The callback is cleared before it runs, so a callback that opens the popup again keeps the
    /// new callback it sets.
    /// </summary>
    void Close(int sel) {
        gameObject.SetActive(false);
        var callback = _Callback;
        _Callback = null;
        if (callback != null) {
            callback(sel);
        }
    }
}
