using UnityEngine;

public class ArmorEffectsController : MonoBehaviour
{
    // Fits the armor effects to the vehicle body they are made for: they ride on the mount and take on its scale.
    public void SetScale(Transform mount) {
        transform.SetParent(mount, false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }
}
