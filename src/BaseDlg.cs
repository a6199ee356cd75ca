using System;
using UnityEngine;

// The base of the garage's dialogs and panels: shows and hides its own object.
public class BaseDlg : MonoBehaviour {
    Action hideEvent;

    public bool isShow {
        get { return gameObject.activeSelf; }
    }

    public virtual void show(Action action) {
        gameObject.SetActive(true);
        if (null != action) {
            action();
        }
    }

    public virtual void hide(Action action) {
        gameObject.SetActive(false);
        if (null != action) {
            action();
        }
        // the hide event runs once
        Action evt = hideEvent;
        hideEvent = null;
        if (null != evt) {
            evt();
        }
    }

    public void setHideEvent(Action action) {
        hideEvent = action;
    }

    protected void setText(string path, string text) {
        transform.Find(path).GetComponent<UnityEngine.UI.Text>().text = text;
    }
}
