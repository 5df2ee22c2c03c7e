/*
 * Dims a set of graphics while their Button is not interactable. Awake stores each graphic's color
 * and a copy with RGB scaled to 40% and alpha kept, and Update swaps between them only when
 * interactable changes.
 */
using UnityEngine;
using UnityEngine.UI;


public class DimButtonHierarchy : MonoBehaviour
{
    public Graphic[] images;

    private Color[] startColors;
    private Color[] dimmedColors;
    /// <summary>
    /// Starting at true makes a button that begins non-interactable dim on its first Update.
    /// </summary>
    private bool lastInteractibleState = true;

    private Button parentButton;


    void Awake()
    {
        startColors = new Color[images.Length];
        dimmedColors = new Color[images.Length];

        for (int i = 0; i < images.Length; i++)
        {
            startColors[i] = images[i].color;
            // For example, (1, 0.5, 0.25, 1) dims to (0.4, 0.2, 0.1, 1).
            Vector3 rgb = new Vector3(startColors[i].r, startColors[i].g, startColors[i].b) * 0.4f;
            dimmedColors[i] = new Color(rgb.x, rgb.y, rgb.z, startColors[i].a);
        }
        parentButton = GetComponent<Button>();

    }

    void Update()
    {
        if (parentButton.interactable != lastInteractibleState)
        {
            for (var i = 0; i < images.Length; i++)
            {
                images[i].color = parentButton.interactable ? startColors[i] : dimmedColors[i];
            }
            lastInteractibleState = parentButton.interactable;
        }
    }
}
