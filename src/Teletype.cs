/*
 * Types a string out over time into a legacy Text or TextMeshPro component on the same object.
 * Setting Text clears the display and restarts the timer, and Update rebuilds rich-text markup
 * each frame: typed characters in the normal colour, the next one in the caret colour, the rest
 * nearly transparent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Teletype : MonoBehaviour
{
    public Color caretColor;

    public float charactersPerSecond = 60;

    private string _content;
    public string Text
    {
        get
        {
            return _content;
        }
        set
        {
            _content = value;
            if (text != null)
            {
                text.text = string.Empty;
            }
            if (tmpText != null)
            {
                tmpText.text = string.Empty;
            }
            timer = 0;
        }
    }

    private Text text;
    private TextMeshProUGUI tmpText;
    private Color normalColor;

    private float timer;

    void Awake()
    {
        text = GetComponent<Text>();

        // The legacy Text component is preferred; TextMeshPro is used only when there is none.
        if (text != null)
        {
            text.supportRichText = true;
            normalColor = text.color;
        }
        else
        {
            tmpText = GetComponent<TextMeshProUGUI>();
            normalColor = tmpText.color;
            tmpText.richText = true;
        }
    }

    void Update()
    {
        if (string.IsNullOrEmpty(_content))
        {
            return;
        }

        timer += Time.unscaledDeltaTime;
        // Unscaled time keeps typing unaffected by Time.timeScale. Example: 60 per second after
        // 0.05 s gives charPos 3, so "Hello" shows "Hel", a caret-coloured "l" and a hidden "o".
        int charPos = (int)(timer * charactersPerSecond);

        string shown = _content;
        if (charPos < _content.Length)
        {
            shown = "<color=#" + ColorUtility.ToHtmlStringRGBA(normalColor) + ">" + _content.Substring(0, charPos) + "</color>";
        }

        string caret = string.Empty;
        if (charPos < _content.Length)
        {
            caret = "<color=#" + ColorUtility.ToHtmlStringRGBA(caretColor) + ">" + _content.Substring(charPos, 1) + "</color>";
        }

        string rest = string.Empty;
        if (charPos + 1 < _content.Length)
        {
            // The rest is drawn almost fully transparent rather than left out, so it still takes
            // up space in the layout.
            rest = "<color=#00000001>" + _content.Substring(charPos + 1) + "</color>";
        }

        if (text != null)
        {
            text.text = shown + caret + rest;
        }
        if (tmpText != null)
        {
            tmpText.text = shown + caret + rest;
        }
    }
}
