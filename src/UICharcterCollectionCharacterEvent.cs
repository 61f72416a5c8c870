/*
 * Shows the name group while a pointer is held down for more than 0.3 seconds. Update adds frame
 * time only while the pointer is down. Release hides the group and resets the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UICharcterCollectionCharacterEvent : MonoBehaviour, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private GameObject m_nameGroup;

    private bool m_isDown=false;
    private float dragTime = 0;

    void Update()
    {
        if (m_isDown == true)
        {
            dragTime += Time.deltaTime;

            // The activeSelf check stops SetActive from being called on every frame once the group
            // is visible.
            if (dragTime > 0.3f && m_nameGroup.activeSelf == false)
            {
                m_nameGroup.SetActive(true);
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        m_isDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_isDown = false;
        // Resetting here makes each new press start again from zero.
        dragTime = 0;
        m_nameGroup.SetActive(false);
    }
}
