// Stand-in for the engine's UI package, its event interfaces, the text add-on and the tint tween of
// the UI extensions: they hold what the game sets; nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text;
        public bool supportRichText;
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }
}

namespace UnityEngine.UI.Extensions
{
    // Moves the tint of its object's graphic to a colour over some seconds of real time.
    public class LerpTint : MonoBehaviour
    {
        Color from;
        Color to;
        float duration;
        float elapsed;

        public void SetColor(Color color, float seconds)
        {
            var graphic = GetComponent<Graphic>();
            from = graphic.color;
            to = color;
            duration = seconds;
            elapsed = 0;
            if (seconds <= 0) graphic.color = color;
        }

        void Update()
        {
            if (elapsed >= duration) return;
            elapsed += Time.unscaledDeltaTime;
            GetComponent<Graphic>().color = Color.Lerp(from, to, elapsed / duration);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;
        public bool richText;
    }
}
