using UnityEngine;

/// <summary>
/// Turns its object off m_time seconds after it is turned on, or at once when it gets
/// SendMessage("Disable"). ParticleNova sets m_time to its own interpolation time, so the effect
/// ends when the interpolation does.
/// </summary>
public class DisableAfterTime : MonoBehaviour
{
    public float m_time = 2f;

    private float m_elapsedTime;

    private void OnEnable()
    {
        m_elapsedTime = 0f;
    }

    private void Update()
    {
        m_elapsedTime += Time.deltaTime;
        if (m_elapsedTime >= m_time)
        {
            gameObject.SetActive(false);
        }
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
