/*
 * Converts a drag distance in centimetres into the EventSystem's pixel drag threshold once in
 * Awake; for example, 0.5 cm at 326 dpi gives (int)(0.5 * 326 / 2.54) = 64 pixels.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemTouchSensitivity : MonoBehaviour
{
    private const float inchToCm = 2.54f;
    private EventSystem eventSystem;
    [SerializeField]
    private float dragThresholdCM = 0.5f;
    
    void SetDragThreshold()
    {
        eventSystem = GetComponent<EventSystem>();

        // With no EventSystem on this same object, nothing changes.
        if(eventSystem != null)
            eventSystem.pixelDragThreshold = (int)(dragThresholdCM * Screen.dpi / inchToCm);
    }

	void Awake () 
    {
        SetDragThreshold();
	}
}
