/*
 * Places props under this object when its enclosing WorldSection generates and hands them back to
 * WorldBuilder on teardown. Prop names come from a SequenceProducer run on the axiom with the prop
 * rules and the current theme's logic state. Each name may start with control characters that set
 * rotation, flip and scale options. Props are placed at the box collider's minimum corner, or at
 * this transform if there is no box, and can be snapped onto the ground layer by a downward
 * raycast. Once travelled distance is nonzero, props under a parent named with "Random" spawn with
 * a chance that grows with distance.
 */
using System;
using UnityEngine;

public class RandomProp : MonoBehaviour {
    public Mesh gizmoMesh;
    public string axiom;
    public bool snapToGround;
    public bool randomScale;
    public float minScale = 1f;
    public float maxScale = 2f;
    BoxCollider areaBox;
    public LayerMask LayerGround;

    /// <summary>
    /// Non-null after the first enable, which stops callbacks being registered twice; TearDown
    /// resets it so the next enable registers again.
    /// </summary>
    WorldSection section;

    /// <summary>
    /// Same characters as the cases handled in SpawnProp.
    /// </summary>
    internal const string controlChars = "|*-^+~";

    void Awake() {
        areaBox = GetComponent<BoxCollider>();
    }

    void OnEnable() {
        if (section != null) return;

        section = GetComponentInParent<WorldSection>();
        if (section == null) return;

        section.OnTearDown(TearDown);
        section.OnGenerate(Generate);
    }

    void TearDown() {
        section = null;
        if (WorldBuilder.instance == null) return;

        // Walks children from last to first so the indices still to visit stay valid if a child
        // leaves this transform during the loop.
        for (int i = transform.childCount - 1; i >= 0; i--) {
            GameObject child = transform.GetChild(i).gameObject;
            WorldBuilder.instance.DespawnProp(child);
        }
    }

    void Generate(System.Random rng) {
        GenerationRules rules = WorldBuilder.GetPropRules();
        int curState = rules.GetLogicState(ThemeInfo.current.stateFlags);
        SequenceProducer producer = new SequenceProducer(rules, axiom, nrng: rng, state: curState);

        string nextProp;
        while((nextProp = producer.GetNextSymbol()) != null) {
            // At zero travelled distance every symbol spawns a prop.
            if(GameData.travelledDistance == 0)
            {
                SpawnProp(nextProp, rng);
            }
            else
            {
                GameObject parent = transform.parent.gameObject;
                if (parent != null && parent.name.Contains("Random"))
                {
                    // UnityEngine.Random.Range(0, 100) returns 0 to 99, so "<= 50" passes 51 of
                    // 100 values, a 51% chance. Later bands give 61%, 71%, 81% and 91%. These
                    // rolls do not use the section's rng. A failed roll deactivates the parent,
                    // but the loop still goes on with later symbols. Distances of -1000 or less
                    // match no band, so such symbols neither spawn nor deactivate.
                    if(GameData.travelledDistance > -1000 && GameData.travelledDistance <= 1000)
                    {
                        if (UnityEngine.Random.Range(0, 100) <= 50)
                        {
                            SpawnProp(nextProp, rng);
                        }
                        else
                        {
                            parent.SetActive(false);
                        }
                    }
                    if (GameData.travelledDistance > 1000 && GameData.travelledDistance <= 2000)
                    {
                        if (UnityEngine.Random.Range(0, 100) <= 60)
                        {
                            SpawnProp(nextProp, rng);
                        }
                        else
                        {
                            parent.SetActive(false);
                        }
                    }
                    if (GameData.travelledDistance > 2000 && GameData.travelledDistance <= 3000)
                    {
                        if (UnityEngine.Random.Range(0, 100) <= 70)
                        {
                            SpawnProp(nextProp, rng);
                        }
                        else
                        {
                            parent.SetActive(false);
                        }
                    }
                    if (GameData.travelledDistance > 3000 && GameData.travelledDistance <= 4000)
                    {
                        if (UnityEngine.Random.Range(0, 100) <= 80)
                        {
                            SpawnProp(nextProp, rng);
                        }
                        else
                        {
                            parent.SetActive(false);
                        }
                    }
                    if (GameData.travelledDistance > 4000 && GameData.travelledDistance <= 5000)
                    {
                        if (UnityEngine.Random.Range(0, 100) <= 90)
                        {
                            SpawnProp(nextProp, rng);
                        }
                        else
                        {
                            parent.SetActive(false);
                        }
                    }
                    // Beyond 5000 every symbol spawns.
                    if (GameData.travelledDistance > 5000)
                    {
                        SpawnProp(nextProp, rng);
                    }
                }
                else
                {
                    // Parents without "Random" in their name always get the prop.
                    SpawnProp(nextProp, rng);
                }
                
            }
            
        }
    }

