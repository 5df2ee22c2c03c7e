using UnityEngine;

/* DebugGraph
 * 
 * Initialised on first use, self contained - new objects created as necessary.
 * 
 * Use as so :
 * 
 * DebugGraph.GetInstance().AddData(Time.deltaTime.ToMilliseconds(),0);
 * DebugGraph.GetInstance().AddData(Time.deltaTime.ToMilliseconds(),1);
 * 
 */
public class DebugGraph : MonoBehaviour {
    
	Vector2 pos = new Vector2(-0.5f,-0.5f);
	Vector2 size = Vector2.one;

	public float shadowOffset = 1;
	public float SHADE_SCALE = 5f;

	static Material lineMaterial;
	static DebugGraph instance;

	public static DebugGraph GetInstance()
	{
		// AddComponent runs Awake at once, which sets instance before it is returned.
		if(!instance)
		{
			var obj = new GameObject("DebugGraph");
			obj.AddComponent<DebugGraph>();
		}
		return instance;
	}

	// public APIs
	public void AddData(float sample, int dataSet = 0)
	{
	}
		

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		// A stale duplicate must not clear a newer instance.
		if(instance == this)
			instance = null;
	}
}
