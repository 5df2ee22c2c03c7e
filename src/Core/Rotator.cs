/*
 * Spins the GameObject each frame at fixed per-axis speeds, scaling by unscaled delta time
 * (unaffected by time scale) or by smoothed delta time.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public bool useUnscaledTime = false;
    
    // Rotation speed in degrees (per second) at various context
    public int xRotationSpeed=0, yRotationSpeed=0, zRotationSpeed=0;     

    private Transform xForm;
      
    void Start()
    {
        xForm = transform;
    }
    void Update()
    {
        // Example: yRotationSpeed 90 at 0.02 s per frame turns 1.8 degrees per frame, 90 degrees
        // per second.
        if (useUnscaledTime == true)
        {
            xForm.Rotate(Time.unscaledDeltaTime * xRotationSpeed, Time.unscaledDeltaTime * yRotationSpeed, Time.unscaledDeltaTime * zRotationSpeed);
        }
        else
        {
            xForm.Rotate(Time.smoothDeltaTime * xRotationSpeed, Time.smoothDeltaTime * yRotationSpeed, Time.smoothDeltaTime * zRotationSpeed);
        }
    }
}
