/*
 * Lets the collection scroll list recompute claim state on every row it currently has active,
 * without rebinding data.
 */
using ElneFen.Logic;
using UnityEngine;
using BPProtocol;

public class UICharacterCollectionScrollList : PooledScrollRect<CharacterCollectionData, UICharacterCollectionItem>
{
    public void RefreshUI()
    {
        for (int i = 0; i < _activeElements.Count; i++)
        {
            _activeElements[i].UpdateInfos();
        }
    }
}
