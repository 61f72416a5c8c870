/*
 * Switches the home decoration category when this toggle turns on. m_isToggleOn drops repeated
 * callbacks that carry the same state. Turning off does nothing more than record the state.
 */
using UnityEngine;
using UnityEngine.UI;
using PelbeLor.Library;

public class UIDecoItemToggle : MonoBehaviour
{
    [SerializeField]
    private DecorationType m_decoType;
    private bool m_isToggleOn = false;
    public void OnChangedToggle(bool isOn)
    {
        // 토글 활성, 비활성화는 버그 방지를 위해 체크한다.
        if (m_isToggleOn == isOn)
        {
            return;
        }

        m_isToggleOn = isOn;
        if (isOn == true)
        {
            TMonoSingleton<SoundManager>.Instance.PlayFX(SoundType.UIButtonTouched);
            // The cast gives null when the home UI is not a UIUserHome, and then the switch is
            // skipped.
            UIUserHome userHomeUI = TMonoSingleton<UIManager>.Instance.GetUI(UIType.kUserHome) as UIUserHome;
            if (userHomeUI != null)
            {
                userHomeUI.ChangeDecoTypeByToggle(m_decoType);
            }
        }
    }
}
