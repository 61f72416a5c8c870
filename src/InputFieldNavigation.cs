using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// Tab order of the editor's input fields: Tab selects the next field of the list, Shift+Tab the
/// previous one, wrapping at both ends. StageEditorManager.ResetInputFieldNavi fills the list.
/// </summary>
public class InputFieldNavigation : MonoBehaviour
{
    private List<GameObject> m_selectTabList = new List<GameObject>();

    public void AddSelectTablList(GameObject obj)
    {
        m_selectTabList.Add(obj);
    }

    public void ClearSelectTabList()
    {
        m_selectTabList.Clear();
    }

    void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Tab) || m_selectTabList.Count == 0)
        {
            return;
        }

        EventSystem eventSystem = EventSystem.current;

        // With no field of the list selected the index is -1, so Tab starts at the first field and
        // Shift+Tab at the last.
        int index = m_selectTabList.IndexOf(eventSystem.currentSelectedGameObject);

        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            index = (index <= 0) ? m_selectTabList.Count - 1 : index - 1;
        }
        else
        {
            index = (index + 1) % m_selectTabList.Count;
        }

        eventSystem.SetSelectedGameObject(m_selectTabList[index]);
    }
}
