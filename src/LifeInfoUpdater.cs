/*
 * On every frame, pushes the current life count and the time remaining into the currency UI, but
 * only while ClientDataManager.Instance exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class LifeInfoUpdater : MonoBehaviour
{
    [SerializeField]
    private UICurrency m_uiCurrency;
    void Start()
    {
    }

    void Update()
    {
        if (ClientDataManager.Instance != null)
        {
            m_uiCurrency.UpdateLifeInfo(ClientDataManager.Instance.LifeInfo.Value, ClientDataManager.Instance.GetLifeRemainTime());
        }
    }
}
