/*
 * Places a named leaderboard marker in a world section. Setup labels it, parents it to the section
 * and asks for it to be destroyed when the section tears down. Calc then drops it onto the ground
 * and traces the ground profile around it with a line.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreMarker : MonoBehaviour
{
    public LayerMask layerMask;

    private Text displayText;
    public float yBias = 0.25f;

    void Awake() {
        displayText = transform.Find("Canvas/UserMarker/Text").GetComponent<Text>();
    }
	
	public void Setup(WorldSection section, float zPos, string displayName) {
        displayText.text = displayName;
        transform.SetParent(section.transform);
        section.OnTearDown(TearDown);
        transform.position = new Vector3(0, 0, zPos);
        Calc();
    }
	
	void TearDown() {
		Destroy(gameObject);
	}
	
	void Calc () 
	{
        RaycastHit hit = new RaycastHit();

	    // Casting down from 1000 units above over 2000 units finds ground within the layer mask;
	    // on a miss, the marker stays at height 0 and gets no line.
	    if (Physics.Raycast(transform.position + Vector3.up * 1000,
	            Vector3.down, out hit, 2000, layerMask)) {

	        transform.position = hit.point;

	        var line = transform.Find("GroundLine").GetComponent<LineRenderer>();

	        var p = transform.position;

	        var ys = new float[17];
	        var groundFound = new bool[17];

	        int count = 0;
	        
	        for (int i = 0; i < 17; i++) {
	            // Seventeen samples 2 units apart span x offsets from +16, through 0 at i = 8, to
	            // -16; samples that hit nothing are left out of the line.
	            Vector3 testPoint = new Vector3(p.x + 2.0f * (8 - i), p.y + 100.0f, p.z);

	            if (Physics.Raycast(testPoint, Vector3.down, out hit, 200, layerMask)) {
                    ys[i] = hit.point.y - transform.position.y + yBias;
	                groundFound[i] = true;
	                count++;
	            }
	        }

	        line.positionCount = count;

	        int j = 0;

	        for (int i = 0; i < 17; i++) {
	            if (groundFound[i]) {
                    line.SetPosition(j++, new Vector3(2.0f * (8 - i), ys[i], 0));
	            }
	        }
	    }
	}
}
