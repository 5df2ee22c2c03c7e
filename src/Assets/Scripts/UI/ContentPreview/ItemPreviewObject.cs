/*
 * Base for pooled preview models that show a variant by index.
 */
using UnityEngine;

public abstract class ItemPreviewObject : MonoBehaviour
{
    public abstract void Skin(int index);

    public virtual void Initialize() { }
}
