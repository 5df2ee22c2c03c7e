/*
 * Plays an impact effect when this rigidbody hits a ground or destructible layer hard enough. It
 * spawns particle FX aligned to the contact normal and records the FX with the replay manager. It
 * also plays a sound and makes the parent driver wince.
 */
using UnityEngine;

public class ImpactEffect : MonoBehaviour {
	
	public	float impactMagnitude = 1f;
	public	float inheritVelocityScale = 1f;
	public	FXManager.FXType fxType;
	public	AudioManager.SoundType soundType;
	public	float maxRate = 0.25f;
	public	bool inheritVelocity;
	public	bool inverseNormal;

	private	float nextEmitTime;
	private Rigidbody rBody;
	private Driver parentDriver;

	private int groundLayer;
	private int destructibleLayer;
	private int destructibleSmallLayer;

	void Awake()
	{
		parentDriver = GetComponentInParent<Driver>();
		groundLayer = LayerMask.NameToLayer("Ground");
	    destructibleLayer = LayerMask.NameToLayer("Destructible");
	    destructibleSmallLayer = LayerMask.NameToLayer("DestructibleSmall");
		rBody = GetComponent<Rigidbody>();
	}

	void OnCollisionEnter( Collision collision )
	{
		int layer = collision.gameObject.layer;

		if( layer == groundLayer || layer == destructibleLayer || layer == destructibleSmallLayer )
		{
				// Rate limit: after an effect at Time.time 3.0 with maxRate 0.25, hits before 3.25
				// are ignored; hits too slow to pass the next check don't start the cooldown.
				if( Time.time > nextEmitTime )
				{
					if( collision.relativeVelocity.magnitude > impactMagnitude )
					{

						ContactPoint contact = collision.contacts[0];
						Quaternion rotation;
						// Turns the particle system's up axis, or its down axis when inverseNormal
						// is set, onto the contact normal.
						if( inverseNormal == true )
							rotation = Quaternion.FromToRotation( Vector3.down, contact.normal );
						else
							rotation = Quaternion.FromToRotation( Vector3.up, contact.normal );

						if( fxType != FXManager.FXType.None )
						{
							ParticleSystem ps =	FXManager.instance.CreateFX( fxType, contact.point, rotation );

							if( inheritVelocity == true )
							{
								// The same scaled velocity goes to the live particles and to the
								// replay record, so both move alike.
								Vector3 velocity = rBody.velocity * inheritVelocityScale;
								FXManager.instance.ApplyInheritedVelocityToParticleSystem( ps, velocity );
								BrakesReplayManager.SpawnFx( fxType, contact.point, rotation, velocity );
							} 
							else
								BrakesReplayManager.SpawnFx( fxType, contact.point, rotation );
						}

						if( soundType != AudioManager.SoundType.None )
							AudioManager.instance.PlaySoundEffect( soundType, true, false, this.transform );

						nextEmitTime = Time.time + maxRate;

						if( parentDriver != null )
							parentDriver.ChangeExpression( Driver.FaceExpression.Wince );

					}
				}
		}
	}
}
