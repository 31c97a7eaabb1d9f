/*
 * Base for station panels. Open activates the object, fires the animator's SHOW trigger, disables
 * the nav button and plays the panel-open sound. Close fires HIDE and re-enables the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class StationScreen : MonoBehaviour {

    [Tooltip("The display name of this station area")]
    public string areaName;

    public Button navButton;

    private Animator animator;

    /// <summary>
    /// The Animator comes from the same object, and Open and Close both depend on it.
    /// </summary>
    void Awake() {
        animator = GetComponent<Animator>();
    }

    public void Open() {
        if (!gameObject.activeSelf) {
            gameObject.SetActive(true);
        }
        animator.SetTrigger("SHOW");
        Debug.Log("Calling show on " + animator);
        navButton.interactable = false;
        UIManager.Play(UISound.PANEL_OPEN);
    }

    public void Close() {
        animator.SetTrigger("HIDE");
        navButton.interactable = true;
    }

    public void CloseComplete() {
        
    }

}
