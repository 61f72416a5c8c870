/*
 * Builds and refreshes the daily mission list. CreateMissionContent sorts MissionManager's list in
 * place by mission ID, creates one UIMissionItem per entry under m_contents and remembers them in
 * order. UpdateMissionItem later re-binds item i to list entry i, so it relies on that same sorted
 * list and on items from an earlier CreateMissionContent. Both finish by refreshing the all-clear
 * row. RemoveAll destroys the created rows.
 */
using System.Collections.Generic;
using ElneFen.Logic;
using PelbeLor.Library;
using UnityEngine;


public class UIDailyMissionPanel : MonoBehaviour
{
    [SerializeField] private UIMissionItem m_missionItemPrefab;
    [SerializeField] private Transform m_contents;
    [SerializeField] private UIAllMissionClear m_allMissionClearItem;

    private List<UIMissionItem> m_createdMissionItems = new List<UIMissionItem>();

    public void CreateMissionContent()
    {
        if (MissionManager.Instance.MissionItemDataList == null || MissionManager.Instance.MissionItemDataList.Count == 0)
        {
            return;
        }

        // This sorts the manager's own list, not a copy, so later index-based updates see the same
        // order.
        MissionManager.Instance.MissionItemDataList.Sort((a, b) => a.MissionData.ID.CompareTo(b.MissionData.ID));

        // Only the tracking list is cleared here. GameObjects already under m_contents are left as
        // they are.
        m_createdMissionItems.Clear();
        foreach (var missionItemData in MissionManager.Instance.MissionItemDataList)
        {
            UIMissionItem missionItem = Instantiate(m_missionItemPrefab);
            missionItem.transform.SetParent(m_contents, false);
            m_createdMissionItems.Add(missionItem);
            missionItem.Setup(missionItemData);
        }
        
        m_allMissionClearItem.UpdateUI();
    }

    public void UpdateMissionItem()
    {
        // The loop runs over the data list's count, so m_createdMissionItems needs at least that
        // many entries. Otherwise indexing it throws ArgumentOutOfRangeException.
        for (int i = 0; i < MissionManager.Instance.MissionItemDataList.Count; i++)
        {
            var missionItem = m_createdMissionItems[i];
            missionItem.Setup(MissionManager.Instance.MissionItemDataList[i]);
        }
        
        m_allMissionClearItem.UpdateUI();
    }

    public void RemoveAll()
    {
        // Unity defers Destroy to the end of the frame, so children are still present until then.
        foreach (Transform content in m_contents)
        {
            Destroy(content.gameObject);
        }
        m_createdMissionItems.Clear();
    }
}
