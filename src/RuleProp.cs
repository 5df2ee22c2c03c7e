/*
 * Instantiates a single prefab at this object's origin, chosen as the first symbol the axiom
 * produces under the prop rules and the current theme's logic state. Generate runs from Awake and
 * does nothing while a prop exists. TearDown destroys the prop so Generate can build one again.
 */
using System;
using UnityEngine;

public class RuleProp : MonoBehaviour {
    public Mesh gizmoMesh;

    public string axiom;

    GameObject prop;

    [NonSerialized]
    public bool isBaked;

    void Awake() {
        Generate();
    }

    void OnEnable() {
        // prop may be null if Generate early-outs
        if (prop != null && !prop.activeSelf) {
            prop.SetActive(true);
        }
    }

    public void Generate() {
        if (prop != null) return;

        GenerationRules rules = WorldBuilder.GetPropRules();
        int curState = rules.GetLogicState(ThemeInfo.current.stateFlags);
        // No rng is given, so the producer creates its own new System.Random.
        SequenceProducer producer = new SequenceProducer(rules, axiom, state: curState);

        string nextProp = producer.GetNextSymbol();
        if (nextProp == null) {
            return;
        }

        GameObject prefab = WorldBuilder.instance.GetPrefab(nextProp);
        if (prefab == null) {
            return;
        }

        prop = Instantiate(prefab);
        // Copying the name drops Unity's "(Clone)" suffix.
        prop.name = prefab.name;

        prop.transform.SetParent(transform, false);
        prop.transform.localPosition = Vector3.zero;
        prop.transform.localRotation = Quaternion.identity;
        prop.SetActive(true);
    }

    public void TearDown() {
        if (prop != null) {
            Destroy(prop);
            prop = null;
        }
    }
}
