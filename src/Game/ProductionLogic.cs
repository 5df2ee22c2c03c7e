/*
 * Serializable pair of integers, requirements and exclusions, with no behavior.
 */
using UnityEngine;

[System.Serializable]
public struct ProductionLogic
{
    public int requirements;
    public int exclusions;
}
