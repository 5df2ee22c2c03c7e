using UnityEngine;

// Sits on a category button of the selection screens: the colours the screen tints its background with for that category.
public class SelectionCategoryContainer : MonoBehaviour
{
    public Color BGColor;
    public Color BGHighlightedColor;
}
