/*
 * Scrolls one material's texture offset at uvAnimationRate units per second, wrapping each axis so
 * the offset stays below 1 in size.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour
{

    private Renderer myRenderer;
    public int materialIndex;
    public Vector2 uvAnimationRate = new Vector2(1.0f, 0);
    public string textureName = "_MainTex";
    Vector2 uvOffset = Vector2.zero;

    void Awake() {
        myRenderer = GetComponent<Renderer>();
    }

    void LateUpdate()
    {
        uvOffset += ( uvAnimationRate * Time.deltaTime );
        // At a rate of 1, the x offset wraps back near 0 after one second.
        uvOffset.x %= 1.0f;
        uvOffset.y %= 1.0f;
        if(myRenderer.isVisible && myRenderer.enabled)
            myRenderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
    }
}
