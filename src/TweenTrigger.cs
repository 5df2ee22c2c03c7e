/*
 * Gathers the BaseTween components of tweenTargets in Awake, then restarts all of them forward on
 * any collision or trigger entry, at most once per cooldown seconds.
 */
using UnityEngine;
using System.Collections.Generic;
public class TweenTrigger : MonoBehaviour
{
    private List<BaseTween> tweens;
    public Transform[] tweenTargets;
    public float cooldown;
    float lastFireTime;
    public TweenTrigger()
    {

    }

    void Awake()
    {
        tweens = new List<BaseTween>();
        foreach (var target in tweenTargets)
            tweens.AddRange(target.GetComponents<BaseTween>());
    }

    void OnCollisionEnter(Collision other)
    {
        Fire();
    }

    void OnTriggerEnter(Collider other)
    {
        Fire();
    }

    void Fire()
    {
        // With cooldown 2 and a fire at time 10, contacts before 12 are ignored; lastFireTime
        // starts at 0, so contacts in the first cooldown seconds are ignored too.
        if (Time.time < lastFireTime + cooldown)
            return;
        lastFireTime = Time.time;
        foreach (var tween in tweens)
            tween.ResetAndPlay(true);
    }
}
