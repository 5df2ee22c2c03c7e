using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
// Helper behaviour for defining groups of graphics all to change color at once.
// Useful for fading a whole group of UI elements at once without changing each
// element's original color or needing to know if the element has an alpha or not.
public class ColorGraphicGroup : MonoBehaviour
{
    public Color color;
    public List<Graphic> elements;
    int lastCount = 0;
    public bool onUpdate;

    void Update()
    {
        if (!onUpdate) return;
        ChangeColor(color);
    }

    void OnEnable()
    {
        // Forced so the group is recolored even when the color matches the last one applied.
        ChangeColor(color, true);
    }

    public void ChangeColor(Color newColor, bool force = false)
    {
        // Skips when nothing changed; comparing the element count catches graphics added to the
        // list, so they get the current color too.
        if (!force && newColor == color && elements.Count == lastCount) return;

        color = newColor;
        lastCount = elements.Count;
        for (int i = 0; i < elements.Count; ++i)
        {
            if (elements[i] == null)
            {
                elements.RemoveAt(i);
                // Step back after removing a destroyed graphic so the element that shifted into
                // this slot is not skipped.
                --i;
            }
            else
            {
                elements[i].color = newColor;
            }
        }
    }

    public void AddGraphic(Graphic graphic)
    {
        elements.Add(graphic);
        ChangeColor(color, true);
    }
}
