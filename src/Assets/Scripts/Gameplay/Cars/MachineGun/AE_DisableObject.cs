using UnityEngine;

// Animation event receiver: the key at the end of the gun's Disable clip calls DisableObject,
// which switches off theObject (the guns' base, handed in by LightMachineGuns / MachineGun).
public class AE_DisableObject : MonoBehaviour {

    public GameObject theObject;

    public void DisableObject() {
        // theObject must be assigned before the event fires.
        theObject.SetActive(false);
    }
}
