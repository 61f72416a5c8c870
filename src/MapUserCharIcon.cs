/*
 * Stacks up to five friend avatars at one spot on the map. SetUsercharIcon fills the next element
 * from the serialized pool: the first call enables that element's collider and parents a character
 * prefab. Later calls stack new elements at a fixed height, show the count badge and disable the
 * first collider. OnClickOverlap fans the stack out horizontally, away from the world x origin,
 * and OnDisableIcons slides it back. SetSortingLayer derives z and sorting orders from the active
 * count, so it gives a consistent layering only after the elements are added.
 */
using System.Collections.Generic;
using ElneFen.Logic;
using BPProtocol;
using UnityEngine;
using DG.Tweening;
using PelbeLor.Library;

public class MapUserCharIcon : MonoBehaviour
{
    /// <summary>
    /// Size of the sorting-order band for each sort value, also used as the base offset.
    /// </summary>
    private const int m_kIconSortingOrder = 15;
    public const int kUserIconSize = 77;

    /// <summary>
    /// Horizontal spacing between avatars when the stack fans out.
    /// </summary>
    private const float m_kUserIconStep = 72f;
    private const float m_kUserIconPosY = 122.2f;

    [SerializeField]
    private SpriteRenderer m_characterRenderer;
    [SerializeField]
    private Transform m_characterParent;
    [SerializeField]
    private TMPro.TextMeshPro m_textFriendCount;
    [SerializeField]
    private MapUserIconElement[] m_mapUserElements;
    [SerializeField]
    private SpriteRenderer countBackSpriteRenderer;

    /// <summary>
    /// Active prefix of the pool, in fill order; index 0 is the front of the stack.
    /// </summary>
    private List<MapUserIconElement> m_activeMapUserElementList = new List<MapUserIconElement>();

    public void SetUsercharIcon(int charId, FriendInfo fInfo, Texture2D userTexture = null)
    {
        if (m_activeMapUserElementList.Count >= 5)
        {
            return;
        }

        // The active count is the index of the next free pool element.
        m_mapUserElements[m_activeMapUserElementList.Count].Initiaize(fInfo, userTexture);
        m_activeMapUserElementList.Add(m_mapUserElements[m_activeMapUserElementList.Count]);
        
        if (m_activeMapUserElementList.Count > 1)
        {
            int pos = base.transform.position.x >= 0 ? -(m_activeMapUserElementList.Count - 1) : m_activeMapUserElementList.Count - 1;

            // While stacked, the front element's collider is off; OnClickOverlap turns it back on
            // after the fan-out.
            m_activeMapUserElementList[0].GetComponent<BoxCollider2D>().enabled = false;
            m_textFriendCount.transform.parent.gameObject.SetActive(true);
            m_textFriendCount.text = m_activeMapUserElementList.Count.ToString();

            // The newest element sits at the stacked height, at x 0.
            m_activeMapUserElementList[m_activeMapUserElementList.Count - 1].transform.localPosition = new Vector3(0f, MapUserCharIcon.m_kUserIconPosY, 0);

        }
        else
        {
            CharacterData cData = LogicDataManager.Instance.CharacterDataStorage.GetCharacterData(charId);

            // With a single friend, the element stays clickable and the character prefab is placed
            // at the origin of m_characterParent.
            m_activeMapUserElementList[0].GetComponent<BoxCollider2D>().enabled = true;
            var charPrefab = SpriteManager.Instance.GetCharacterPrefab(charId);
            charPrefab.transform.SetParent(this.m_characterParent, false);
            charPrefab.transform.localPosition = Vector3.zero;
        }
    }

    public void OnClickOverlap()
    {
        m_textFriendCount.transform.parent.gameObject.SetActive(false);

        for (int i = 0; i < m_activeMapUserElementList.Count; i++)
        {
            // Icons at x >= 0 fan left, others fan right, e.g. three icons at x 2 move to 0, -72
            // and -144.
            int pos = base.transform.position.x >= 0 ? -i : i;
            
            m_activeMapUserElementList[i].gameObject.SetActive(true);

            // Killing without completing stops a running collapse tween, so its OnComplete never
            // hides the element that is now shown.
            DOTween.Kill(m_activeMapUserElementList[i].transform, false);
            m_activeMapUserElementList[i].transform.DOLocalMoveX(pos * m_kUserIconStep, 0.35f);
        }

        m_activeMapUserElementList[0].GetComponent<BoxCollider2D>().enabled = true;
    }

    public void OnDisableIcons()
    {
        // Starts at 1: the front element stays in place while the others slide to x 0 and
        // deactivate when the tween ends.
        for (int i = 1; i < m_activeMapUserElementList.Count; i++)
        {
            var userCharIconObj = m_activeMapUserElementList[i].gameObject;
            DOTween.Kill(m_activeMapUserElementList[i].transform, false);
            m_activeMapUserElementList[i].transform.DOLocalMoveX(0f, 0.35f).OnComplete(() =>
            {
                userCharIconObj.SetActive(false);                
            });
        }

        m_textFriendCount.transform.parent.gameObject.SetActive(true);
        m_activeMapUserElementList[0].GetComponent<BoxCollider2D>().enabled = false;


    }

    public void SetSortingLayer(int sortValue)
    {
        // The z position is sortValue + 1.
        base.transform.position = new Vector3(base.transform.position.x, base.transform.position.y, sortValue + 1);

        // Example with sortValue 2 and three elements: badge 51, text 52, elements 49, 47, 45.
        // Each element uses n and n+1, so earlier elements draw above later ones and the badge
        // draws above all of them.
        countBackSpriteRenderer.sortingOrder = sortValue * m_kIconSortingOrder + (m_activeMapUserElementList.Count * 2) + m_kIconSortingOrder;
        m_textFriendCount.sortingOrder = sortValue * m_kIconSortingOrder + (m_activeMapUserElementList.Count * 2) + 1 + m_kIconSortingOrder;

        for (int i = 0; i < m_activeMapUserElementList.Count; i++)
        {
            m_activeMapUserElementList[i].SetRendererSortingOrder(sortValue * m_kIconSortingOrder + ((m_activeMapUserElementList.Count - 1 - i) * 2) + m_kIconSortingOrder);
        }
    }
}
