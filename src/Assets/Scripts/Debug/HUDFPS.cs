using UnityEngine;


public class HUDFPS : MonoBehaviour 
{
	public	float updateInterval = 0.5f;

	private float accum = 0; // FPS accumulated over the interval
	private int frames = 0; // Frames drawn over the interval
	private float timeleft; // Left time for current interval

	void Start()
	{
		timeleft = updateInterval;  
	}

	void Update()
	{
		timeleft -= Time.deltaTime;
		// Averages per-frame rates rather than frames over elapsed time. For example, frames of 10
		// ms and 30 ms give (100 + 33.3) / 2 = 66.7.
		accum += 1f/Time.unscaledDeltaTime;
		++frames;

		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 )
		{
			// display two fractional digits (f2 format)
			float fps = accum/frames;
			string format = System.String.Format("FPS {0:F2}",fps);

			DebugCanvas.line1 = format;

			// Red below 10 FPS, yellow below 30, green otherwise.
			if(fps < 10)
				DebugCanvas.color1 = Color.red;
			else if(fps < 30)
				DebugCanvas.color1 = Color.yellow;
			else
				DebugCanvas.color1 = Color.green;
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
		}
		
	}
}
