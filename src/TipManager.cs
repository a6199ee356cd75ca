/*
 * Shows a single tip panel with a text chosen by mode, and hides it on back.
 */
using UnityEngine;
using UnityEngine.UI;

// The system tip popup.
public class TipManager : MonoBehaviour {
    public enum TipMode {RatePush}

    public static TipManager instance;

    public GameObject tipPanel;
    public Text tipText;

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// This is static, so it needs the scene's instance that Awake sets.
    /// </summary>
    public static void showTip(TipMode mode) {
        instance.tipPanel.SetActive(true);
        switch (mode) {
            case TipMode.RatePush:
                instance.tipText.text = "Enjoying the race? Rate us 5 stars!";
                break;
        }
    }

    // closes an open tip; says whether there was one
    public bool onBack() {
        if (tipPanel.activeSelf) {
            tipPanel.SetActive(false);
            // Returning true tells the caller the back press was used up.
            return true;
        }
        return false;
    }
}
