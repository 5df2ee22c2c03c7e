/*
 * When a collider with the configured tag enters, sends the named message to that collider's
 * object if messageOther is set, to each listed target, and to a default receiver, which Start can
 * look up by name.
 */
using UnityEngine;

public class MessageTrigger : MonoBehaviour {
	public string message;
	public bool messageOther;
	public GameObject[] targets;
	public GameObject defaultReceiver;
	public string triggeredByTag = "Player";
    public string defaultRecieverName = string.Empty;

	// Use this for initialization
	void Start () {
        if(!string.IsNullOrEmpty(defaultRecieverName)) {
            defaultReceiver = GameObject.Find(defaultRecieverName);
        }
	}
	
	void OnTriggerEnter(Collider other) {
		if(other.tag != triggeredByTag) {
			return;
		}

		if(messageOther) {
			other.gameObject.SendMessage(message);
		}

		foreach(GameObject target in targets) {
			target.SendMessage(message);
		}

		if(defaultReceiver) {
			defaultReceiver.SendMessage(message);
		}
	}
}
