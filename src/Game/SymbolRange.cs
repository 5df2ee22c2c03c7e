/*
 * Serializable struct holding an integer min and max with a symbol string.
 */
using System;
using UnityEngine;

[Serializable]
public struct SymbolRange
{
    public int min, max;
    public string symbol;
}
