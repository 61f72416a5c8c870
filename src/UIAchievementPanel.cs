/*
 * Builds and refreshes a list of achievement rows from the achievement manager's shared data list,
 * with one prefab instance under the content transform for each entry. CreateAchievementContent
 * sorts that list by achievement ID in place and spawns one row per entry. UpdateAchievementItem
 * later brings the row count back in line with the data and re-runs Setup on every row by index.
 * RemoveAll tears the rows down again.
 */
using UnityEngine;
using System.Collections.Generic;
using PelbeLor.Library;

public class UIAchievementPanel : MonoBehaviour
{
    [SerializeField]
    private UIAchievementItem   m_achievementItemPrefab;
    [SerializeField]
    private Transform           m_contents;

    /// <summary>
    /// Rows in the same order as the manager's data list, so index i of this list shows entry i.
    /// </summary>
    private List<UIAchievementItem> m_createdAchievementItem = new List<UIAchievementItem>();


    public void CreateAchievementContent()
    {
        if (TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList == null
            || TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList.Count == 0)
            return;

        // The sort changes the manager's own list, so later index-based refreshes see this ID
        // order too.
        TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList.Sort((first, second)=>{
            return first.AchievementData.ID.CompareTo(second.AchievementData.ID);
        });

        m_createdAchievementItem.Clear();

        foreach (var item in TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList)
        {
            var go = Instantiate(m_achievementItemPrefab);
            go.transform.SetParent(m_contents, false);
            m_createdAchievementItem.Add(go);
            go.Setup(item);
        }
    }

    public void UpdateAchievementItem()
    {
        int dataCount = TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList.Count;
        int infoCount = m_createdAchievementItem.Count;

        if (dataCount != infoCount)
        {
            // Surplus rows are taken from the front. For example, with 3 entries and 5 rows, the
            // first 2 rows are destroyed and the 3 rows left are reused for indices 0 to 2.
            if (dataCount < infoCount)
            {
                for (int i = 0; i < infoCount - dataCount; i++)
                {
                    if (m_createdAchievementItem.Count == 0)
                        break;

                    var uiItem = m_createdAchievementItem[0];
                    m_createdAchievementItem.RemoveAt(0);
                    Destroy(uiItem.gameObject);
                }
            }
            else
            {
                // New rows are only created here; the loop below fills them in through Setup.
                for (int i = 0; i < dataCount - infoCount; i++)
                {
                    var go = Instantiate(m_achievementItemPrefab);
                    go.transform.SetParent(m_contents, false);
                    m_createdAchievementItem.Add(go);
                }
            }
        }

        for (int i = 0; i < TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList.Count; i++)
        {
            var uiItem = m_createdAchievementItem[i];
            uiItem.Setup(TMonoSingleton<AchievementManager>.Instance.AchievementItemDataList[i]);
        }
    }

    public void RemoveAll()
    {
        // Destroys every child of the content transform, not just the tracked rows, and then
        // empties the tracking list.
        foreach (Transform component in m_contents)
            Destroy(component.gameObject);
        m_createdAchievementItem.Clear();
    }
}
