/*
 * Displays one notification in a pooled stub that NotificationArea reuses. Show binds the
 * notification, subscribes to its onRemove event and plays the Appear animation. When the
 * notification is removed, the stub plays Dismiss, or deactivates at once if it is already
 * inactive. OnDisable with no notification attached resets the sprites and raises onRemoved, which
 * tells the area that the slot is free. Tapping raises onSelected and the notification's onTap,
 * and the close button removes non-persistent notifications.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class NotificationStub : MonoBehaviour
{
    public event Action<NotificationStub> onRemoved;
    public event Action<NotificationStub> onSelected;

    private Image image;
    private Image sdfImage;
    private Image currentImage;
    private Text message;
    private Text tapMessage;
    private Button stubButton;
    private Button dismissButton;
    private Animator anim;

    [NonSerialized] public DraranorMessages.Notification notification;

    private Sprite defaultImageSprite;

    private void Awake()
    {
        anim = GetComponent<Animator>();

        Transform root = transform.Find("Root");
        image = root.Find("Image").GetComponent<Image>();
        // Kept so OnDisable can restore the prefab sprite after a fetched one has replaced it.
        defaultImageSprite = image.sprite;

        sdfImage = root.Find("SDFImage").GetComponent<SdfImage>();
        message = root.Find("Text").GetComponent<Text>();
        tapMessage = root.Find("TapText").GetComponent<Text>();
        stubButton = root.GetComponent<Button>();
        dismissButton = root.Find("Close").GetComponent<Button>();
        stubButton.onClick.AddListener(OnSelected);
        dismissButton.onClick.AddListener(Dismiss);
    }

    private void OnDestroy()
    {
        if (notification != null)
        {
            // Stops a notification that is still held from calling back into a destroyed stub.
            notification.onRemove -= OnNotificationRemoved;
        }
    }

    //replenishes the notification in this pooled instance
    public void Show(DraranorMessages.Notification note)
    {
        notification = note;

        bool sdf = notification.icon.sdf;

        currentImage = sdf ? sdfImage : image;
        currentImage.color = notification.icon.color;

        // Both images stay hidden until the icon is resolved, so no stale sprite from earlier use
        // shows.
        sdfImage.enabled = false;
        image.enabled = false;

        message.text = notification.GetTitle();
        tapMessage.text = notification.GetSubTitle();
        dismissButton.gameObject.SetActive(!notification.persist);

        notification.onRemove += OnNotificationRemoved;

        gameObject.SetActive(true);
        // Clears a Dismiss trigger that may still be pending from this instance's previous
        // notification.
        anim.ResetTrigger("Dismiss");
        anim.SetTrigger("Appear");
        
        if (!string.IsNullOrEmpty(notification.icon.url))
        {
            DraranorMessages.imageCache.FetchSprite(notification.icon.url, (Sprite sprite) => {
                // The stub may be destroyed, or reused for another notification, before the fetch
                // completes; in either case this result is dropped.
                if (this == null || notification != note) return;
                // A failed fetch still shows the image with whatever sprite it already had.
                if (sprite != null)
                {
                    currentImage.sprite = sprite;
                }
                currentImage.enabled = true;
            });
        } else
        {
            image.enabled = true;
        }
    }

    private void OnNotificationRemoved()
    {
        if (this == null)
        {
            return;
        }

        if(notification != null)
        {
            notification.onRemove -= OnNotificationRemoved;
        }

        notification = null;

        if (isActiveAndEnabled)
        {
            anim.SetTrigger("Dismiss");
        }
        else
        {
            // An object that is already inactive gets no OnDisable callback, so OnDisable is
            // called directly to reset the sprites and raise onRemoved.
            gameObject.SetActive(false);
            OnDisable();
        }
    }

    //button events
    private void Dismiss()
    {
        if (notification == null || notification.persist)
        {
            return;
        }

        notification.onDismiss?.Invoke();

        DraranorMessages.RemoveNotification(notification.id);
    }

    private void OnSelected()
    {
        onSelected?.Invoke(this);

        if (notification == null)
        {
            return;
        }

        notification.onTap?.Invoke();

        if (notification.autoCancel)
        {
            DraranorMessages.RemoveNotification(notification.id);
        }
    }

    private void OnDisable()
    {
        // Disabling while a notification is still attached, e.g. when a parent is hidden, leaves
        // the stub bound and raises nothing.
        if (notification != null)
        {
            return;
        }

        image.sprite = defaultImageSprite;
        sdfImage.sprite = null;

        onRemoved?.Invoke(this);
    }

    public void EnableInteraction(bool enable)
    {
        stubButton.interactable = dismissButton.interactable = enable;
    }
}
