/*
 * Drives the player's shield effect. When the shield ability turns on, it plays the particles,
 * grows the mesh from zero to its starting scale and turns prop collisions off. Once about a
 * second of shield time is left, or the vehicle cliffs or crashes, it stops the particles, plays
 * the off sound and shrinks the mesh away. The on flag is shared by Update, TurnOff and both
 * coroutines, and it keeps TurnOff from running twice.
 */
using UnityEngine;
using System.Collections;

public class ShieldFXController : MonoBehaviour
{
    public ParticleSystem fx;
    public GameObject mesh;
    private Transform meshXForm;

    /// <summary>
    /// Total shield length in seconds, read from the ability manager when the shield turns on and
    /// combined with the normalised time remaining to get the seconds left.
    /// </summary>
    private float shieldDuration;

    private float scaleUpDuration = 0.3f;
    private float scaleDownDuration = 1.0f;

    private Vector3 initScale;

    private bool on;

    private VehicleAbilityManager abilityManager;

    private void Awake() {
        meshXForm = mesh.transform;
        initScale = meshXForm.localScale;
    }

    private void OnEnable() {
        VehicleAbilityManager.onPickupStatusChanged += ToggleShield;
        Vehicle.onVehicleCliffed += TurnOff;
        Vehicle.onVehicleCrashed += TurnOff;
    }

    private void OnDisable() {
        VehicleAbilityManager.onPickupStatusChanged -= ToggleShield;
        Vehicle.onVehicleCliffed -= TurnOff;
        Vehicle.onVehicleCrashed -= TurnOff;
    }

    private void ToggleShield(Vehicle.Ability type, bool isOn) {
        if (type != Vehicle.Ability.Shield) {
            return;
        }

        if (isOn) {
            fx.Play();
            on = true;

            abilityManager = GameManager.instance.playerVehicle.abilityManager;
            shieldDuration = abilityManager.GetAbilityDuration(Vehicle.Ability.Shield);

            StartCoroutine(ScaleShieldUp());

            GameManager.SetPropCollisionsEnabled(false);
        }
    }

    private void Update() {
        if (on) {
            // Seconds left is the total times the normalised remainder. A 10-second shield at 0.1
            // has 1 second left, which meets scaleDownDuration, so the shrink finishes about when
            // the ability ends.
            if (shieldDuration*abilityManager.GetNormalizedTimeRemaining(Vehicle.Ability.Shield) <= scaleDownDuration) {
                TurnOff();
            }
        }
    }

    private void TurnOff() {
        if (!on) {
            return;
        }

        on = false;

        fx.Stop();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.ShieldPickupOff, false, false, null);

        StartCoroutine(ScaleShieldDown());
    }

    private IEnumerator ScaleShieldUp() {
        var lerp = 0f;

        var scale = initScale;
        var current = 0f;

        meshXForm.localScale = Vector3.zero;

        mesh.SetActive(true);

        // At 0.15 seconds the mesh is at half size. The clamp and the assignment after the loop
        // leave it exactly at its starting scale.
        while (lerp < scaleUpDuration) {
            lerp += Time.deltaTime;
            current = lerp / scaleUpDuration;
            if (current > 1.0f) {
                current = 1.0f;
            }

            meshXForm.localScale = scale*current;

            yield return 0;
        }

        meshXForm.localScale = initScale;
    }

    private IEnumerator ScaleShieldDown() {
        var lerp = 0f;

        var scale = initScale;
        var current = 0f;
        // The remainder at the moment of turning off is the baseline that a fresh pickup must
        // exceed.
        var remaining = abilityManager.GetNormalizedTimeRemaining(Vehicle.Ability.Shield);

        while (lerp < scaleDownDuration && !on) {
            // a shield picked up in its last second keeps the ability on, with no new status change: it takes over
            if (abilityManager.IsAbilityActive(Vehicle.Ability.Shield) && abilityManager.GetNormalizedTimeRemaining(Vehicle.Ability.Shield) > remaining) {
                ToggleShield(Vehicle.Ability.Shield, true);
                break;
            }

            lerp += Time.deltaTime;
            current = 1 - lerp / scaleDownDuration;
            if (current < 0f) {
                current = 0;
            }

            meshXForm.localScale = scale*current;

            yield return 0;
        }

        if (!on) {
            mesh.SetActive(false);

            meshXForm.localScale = initScale;
        }

        GameManager.SetPropCollisionsEnabled(true);
    }
}