    void SpawnProp(string propName, System.Random rng) {
        Vector3 pos;
        Vector3 normal = Vector3.zero;
        float height;
        if (areaBox != null) {
            // The box's lower corner is the spawn point, and its height is both the raycast start
            // offset and the ray length.
            pos = areaBox.bounds.min;
            height = areaBox.bounds.size.y;
        } else {
            pos = transform.position;
            height = 4f;
        }

        bool randomRot = false;
        bool yRot = false;
        bool vertical = false;
        bool flip = false;
        bool zRot = false;
        bool alignToNormal = false;
        bool noScale = false;

        int i = 0;
        bool wasControl;
        // Consumes leading control characters: "*~Rock" sets randomRot and noScale, leaves i at 2,
        // and the name becomes "Rock".
        do {
            wasControl = true;
            switch (propName[i]) {
                case '|':
                    vertical = true;
                    i++;
                    break;
                case '*':
                    randomRot = true;
                    i++;
                    break;
                case '-':
                    yRot = true;
                    i++;
                    break;
                case '^':
                    flip = true;
                    i++;
                    break;
                case '+':
                    zRot = true;
                    i++;
                    break;
                case '~':
                    noScale = true;
                    i++;
                    break;
                default:
                    wasControl = false;
                    break;
            }
        } while (wasControl);

        if (i > 0) {
            propName = propName.Substring(i);
        }

        GameObject prefab = WorldBuilder.instance.GetProp(propName);
        // The object from GetProp is parented here before it is positioned.
        prefab.transform.SetParent(transform, false);
        prefab.transform.localPosition = Vector3.zero;

        RaycastHit hit;
        // Casts from the top of the area straight down by its height, so only ground within that
        // span on LayerGround is found; a hit sets y and the normal.
        if (snapToGround && Physics.Raycast(pos + Vector3.up * height, -Vector3.up, out hit, height, LayerGround)) {
            pos.y = hit.point.y;
            normal = hit.normal;
        }

        prefab.transform.position = pos;
        if (flip) {
            // Aligns the prop's up axis with the ground normal, then adds a random quarter turn
            // about y.
            prefab.transform.rotation = Quaternion.FromToRotation(prefab.transform.up, normal);
            prefab.transform.Rotate(0f, rng.Next(4) * 90f, 0f);
        }

        // At most one of these applies, in order vertical, random, yRot, zRot. Vertical resets
        // local rotation to zero and so undoes any flip.
        if (vertical) {
            prefab.transform.localEulerAngles = Vector3.zero;
        } else if (randomRot) {
            prefab.transform.localEulerAngles = new Vector3(0f, (float)rng.NextDouble() * 360f, 0f);
        } else if (yRot) {
            prefab.transform.Rotate(0f, 180f, 0f);
        } else if (zRot) {
            prefab.transform.Rotate(0f, rng.Next(4) * 90f, 0f);
        }

        if (randomScale && !noScale) {
            // Uniform scale between minScale and maxScale: with 1 and 2, a draw of 0.5 gives 1.5.
            prefab.transform.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale, (float)rng.NextDouble());
        }

        // Activated only after the transform is final.
        prefab.SetActive(true);
    }
}
