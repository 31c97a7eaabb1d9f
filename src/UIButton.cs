/*
 * Plays the button hover sound through UIManager when the pointer enters this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIButton : MonoBehaviour, IPointerEnterHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        UIManager.Play(UISound.BUTTON_HOVER);
    }
}
