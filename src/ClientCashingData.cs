/*
 * Serializable container for cached client data: friend info blobs keyed by string, NPC data blobs
 * keyed by int, and a map stage index.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class ClientCashingData
{
    public Dictionary<string, byte[]> FriendsInfoDict;
    public int MapStageHalfIndex;
    public Dictionary<int, byte[]> NPCDataDict;

    /// <summary>
    /// Creates empty dictionaries so callers can add entries without null checks.
    /// </summary>
    public ClientCashingData()
    {
        MapStageHalfIndex = 0;
        FriendsInfoDict = new Dictionary<string, byte[]>();
        NPCDataDict = new Dictionary<int, byte[]>();
    }
}
