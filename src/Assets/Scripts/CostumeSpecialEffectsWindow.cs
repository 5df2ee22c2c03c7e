/*
 * Shows the crash-effect panel and preview, and the object-trail preview, that match a costume by
 * toggling children named after enum values. Child i stands for enum value i+1, so a value of 0
 * activates nothing. If UpdateState runs before Awake, the values are stored and applied when
 * Awake runs.
 */
using UnityEngine;

public class CostumeSpecialEffectsWindow : MonoBehaviour {
	GameObject[] CEPanels;
	GameObject[] CEPreviews;
	GameObject[] OTPreviews;

	CrashEffect.Effect lastCE;
	ObjectTrail.Trail lastOT;

	bool bInited = false;

	void Awake () {
		Transform CEPreviewUnits = GameObject.Find("CrashEffectsPreview").transform;
		CEPreviews = new GameObject[CEPreviewUnits.childCount];
		CEPanels = new GameObject[CEPreviewUnits.childCount];

		for(int i = 0; i < CEPreviewUnits.childCount; i++) {
			string name = ((CrashEffect.Effect)(i+1)).ToString();
			CEPreviews[i] = CEPreviewUnits.Find(name).gameObject;
			CEPanels[i] = transform.Find(name).gameObject;
		}

		Transform OTPreviewUnits = GameObject.Find("ObjectTrailPreview").transform;
		OTPreviews = new GameObject[OTPreviewUnits.childCount];

		for(int i = 0; i < OTPreviewUnits.childCount; i++) {
			string name = ((ObjectTrail.Trail)(i+1)).ToString();
			OTPreviews[i] = OTPreviewUnits.Find(name).gameObject;
		}

		SetCrashEffect(lastCE);
		SetObjectTrail(lastOT);

		bInited = true;
	}

	void SetCrashEffect(CrashEffect.Effect CE) {
		for(int i = 0; i < CEPreviews.Length; i++) {
			// For example, an effect value of 3 activates only child index 2.
			bool bIsActive = i == ((int)CE - 1);
			CEPanels[i].SetActive(bIsActive);
			CEPreviews[i].SetActive(bIsActive);
		}
		
		lastCE = CE;
	}

	void SetObjectTrail(ObjectTrail.Trail OT) {
		for(int i = 0; i < OTPreviews.Length; i++) {
			bool bIsActive = i == ((int)OT - 1);
			OTPreviews[i].SetActive(bIsActive);
		}

		lastOT = OT;
	}

	/// <summary>
	/// Only values that differ from the last ones applied touch any objects.
	/// </summary>
	public void UpdateState(CrashEffect.Effect CE, ObjectTrail.Trail OT) {
		if(!bInited) {
			lastCE = CE;
			lastOT = OT;
			return;
		}
		if(CE != lastCE)
			SetCrashEffect(CE);
		
		if(OT != lastOT)
			SetObjectTrail(OT);
	}
}
