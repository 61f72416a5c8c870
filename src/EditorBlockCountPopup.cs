/*
 * Counts the non-empty tiles on the main, over and under layers of the stage main panel and shows
 * the totals in a fixed set of child rows. Tiles are grouped by the sprite they show, so tiles of
 * different kinds that share a sprite are counted together. The rows are found once in Awake under
 * GridRect, and UpdateData rebuilds the tally from scratch on each call.
 */
using BPProtocol;
using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using ProtoBufClientData;

public class EditorBlockCountPopup : MonoBehaviour {

    [SerializeField]
    private EditorStageMainPanel m_stageMain;
    private EditorBlockCountItem[] m_blockCountItemList;

    void Awake() {
        // The rows are looked up only when not already set.
        if(null == m_blockCountItemList) {
            m_blockCountItemList = transform.FindChild("GridRect").GetComponentsInChildren<EditorBlockCountItem>();
        }
    }

    public void UpdateData() {
        Dictionary<Sprite, int> spriteDic = new Dictionary<Sprite, int>();

        // mainTileButtonList
        for(int y = 0; y < m_stageMain.Row; y++) {
            for(int x = 0; x < m_stageMain.Col; x++) {
                // Buttons are stored row-major at y * Col + x; with Col 9, the cell at x 2, y 3 is
                // index 29.
                TileButton button = m_stageMain.MainTileButtonList[y * m_stageMain.Col + x];
                if(button.m_tileInfo.kind == (int)TileKind.none) continue;
                Sprite buttonSprite = button.m_tileView.m_baseSpriteRenderer.sprite;
                if(spriteDic.ContainsKey(buttonSprite)) {
                    spriteDic[buttonSprite] += 1;
                }
                else {
                    spriteDic.Add(buttonSprite, 1);
                }
            }
        }
        // overTileButtonList
        for(int y = 0; y < m_stageMain.Row; y++) {
            for(int x = 0; x < m_stageMain.Col; x++) {
                TileButton button = m_stageMain.OverTileButtonList[y * m_stageMain.Col + x];
                if(button.m_tileInfo.kind == (int)TileKind.none) continue;
                Sprite buttonSprite = button.m_tileView.m_baseSpriteRenderer.sprite;
                if(spriteDic.ContainsKey(buttonSprite)) {
                    spriteDic[buttonSprite] += 1;
                }
                else {
                    spriteDic.Add(buttonSprite, 1);
                }
            }
        }
        // underTileButtonList
        for(int y = 0; y < m_stageMain.Row; y++) {
            for(int x = 0; x < m_stageMain.Col; x++) {
                TileButton button = m_stageMain.UnderTileBUttonList[y * m_stageMain.Col + x];
                if(button.m_tileInfo.kind == (int)TileKind.none) continue;
                Sprite buttonSprite = button.m_tileView.m_baseSpriteRenderer.sprite;
                if(spriteDic.ContainsKey(buttonSprite)) {
                    spriteDic[buttonSprite] += 1;
                }
                else {
                    spriteDic.Add(buttonSprite, 1);
                }
            }
        }

        // Every row is hidden first, so rows left from a previous, longer tally don't stay
        // visible.
        for(int i = 0; i < m_blockCountItemList.Length; i++) {
            m_blockCountItemList[i].gameObject.SetActive(false);
        }

        int listIndex = 0;
        foreach(KeyValuePair<Sprite, int> spriteData in spriteDic) {
            // Sprites beyond the number of rows are dropped, and the dictionary's enumeration
            // order decides which ones are shown.
            if(listIndex < m_blockCountItemList.Length) {
                m_blockCountItemList[listIndex].m_blockImage.sprite = spriteData.Key;
                m_blockCountItemList[listIndex].m_textCount.text = spriteData.Value.ToString();
                m_blockCountItemList[listIndex].gameObject.SetActive(true);
                listIndex++;
            }
        }
    }
}
