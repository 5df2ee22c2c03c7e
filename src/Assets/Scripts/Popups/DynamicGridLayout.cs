/*
 * Resizes the cells of the GridLayoutGroup so the grid fills its own RectTransform, recomputing
 * whenever that rect changes. When flipOrientation is set, the constraint and its count are first
 * switched between the portrait and landscape values by screen aspect.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup))]
[ExecuteInEditMode]
public class DynamicGridLayout : MonoBehaviour {
	public bool flipOrientation;
	bool lastPreference;
	RectTransform parent;
	Rect lastParentRect;
	int lastElementCount;
	GridLayoutGroup grid;
	[Header("Used if Flip Orientation is true")]
	public GridLayoutGroup.Constraint portraitConstraint;
	public int portraitCellCount;
	public GridLayoutGroup.Constraint landscapeConstraint;
	public int landscapeCellCount;

	GridLayoutGroup.Constraint lastConstraint;

	// Use this for initialization
	void Awake () {
		parent = transform as RectTransform;
		// The child count is captured only here, and every later resize uses it.
		lastElementCount = parent.childCount;
		grid = GetComponent<GridLayoutGroup>();
	}

	// Update is called once per frame
	void Update (){
		if(parent.rect != lastParentRect){
			UpdateOrientation();
			lastParentRect = parent.rect;
		}
	}

	void UpdateOrientation (){
		if(flipOrientation){
			bool isPortrait = Screen.width < Screen.height;
			grid.constraint = isPortrait ? portraitConstraint : landscapeConstraint;
			grid.constraintCount = isPortrait ? portraitCellCount : landscapeCellCount;
		}

		int primary   = grid.constraintCount;
		int secondary = grid.constraintCount;

		// The constrained axis keeps its count and the other axis is derived from the element
		// count. For example, FixedColumnCount 3 with 7 elements gives ceil(7/3) = 3 rows, so each
		// cell is width/3 by height/3. With Flexible, both axes use constraintCount.
		if(grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount){
			secondary = Mathf.CeilToInt((float)lastElementCount/primary);
		} else if(grid.constraint == GridLayoutGroup.Constraint.FixedRowCount){
			primary = Mathf.CeilToInt((float)lastElementCount/secondary);
		}
		grid.cellSize = new Vector2(parent.rect.width/primary, parent.rect.height/secondary);
	}
}
