/*
 * Fills an Image each frame by value over maxValue; a maxValue of zero or less shows it empty, and
 * 30 of 120 gives a quarter fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusBar : MonoBehaviour
{
    public Image fill;
    public float value;
    public float maxValue;

    public Color Color
    {
        get
        {
            return fill.color;
        }
        set
        {
            fill.color = value;
        }
    }

    void Update()
    {
        float fill = 0;
        if (maxValue > 0)
        {
            fill = value / maxValue;
        }

        this.fill.fillAmount = fill;
    }
}
