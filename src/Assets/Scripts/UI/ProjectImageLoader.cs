using UnityEngine;

public class ProjectImageLoader : MonoBehaviour {

    public string path;
    public Vector3 offset;
    public float seasonalScale = 1.0f; //adjust this in case the new seasonal image needs to be bigger

    /// <summary>
    /// Loads path under Global.ResourceRoot; aspect is preserved so sprites aren't stretched.
    /// </summary>
    void Start()
    {
        string local = Global.ResourceRoot + "/" + path;
        UnityEngine.UI.Image image = GetComponent<UnityEngine.UI.Image>();
        image.preserveAspect = true;
        image.sprite = Resources.Load<Sprite>(local);//path
    }


}
