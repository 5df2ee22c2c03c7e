/*
 * Links destructible objects into a chain: each enabled root subscribes its OnDestruct and OnShot
 * to the pre events of the nearest root above it. A break or shot on a root first raises pre
 * events, which pass it down through child roots. It then raises post events for its own
 * listeners, such as DestructibleProp effects. Finally it deactivates the object, and OnDisable
 * then drops the link to the parent.
 */
using System;
using UnityEngine;

public class DestructibleRoot : MonoBehaviour
{
    #region Events
	
	public event Action<Collider, bool> preDestruct;
	public event Action<Vector3, float> preShot;

    public event Action<Collider, bool> postDestruct;
    public event Action<Vector3, float> postShot;
    #endregion Events

    DestructibleRoot destructibleParent;

    DestructibleRoot FindDestructibleParent()
    {
        Transform parent = this.transform.parent;
        
        // The search starts at the parent, so a root never finds itself.
        return parent == null ? null : parent.GetComponentInParent<DestructibleRoot>();
    }

    void OnEnable()
    {
        // Roots that are already linked skip subscribing again, which avoids duplicate handlers.
        if(destructibleParent != null)
        {
            return;
        }

        this.destructibleParent = this.FindDestructibleParent();
        if (this.destructibleParent != null)
        {
            this.destructibleParent.preDestruct += this.OnDestruct;
            this.destructibleParent.preShot += this.OnShot;
        }
    }

    void OnDisable()
	{
        if(destructibleParent == null)
        {
            return;
        }

		this.destructibleParent.preDestruct -= this.OnDestruct;
		this.destructibleParent.preShot -= this.OnShot;

        // Clearing the link lets the next OnEnable look up the parent again.
        destructibleParent = null;
	}

    //Functions called to trigger events
    public void OnDestruct(Collider other, bool blasted = false)
	{
		if(this.preDestruct != null)
		{
			this.preDestruct(other, blasted);
		}
        if(this.postDestruct != null)
        {
            this.postDestruct(other, blasted);
        }

		this.gameObject.SetActive(false);
	}

	public void OnShot(Vector3 fromDirection, float force)
	{
		if(this.preShot != null)
		{
			this.preShot(fromDirection, force);
		}
        if (this.postShot != null)
        {
            this.postShot(fromDirection, force);
        }

        this.gameObject.SetActive(false);
    }
}
