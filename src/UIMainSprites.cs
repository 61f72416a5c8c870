/*
 * Holds icon sprites, name colors and world-map icons assigned in the inspector, for other code to
 * read.
 */
using UnityEngine;
using System.Collections; using System.Collections.Generic;

public class UIMainSprites : MonoBehaviour
{
    public Sprite[] m_iconOutSprites;

    public Color[] m_iconNameColor;

    public List<Sprite> m_worldMapIconList;
}
