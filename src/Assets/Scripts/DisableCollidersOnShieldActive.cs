using System;
using UnityEngine;


public class DisableCollidersOnShieldActive : MonoBehaviour
{
    // Colliders
    private Collider[] colliders;

    // Flags
    private bool collidersDisabled;

    void OnEnable()
    {
        if (!GameManager.GetPropCollisionsEnabled())
        {
            DisableColliders();
        }
    }

    void OnDisable()
    {
        // Only re-enables colliders this component switched off itself.
        if (collidersDisabled)
        {
            EnableColliders();
        }
        // Drops the cache so the next enable collects the colliders again, including children
        // added since.
        colliders = null;
    }

    /* DisableColliders
     * @desc   Disables all of the colliders on this object and changes
     *         it's internal flag to indicate that colliders have been disabled.
     */
    private void DisableColliders()
    {
        if (colliders == null)
        {
            // Includes inactive children. Trigger colliders are left out, so trigger zones keep
            // working.
            colliders = Array.FindAll(GetComponentsInChildren<Collider>(true), collider => !collider.isTrigger);
        }
        for (var i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
        collidersDisabled = true;
    }

    /* EnableColliders
     * @desc   Enables all of the colliders on this object and changes
     *         it's internal flag to indicate that colliders have been enabled.
     */
    private void EnableColliders()
    {
        if (colliders == null)
        {
            colliders = Array.FindAll(GetComponentsInChildren<Collider>(true), collider => !collider.isTrigger);
        }
        for (var i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = true;
        }
        collidersDisabled = false;
    }
}
