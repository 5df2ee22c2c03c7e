/*
 * Shows one vehicle as the preview by replacing its child with a frozen copy of the vehicle prefab
 * chosen by index.
 */
using UnityEngine;

public class VehiclePreviewObject : ItemPreviewObject
{
    public override void Skin(int index)
    {
        if (transform.childCount > 0)
            DestroyImmediate(transform.GetChild(0).gameObject);

        GameObject vehicle = Resources.Load<GameObject>(VehicleInfoSet.instance.data[index].GetPrefabPath());

        Vehicle vehiclePreview = Instantiate(vehicle, transform).GetComponent<Vehicle>();
        vehiclePreview.transform.localPosition = Vector3.zero;
        vehiclePreview.GetComponentInChildren<Rigidbody>().isKinematic = true;   // 플레이어가 없으므로
        vehiclePreview.GetComponentInChildren<VehicleAbilityManager>().enabled = false;
    }
}
