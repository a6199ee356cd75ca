using UnityEngine;

// A bar filled Value / MaxValue: its "Fill" child is scaled along x.
public class UIProgressBar : MonoBehaviour {
    float maxValue = 1f;
    float curValue = 0f;

    public float MaxValue {
        get { return maxValue; }
        set { maxValue = value; updateFill(); }
    }

    public float Value {
        get { return curValue; }
        set { curValue = value; updateFill(); }
    }

    void updateFill() {
        Transform fill = transform.Find("Fill");
        Vector3 scale = fill.localScale;
        scale.x = maxValue > 0f ? Mathf.Clamp01(curValue / maxValue) : 0f;
        fill.localScale = scale;
    }
}
