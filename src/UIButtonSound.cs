/*
 * Plays a configured sound through the AudioManager singleton when the pointer enters or presses
 * this element. It stays silent if that sound is turned off, if no AudioManager exists, or if a
 * Button on the same GameObject is not interactable.
 */
using Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButtonSound : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler
{
    [Header("Sounds")]
    [SerializeField] private SoundType hoverSound = SoundType.UIHover;
    [SerializeField] private SoundType clickSound = SoundType.UIClick;

    [Header("Settings")]
    [SerializeField] private bool playOnHover = true;
    [SerializeField] private bool playOnClick = true;

    private Button button;

    private void Awake()
    {
        // Can be null; without a Button the interactable check is skipped and sounds always play.
        button = GetComponent<Button>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!playOnHover || AudioManager.Instance == null)
            return;

        if (button != null && !button.interactable)
            return;

        AudioManager.Instance.PlaySound(hoverSound);
    }

    /// <summary>
    /// Pointer-down fires on press, so the click sound plays even if the press is later released
    /// off the button.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!playOnClick || AudioManager.Instance == null)
            return;

        if (button != null && !button.interactable)
            return;

        AudioManager.Instance.PlaySound(clickSound);
    }
}
