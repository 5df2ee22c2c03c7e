/*
 * Shows a costume preview on one of two driver dolls found under this object and hides the other;
 * Clear hides both.
 */
using UnityEngine;

public class VehicleForcedCostumePreview : MonoBehaviour 
{
	PlayerCostume[] driverDolls;

	void Awake()
	{
		driverDolls = new PlayerCostume[]{
			transform.Find("DollMale").GetComponent<PlayerCostume>(),
			transform.Find("DollFemale").GetComponent<PlayerCostume>()
		};
	}

	public void SetCostume(int driver, GameObject costume)
	{
		// Driver 0 picks DollMale and 1 DollFemale, following the array order built in Awake.
		for(int i=0; i<2; ++i)
		{
			driverDolls[i].gameObject.SetActive(i == driver);
		}

		driverDolls[driver].SetCostume(costume);

		driverDolls[driver].GetComponent<Animator>().SetTrigger("OnNewCostume");
	}

	public void Clear()
	{
		for(int i=0; i<2; ++i)
		{
			driverDolls[i].gameObject.SetActive(false);
		}
	}
}
