/*
 * Renders preview models into a 512-pixel render texture and turns them into sprites. Awake fills
 * a pool from the Pool children, keyed by child order. RenderSprite by type skins the pooled
 * model. The GameObject overload frames the item with RenderItem, renders it and copies the pixels
 * to a new texture. It then sends the item back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPreviewSystem : MonoBehaviour
{
    public Sprite CoinImage;

    Transform spawnPoint;
    Transform poolRoot;
    Camera cam;

    const int ITEM_TEX_SIZE = 512;
    RenderTexture rTexture;

    Dictionary<ItemType, ItemPreviewObject> itemPreviewPool = new Dictionary<ItemType, ItemPreviewObject>();
    
    public float renderEdgeWidth = 0.2f;

    Rect spriteRect { get { return new Rect(0, 0, rTexture.width, rTexture.height); } }

    public static ItemPreviewSystem instance = null;

    public enum ItemType
    {
        MaleCostume,
        FemaleCostume,
        Vehicle
    }

	void Awake()
    {
        cam = GetComponentInChildren<Camera>(true);

        rTexture = new RenderTexture(ITEM_TEX_SIZE, ITEM_TEX_SIZE, 16, RenderTextureFormat.ARGB32);
        cam.targetTexture = rTexture;

        spawnPoint = transform.Find("RenderPosition");
        poolRoot = transform.Find("Pool");
        for (int i = 0; i < poolRoot.childCount; i++)
        {
            var obj = poolRoot.GetChild(i).GetComponent<ItemPreviewObject>();
            // Child order maps to ItemType: child 0 is MaleCostume, 1 FemaleCostume, 2 Vehicle.
            itemPreviewPool.Add((ItemType)i, obj);
            obj.Initialize();
        }

        instance = this;
	}

    public Texture RenderItem(GameObject item)
    {
        Bounds itemBounds = FindItemBounds(item);
        Vector3 itemSize = itemBounds.size;

        // Width counts only after dividing by the aspect, so the vertical field of view covers the
        // wider side; height 2, edge 0.2 and camera z 5 give 2·atan(1.2/5), about 27 degrees.
        float itemSizeLength = itemSize.x > itemSize.y ? itemSize.x / cam.aspect : itemSize.y;
        cam.fieldOfView = 2 * Mathf.Atan(((itemSizeLength * 0.5f) + renderEdgeWidth) / cam.transform.localPosition.z) * Mathf.Rad2Deg;

        item.transform.SetParent(spawnPoint, false);
        // Bounds were taken before reparenting, so the spawn point is moved by the negated bounds
        // centre in x and y.
        spawnPoint.position = new Vector3(-itemBounds.center.x, -itemBounds.center.y, transform.position.z);

        cam.enabled = true;
        // ReadPixels in RenderSprite reads from the active render texture.
        RenderTexture.active = rTexture;

        return rTexture;
    }

    public Sprite RenderSprite(GameObject item)
    {
        RenderItem(item);

        Texture2D spriteTexture = new Texture2D(ITEM_TEX_SIZE, ITEM_TEX_SIZE);
        cam.Render();
        spriteTexture.ReadPixels(spriteRect, 0, 0);
        spriteTexture.Apply();

        // Any item passed here ends up inactive under the pool root, pooled or not.
        Release(item);

        return Sprite.Create(spriteTexture, spriteRect, Vector2.one / 2, 100);
    }
    
    public Sprite RenderSprite(ItemType type, int index)
    {
        var obj = GetPreviewObject(type);
        obj.GetComponent<ItemPreviewObject>().Skin(index);
        return RenderSprite(obj.gameObject);
    }

    Bounds FindItemBounds(GameObject item)
    {
        var renderers = item.GetComponentsInChildren<Renderer>();

        // Bounds start from the first renderer, so the item needs at least one.
        Bounds resultBounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            resultBounds.Encapsulate(renderers[i].bounds);
        }

        return resultBounds;
    }

    ItemPreviewObject GetPreviewObject(ItemType type)
    {
        var obj = itemPreviewPool[type];
        obj.gameObject.SetActive(true);
        return obj;
    }

    public void Release(GameObject item)
    {
        item.SetActive(false);
        item.transform.SetParent(poolRoot);
    }
}
