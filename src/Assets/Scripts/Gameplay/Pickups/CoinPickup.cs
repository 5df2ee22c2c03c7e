/*
 * Handles a coin pickup: unless the collector is a ghost, it adds a coin, shows a bling at the
 * coin's canvas position and raises onCoinCollected, then plays a collect effect and passes on to
 * the base Pickup.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinPickup : Pickup {

    public static event System.Action onCoinCollected;

    protected override void OnCollected(Collider other) {
        int otherLayer = other.gameObject.layer;
        // Ghost state is read from the vehicle, the player's driver or the hamster ball, depending
        // on the collider's layer; any other layer counts as not a ghost.
        bool isGhost = false;
        if( otherLayer == vehicleLayer) {
            isGhost |= other.GetComponentInParent<Vehicle>().bGhost;
        }
        else if( otherLayer == driverLayer) {
            isGhost |= GameManager.instance.playerVehicle.myDriver.bGhost;
        }
        else if( otherLayer == hamsterLayer) {
            isGhost |= other.GetComponent<HamsterBall>().wasDriverGhost;
        }

        if(!isGhost){
            GameData.AddCollectedCoin();
            Vector3 coinUIPosition = CoinBlinger.instance.canvasRect.WorldToCanvasPosition(CameraManager.instance.activeCamera, transform.position);
            CoinBlinger.instance.SpawnBling(coinUIPosition, GameData.GetCoinValue());
            if(onCoinCollected != null) {
                onCoinCollected();
            }
        }

        Rigidbody rbody = other.gameObject.layer == vehicleLayer ? other.transform.root.GetComponent<Vehicle>().rBody : other.GetComponent<Rigidbody>();
        if(rbody != null) {
            Vector3 rigidVelocity = rbody.velocity;
            // The effect takes the collector's x velocity times 5, its y velocity raised to at
            // least 5, and z unchanged, so (2, -1, 3) becomes (10, 5, 3).
            rigidVelocity = new Vector3(rigidVelocity.x * 5, Mathf.Max(rigidVelocity.y,5), rigidVelocity.z);
            FXManager.instance.CreateFX(FXManager.FXType.CoinCollect, transform.position, Quaternion.identity, rigidVelocity);
        }

        base.OnCollected(other);
    }
}
