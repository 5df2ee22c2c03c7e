/*
 * Runs an intro scene where a vehicle seems to drive along an endless road. Awake measures the
 * road section prefab, and Start generates the background and a ring of sections. Update slides
 * every section backward, moves the rearmost one to the front, spins the wheels and shakes the
 * vehicle with noise. OnDisable restores the section colliders and tears everything down.
 */
using UnityEngine;

/// <summary>
/// One road section, its neighbours in the ring, and the colliders switched off while the intro
/// runs.
/// </summary>
public class SectionLink{
	public GameObject mySection;
	public GameObject nextSection;
	public GameObject prevSection;
	public Collider[] colliders;
}


public class IntroController : MonoBehaviour
{
	private GameObject thisRoadSection;
	private string roadSectionProject;
	private float roadSectionLength;
	private int numRoadSections;
	private SectionLink[] sections;
	private float roadHalfLength;

	public Vehicle vehicle;
	public int roadLength = 400;
	public float roadTranslateSpeed;
	public float vehicleWheelSpeed = 330.0f;
	public float vehicleVibrationScale = 100.0f;

	void Awake()
	{
		thisRoadSection = Resources.Load<GameObject>( Global.ResourceRoot + "/IntroRoadSection" );
		roadSectionLength = thisRoadSection.transform.Find("EndPoint").transform.localPosition.z;
		// Integer math: roadLength 400 gives 200, and a section 50 long gives 8 sections.
		roadHalfLength = roadLength/2;
		numRoadSections = roadLength / (int)roadSectionLength;
	}

	void Start()
	{
		transform.Find("BackgroundMountains").GetComponent<WorldSection>().Generate(0);
		CreateSections();
		for( int i= 0; i< vehicle.wheels.Length; i ++ )
		{
			// Random starting angles so the wheels don't start in step.
			vehicle.wheels[i].wheelMeshxForm.localEulerAngles = new Vector3( Random.Range( 0, 360),0,0);
		}
	}

	void Update()
	{
		if( vehicle == null )
			return;
		
		UpdateSections();
		RotateVehicleWheels();

		if( GameManager.muted == false && !GameManager.instance.paused )
		{
			AddVehiclePhysicsVibrations();
		}
	}

	void OnDisable()
	{
		transform.Find("BackgroundMountains").GetComponent<WorldSection>().TearDown();
		if( sections != null )
		{
			for( int i = 0 ; i < numRoadSections ; i ++ )
			{
				if( sections[i].colliders != null )
				{
					foreach( Collider c in sections[i].colliders )
					{
						c.enabled = true;
					}
					sections[i].colliders = null;
				}
				sections[i].mySection.GetComponent<WorldSection>().TearDown();
			}
		}
	}

	void CreateSections()
	{
		sections = new SectionLink[numRoadSections];
		// Sections are laid from +roadHalfLength backward: with 200 and length 50 they sit at z
		// 200, 150, and so on down to -150.
		float offset = roadHalfLength;

		for( int i = 0 ; i < numRoadSections ; i ++ )
		{
			sections[i]  = new SectionLink();
			sections[i].mySection = Instantiate( thisRoadSection, Vector3.zero, Quaternion.identity );
			sections[i].mySection.name = thisRoadSection.name;
			sections[i].mySection.transform.parent = transform;
			sections[i].mySection.transform.localPosition = new Vector3( 0, 0, offset  );
			sections[i].mySection.GetComponent<WorldSection>().Generate(Random.Range( int.MinValue, int.MaxValue));

			sections[i].colliders = sections[i].mySection.GetComponentsInChildren<Collider>(false);
			foreach( Collider col in sections[i].colliders )
			{
				col.enabled = false;
			}

			offset -= roadSectionLength;
		}

		for( int i= 0 ; i < numRoadSections ; i ++  )
		{

			// The first and last sections link to each other, closing the ring; the reads of
			// sections[1] and sections[Length-2] need at least two sections.
			if( i == 0 )
			{
				sections[0].prevSection = sections[sections.Length-1].mySection;
				sections[0].nextSection = sections[1].mySection;
			}
			else if( i == sections.Length - 1)
			{
				sections[sections.Length-1].nextSection = sections[0].mySection;
				sections[sections.Length-1].prevSection = sections[sections.Length-2].mySection;
			}
			else
			{
				sections[i].prevSection = sections[i-1].mySection;
				sections[i].nextSection = sections[i+1].mySection;
			}
				
		}
	}

	void UpdateSections()
	{
		for( int i= 0 ; i < numRoadSections ; i ++  )
		{
			// A section that slides back to -roadHalfLength moves onto its next section's
			// EndPoint. The last index wraps to section 0, the front one. Each later wrap finds
			// its next section already moved to the front, so the road keeps recycling.
			if( sections[i].mySection.transform.localPosition.z <= -roadHalfLength )
			{
				sections[i].mySection.transform.position = sections[i].nextSection.transform.Find("EndPoint").transform.position;
			}

			sections[i].mySection.transform.Translate( Vector3.back * roadTranslateSpeed * Time.deltaTime );
		}
	}

	void RotateVehicleWheels()
	{
		for( int i = 0 ; i < vehicle.wheels.Length ; i ++ )
		{
			vehicle.wheels[i].wheelMeshxForm.Rotate( Time.smoothDeltaTime * vehicleWheelSpeed, Time.smoothDeltaTime * 0f, Time.smoothDeltaTime * 0f);
		}
	}

	void AddVehiclePhysicsVibrations()
	{
		float size = 1.0f;
		float speed = 4.0f;
		// PerlinNoise along a moving x gives a smooth value of roughly 0..1 that advances four
		// units per second; bikes get an eighth of the impulse.
		float z = size * Mathf.PerlinNoise( Time.time * speed, 0.0f );
	
		if( vehicle.isBike == true )
		{
			vehicle.rBody.AddForce( Vector3.down * z * vehicleVibrationScale/8f, ForceMode.Impulse);
		}
		else
		{
			vehicle.rBody.AddForce( Vector3.down * z * vehicleVibrationScale, ForceMode.Impulse);
		}
	}
}
