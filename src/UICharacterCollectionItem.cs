/*
 * Shows one pooled scroll row for a character collection: up to four character cells, a title, a
 * reward icon with an amount, and a claim button. Setup binds the row to an entry of the list and
 * fills the reward display. UpdateInfos refills the cells and decides whether the claim button,
 * the reward, or the "already received" marker is shown. OnClickGetRewrad sends the claim request
 * to the server. When it succeeds, it records the completion and the reward on the client and
 * refreshes the character select UI if characters were granted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BPProtocol;
using ElneFen.Logic;
using TMPro;
using PelbeLor.Library;
using System.Collections.Generic;
using System.Text;

public class UICharacterCollectionItem : PooledScrollRectElement<CharacterCollectionData>
{
    /// <summary>
    /// Number of cell slots per row; m_uiCharacterCollectionCells is indexed up to this count.
    /// </summary>
    public const int m_kMaxCollectionCellCount = 4;
    public UICharacterColletionCell[] m_uiCharacterCollectionCells;


    [SerializeField]
    private TextMeshProUGUI m_textTitle;
    [SerializeField]
    private GameObject m_rewardCompleteGo;
    [SerializeField]
    private GameObject m_EnableOkButton;
    [SerializeField]
    private GameObject m_DiableOkButton;

    [SerializeField]
    private GameObject m_rewardLayoutGroupGo;
    [SerializeField]
    private Image m_imageReward;
    [SerializeField]
    private TextMeshProUGUI m_textRewardValue;

    private CharacterCollectionData m_collectionData;

    public override void Setup(int placement, List<CharacterCollectionData> allData)
    {
        // A placement outside the data list leaves the row showing whatever it was bound to
        // before.
        if (placement < 0 || placement >= allData.Count)
            return;

        m_collectionData = allData[placement];

        for (int i = 0; i < m_kMaxCollectionCellCount; i++)
        {
            CharacterData characterData;
            // Slots past the collection's character list, or whose ID is not in the character
            // dictionary, get null, which hides that cell.
            if (i < m_collectionData.characterList.Count &&
                TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict.TryGetValue(m_collectionData.characterList[i], out characterData))
            {
                m_uiCharacterCollectionCells[i].SetInfo(characterData);
            }
            else
            {
                m_uiCharacterCollectionCells[i].SetInfo(null);
            }
        }        

        m_textTitle.text = TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(m_collectionData.title);        
        m_textRewardValue.text = m_collectionData.rewardData.RewardAmount.ToString();

        // Chip and item rewards ask for the horizontal version of their sprite.
        bool isRewardItemHorizontalImage = m_collectionData.rewardData.RewardType == (int)RewardType.Chip 
                                           || m_collectionData.rewardData.RewardType == (int)RewardType.kItem;
        m_imageReward.sprite = TMonoSingleton<SpriteManager>.Instance.
                                        GetRewardSprite((RewardType)m_collectionData.rewardData.RewardType, m_collectionData.rewardData.RewardId, isRewardItemHorizontalImage);

        UpdateInfos();
    }

    public void UpdateInfos()
    {
        for (int i = 0; i < m_kMaxCollectionCellCount; i++)
        {
            CharacterData characterData;
            if (i < m_collectionData.characterList.Count &&
                TMonoSingleton<LogicDataManager>.Instance.CharacterDataStorage.CharacterDataDict.TryGetValue(m_collectionData.characterList[i], out characterData))
            {
                m_uiCharacterCollectionCells[i].SetInfo(characterData);
            }
            else
            {
                m_uiCharacterCollectionCells[i].SetInfo(null);
            }

          
        }

        // Hidden cells are skipped, so the collection counts as complete when every shown
        // character is owned; a row with no shown cells also counts as complete.
        bool isComplete = true;
        for (int i = 0; i < m_uiCharacterCollectionCells.Length; i++)
        {
            if (m_uiCharacterCollectionCells[i].m_characterData == null) 
                continue;

            if (!m_uiCharacterCollectionCells[i].m_isCollected)
            {
                isComplete = false;
            }
        }

        m_rewardLayoutGroupGo.SetActive(true);
        m_EnableOkButton.gameObject.SetActive(isComplete);
        m_DiableOkButton.gameObject.SetActive(!isComplete);
        m_rewardCompleteGo.SetActive(false);

        // A completed collection shows either its reward or the "received" marker, depending on
        // whether the client has already recorded the claim.
        if (isComplete)
        {            
            var isCollectedComplete = ClientDataManager.Instance.IsCollectionComplete(m_collectionData.ID);
            m_rewardLayoutGroupGo.SetActive(!isCollectedComplete);
            m_rewardCompleteGo.SetActive(isCollectedComplete);            
        }
    }

    public void OnClickGetRewrad()
    {
        TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
        var characterCollectionCompleteRequest = new CharacterCollectionCompleteRequest();
        characterCollectionCompleteRequest.CollectionID = m_collectionData.ID;

        // The loading overlay stays on until one of the two callbacks turns it off.
        TMonoSingleton<UIManager>.Instance.OnLoadingActive(true);

        TMonoSingleton<NetworkManager>.Instance.RequestMessage<CharacterCollectionCompleteRequest, CharacterCollectionCompleteResult>(characterCollectionCompleteRequest, (characterCollectionCompleteResult) =>
        {                        
            m_rewardCompleteGo.SetActive(true);
            m_rewardLayoutGroupGo.SetActive(false);

            TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);

            ClientDataManager.Instance.AddCollectionComplete(m_collectionData.ID);
            ClientDataManager.Instance.GiveReward(characterCollectionCompleteResult.RewardResult);

            if(characterCollectionCompleteResult.RewardResult.CharacterInfos != null)
            {
                ((UICharacterSelect)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kCharacterSelect)).UpdateCollectCharacter();
            }

        }, (errorType) =>
        {
            TMonoSingleton<UIManager>.Instance.OpenErrorMessage("Fail!", errorType.ToString());

            // When the server reports this collection as already claimed, the row switches to the
            // received state even though the request failed.
            if (errorType == RequestErrorType.CharacterCollectCompleted)
            {
                m_rewardCompleteGo.SetActive(true);
                m_rewardLayoutGroupGo.SetActive(false);
            }

            TMonoSingleton<UIManager>.Instance.OnLoadingActive(false);
        });
    }
}
