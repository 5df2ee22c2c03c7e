using UnityEngine;

// Shows the vehicle chosen on the vehicle screen: a still copy of its prefab under this object.
public class CarSelection : MonoBehaviour
{
    public static CarSelection instance;

    int carIndex = -1;
    GameObject car;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void SetCar(int index)
    {
        if (index == carIndex)
            return;

        if (car != null)
            Destroy(car);

        carIndex = index;
        car = Instantiate(Resources.Load<GameObject>(VehicleInfoSet.instance.data[index].GetPrefabPath()), transform);
        car.transform.localPosition = Vector3.zero;
        car.GetComponentInChildren<Rigidbody>().isKinematic = true;
    }
}
