/*
 * Serializable record of purchased pack keys, which ChannelPackScreen reads from a local JSON
 * file.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class ChannelData 
{
    public List<string> PurchasedPack;

    /// <summary>
    /// Starts with an empty list, so a new record never holds null.
    /// </summary>
    public ChannelData()
    {
        this.PurchasedPack = new List<string>();
    }
}
