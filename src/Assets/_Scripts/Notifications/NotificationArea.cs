/*
 * Shows DraranorMessages notifications in a fixed pool of NotificationStub children, stacked
 * downward in the order they were added. stubsShown holds the visible stubs in slot order. When
 * the pool is full, extra notifications wait until a stub is removed, and then the notification
 * list is read again. While any stub is visible and the user has not tapped or removed one, an
 * Animator hint trigger fires every seven seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;


public class NotificationArea : MonoBehaviour
{
    private NotificationStub[] notifications;
    private List<NotificationStub> stubsShown;
    private Animator tapHint;

    private bool userInteracted;
    private float timeSinceNotificationAppeared;

    private void Awake()
    {
        // Passing true includes inactive children, so the pool covers every stub whether shown or
        // not.
        notifications = transform.Find("Root").GetComponentsInChildren<NotificationStub>(true);
        stubsShown = new List<NotificationStub>(notifications.Length);
        tapHint = GetComponent<Animator>();
    }

    private void Start()
    {
        foreach (NotificationStub stub in notifications)
        {
            stub.gameObject.SetActive(false);
            stub.onRemoved += OnStubRemoved;
            stub.onSelected += OnStubSelected;
        }

        CheckNotifications();
    }

    private void OnEnable()
    {
        CheckNotifications();
        DraranorMessages.notificationAdded += OnNotificationAdded;
    }

    private void OnDisable()
    {
        DraranorMessages.notificationAdded -= OnNotificationAdded;
    }

    private void Update()
    {
        UpdateHint();
    }

    private void UpdateHint()
    {
        // userInteracted is only ever set to true, so after the first tap or removal the hint
        // stops for the life of this component.
        if (stubsShown.Count == 0 || userInteracted == true)
        {
            return;
        }

        timeSinceNotificationAppeared += Time.unscaledDeltaTime;

        // Uses unscaled time, so the hint still counts while Time.timeScale is zero.
        if (timeSinceNotificationAppeared > 7)
        {
            timeSinceNotificationAppeared = 0;
            tapHint.SetTrigger("ShowHint");
        }
    }

    private NotificationStub FindStubForNotification(DraranorMessages.Notification notification)
    {
        return Array.Find(notifications, (NotificationStub stub) => { return stub.notification == notification; });
    }

    private void CheckNotifications()
    {
        DraranorMessages.Notification[] notes = DraranorMessages.GetNotifications();

        if (notes == null) return;

        foreach (DraranorMessages.Notification note in notes)
        {
            if(FindStubForNotification(note) != null)
            {
                continue;
            }
            
            // A null result means no free stub remains, so the remaining notifications wait for
            // OnStubRemoved.
            if(AddStub(note) == null)
            {
                break;
            }
        }
    }

    private void OnNotificationAdded(DraranorMessages.Notification notification)
    {
        // Unity's overloaded comparison catches a destroyed component that is still subscribed to
        // the static event.
        if (this == null) return;

        // While inactive, the notification is picked up by CheckNotifications on the next enable.
        if (isActiveAndEnabled)
        {
            AddStub(notification);
        }
    }
    
    private void SetStubPosition(NotificationStub stub, int slot)
    {
        RectTransform rt = stub.transform as RectTransform;
        float height = rt.sizeDelta.y;
        // Centres the stub in its slot counted down from the top, e.g. height 100 at slot 2 gives
        // y = -250.
        float newPos = (height / 2) + (height * slot);
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -newPos);
    }

    private NotificationStub AddStub(DraranorMessages.Notification notification)
    {
        // A stub is free when its own GameObject is inactive.
        NotificationStub stub = Array.Find(notifications, (NotificationStub ns) => { return ns.gameObject.activeSelf == false; });

        if (stub != null)
        {
            SetStubPosition(stub, stubsShown.Count);
            stubsShown.Add(stub);
            stub.Show(notification);
        }

        return stub;
    }

    private void OnStubRemoved(NotificationStub stub)
    {
        userInteracted = true;

        // Taken before removal, because only a full pool could have left notifications unshown, so
        // only then is the list checked again.
        bool reloadStubsFromQueue = (stubsShown.Count == notifications.Length);

        int slot = stubsShown.IndexOf(stub);
        stubsShown.RemoveAt(slot);

        // Moves each later stub up one slot to close the gap.
        for(; slot < stubsShown.Count; ++slot)
        {
            SetStubPosition(stubsShown[slot], slot);
        }

        if (reloadStubsFromQueue)
        {
            CheckNotifications();
        }
    }

    private void OnStubSelected(NotificationStub stub)
    {
        userInteracted = true;
    }

    public void EnableInteraction(bool enable)
    {
        foreach(NotificationStub stub in notifications)
        {
            stub.EnableInteraction(enable);
        }
    }
}
