/*
 * Keeps this transform aimed at a target, or at the target position plus offset, on enable and in
 * LateUpdate, so it follows where the target moved this frame.
 */
using UnityEngine;
 
public class Lookat : MonoBehaviour
{
    public bool useOffset;
	public Transform target;
	public Vector3 offset;

	 
	private Transform xForm;
	
	void Awake()
	{
		xForm = transform;
	}
	
	void OnEnable()
	{
		if( target != null )
		{
			if( useOffset == true )
            	xForm.LookAt(target.position + offset);
           	else
           		xForm.LookAt(target);
		}
	}
	
	void LateUpdate () 
	{       
		if( target == null )
			return;
        if( useOffset == true )
            xForm.LookAt(target.position + offset);
        else
        	xForm.LookAt(target);
    }
}
