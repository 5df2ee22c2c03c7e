/*
 * Scatters props over a grid of 2-unit tiles when the enclosing section generates, filling one row
 * at a time along z. Each row picks between min and max props at random from a TileRangeSet of
 * free tile indices. With spacedOut, a chosen tile and its neighbours become unavailable, and so
 * do tiles next to the previous row's props. For the first row, props of same-axiom fields in the
 * previous section block tiles in the same way. Each prop name is the first symbol of a fresh
 * producer pass, and TearDown despawns the props and allows registration again on the next enable.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomPropField : MonoBehaviour {
    public string axiom;
    public int min;
    public int max;
    public bool snapToGround;
    public bool spacedOut = true;

    /// <summary>
    /// Only sets how many tiles and rows fit the box; the placement offsets below step by 2 units.
    /// </summary>
    public int gridSize = 2;

    BoxCollider areaBox;

    WorldSection section;
    GameObject[] props;
    bool attached;

    void Awake() {
        section = GetComponentInParent<WorldSection>();
        areaBox = GetComponent<BoxCollider>();
    }

    void TearDown() {
        foreach (GameObject prop in props) {
            WorldBuilder.instance.DespawnProp(prop);
        }
        props = null;

        attached = false;
    }

    void OnEnable() {
        if (attached) return;
        attached = true;

        section.OnTearDown(TearDown);
        section.OnGenerate(Generate);
    }

    void Generate(System.Random rng) {
        GenerationRules rules = WorldBuilder.GetPropRules();
        SequenceProducer producer = new SequenceProducer(rules, axiom, nrng: rng);

        Vector3 startPos;
        int minTile;
        int maxTile;
        float height;
        int tileLines;

        if(areaBox != null) {
            startPos = areaBox.bounds.min;
            // Moves one unit in from the corner, to the centre of the first 2-unit tile.
            startPos.x++;
            startPos.z++;
            minTile = 0;
            // Example: a box 10 wide with gridSize 2 gives (10 - 2) / 2 = 4, so tiles 0 to 4.
            maxTile = Mathf.RoundToInt(areaBox.bounds.size.x - gridSize) / gridSize;
            height = areaBox.bounds.size.y;

            // A depth of 8 with gridSize 2 gives 4 rows.
            tileLines = Mathf.RoundToInt(areaBox.bounds.size.z) / gridSize;
        } else {
            startPos = transform.position;
            startPos.z++;
            // Without a box, tiles run from -3 to 5 around the transform and the row count comes
            // from section.sectionSteps.
            minTile = -3;
            maxTile = 5;
            height = 4f;

            tileLines = section.sectionSteps;
        }
        TileRangeSet available = new TileRangeSet(minTile, maxTile);

        // remove previously filled spots
        if(spacedOut && section.previous != null) {
            RandomPropField[] neighbors = section.previous.GetComponentsInChildren<RandomPropField>();
            foreach(RandomPropField neighbor in neighbors) {
                if(axiom != neighbor.axiom) continue;

                foreach(GameObject prop in neighbor.props) {
                    Vector3 pos = prop.transform.position - startPos;

                    // Only neighbour props no more than 2 units behind this field's first row
                    // block tiles.
                    if(pos.z < -2f) continue;

                    // X offset over the 2-unit tile width, rounded, gives the tile index; it and
                    // both neighbours are removed.
                    int tile = Mathf.RoundToInt(pos.x / 2f);
                    available.Remove(tile - 1, tile + 1);
                }
            }
        }

        List<GameObject> levelProps = new List<GameObject>();

        int lines = 0;
        // When max is not above min, every row gets exactly min props.
        bool totalRand = max <= min;
        do {
            List<GameObject> lineProps = new List<GameObject>();

            // The upper bound of Next is exclusive, so max + 1 lets a row get max props.
            int frequency = totalRand? min : rng.Next(min, max + 1);

            for (int i = 0; i < frequency; i++) {
                // Stops the row early once every tile is taken.
                if (available.total <= 0) break;

                // Draws a position among the free tiles only; GetTile maps it to a tile index.
                int tileIndex = rng.Next(available.total);
                int tile = available.GetTile(tileIndex);
                if(spacedOut) {
                    available.Remove(tile - 1, tile + 1);
                } else {
                    available.Remove(tile, tile);
                }

                string nextProp = producer.GetNextSymbol();
                // Resetting makes each prop the first symbol of a new production rather than the
                // next symbol of one sequence.
                producer.Reset(axiom, rng);

                // Only one leading "+" or "*" is recognised here: "+" keeps zero rotation and "*"
                // gives a random yaw.
                bool vertical = nextProp.StartsWith("+");
                bool randomRot = nextProp.StartsWith("*");
                if(vertical || randomRot) {
                    nextProp = nextProp.Substring(1);
                }

                GameObject prop = WorldBuilder.instance.GetProp(nextProp);
                prop.transform.SetParent(transform);

                Vector3 pos = startPos + new Vector3(tile * 2f, 0f, lines * 2f);
                RaycastHit hit;
                // Unlike RandomProp, this raycast is not limited to a layer mask.
                if (snapToGround && Physics.Raycast(pos + Vector3.up * height, -Vector3.up, out hit, height)) {
                    pos.y = hit.point.y;
                }

                prop.transform.position = pos;

                if (vertical) {
                    prop.transform.localEulerAngles = Vector3.zero;
                } else if(randomRot) {
                    prop.transform.localEulerAngles = new Vector3(0f, (float)rng.NextDouble() * 360f, 0f);
                } else {
                    // Without a marker the prop gets a random quarter turn.
                    prop.transform.localEulerAngles = new Vector3(0f, rng.Next(4) * 90f, 0f);
                }

                lineProps.Add(prop);
                prop.SetActive(true);
            }

            levelProps.AddRange(lineProps);
            lines++;

            // Rows are counted after filling, so at least one row is placed even if tileLines is
            // 0.
            if (lines >= tileLines) break;
            // Each row starts from the full range again before the spacing exclusions are applied.
            available = new TileRangeSet(minTile, maxTile);

            if(spacedOut) {
                // remove just added props from available
                foreach(GameObject prop in lineProps) {
                    Vector3 pos = prop.transform.position - startPos;

                    int tile = Mathf.RoundToInt(pos.x / 2f);
                    available.Remove(tile - 1, tile + 1);
                }
            }

        } while (true);

        props = levelProps.ToArray();
    }

    /// <summary>
    /// Free tiles are kept as a sorted, flattened list of inclusive start/end pairs, and total is
    /// the number of free tiles.
    /// </summary>
    private class TileRangeSet {
        List<int> ranges;
        public int total;

        public TileRangeSet(int min, int max) {
            ranges = new List<int>(8);
            ranges.Add(min);
            ranges.Add(max);

            total = max - min + 1;
        }

        /// <summary>
        /// Removes an inclusive range, which may trim a pair's head or tail, drop it or split it.
        /// Example: pairs [0,8] with 3..5 removed become [0,2,6,8] and total goes from 9 to 6.
        /// </summary>
        public void Remove(int min, int max) {
            for(int i = 0; i < ranges.Count; i += 2) {
                int start = ranges[i];
                int end = ranges[i + 1];

                // we've passed the part of the available range
                if(max < start) break;
                // range is lower than available
                else if(min > end) continue;

                // range consumes head
                if(min <= start) {
                    // range is totally consumed
                    if(max >= end) {
                        ranges.RemoveRange(i, 2);
                        // Steps back so the loop's i += 2 checks the pair that moved into this
                        // slot.
                        i -= 2;

                        total -= (end - start + 1);
                    } else {
                        ranges[i] = max + 1;

                        total -= (max - start + 1);
                    }
                // range consumes tail
                } else if(max >= end) {
                    ranges[i + 1] = min - 1;

                    total -= (end - min + 1);
                }
                // range eats center
                else {
                    ranges.Insert(i + 1, min - 1);
                    ranges.Insert(i + 2, max + 1);
                    // Skips the upper half of the split, which lies above the removed range.
                    i += 2;

                    total -= (max - min + 1);
                }
            }
        }

        /// <summary>
        /// Walks the pairs, subtracting each size from the index. Example: with [0,2,6,8], index 4
        /// passes the first pair's 3 tiles and lands on 6 + 1 = 7. An index at or past total
        /// returns -1.
        /// </summary>
        public int GetTile(int index) {
            for(int i = 0; i < ranges.Count; i += 2) {
                int start = ranges[i];
                int end = ranges[i + 1];

                int size = end - start + 1;
                if(index < size) {
                    return start + index;
                } else {
                    index -= size;
                }
            }

            return -1;
        }
    }
}
