using UnityEngine;

// Animation event relay: the clip's event calls Send on the animated object, which passes the message on to reciever.
public class AE_SendMessage : MonoBehaviour
{
    public GameObject reciever;

    public void Send(string message)
    {
        reciever.SendMessage(message);
    }
}
