/*
 * Holds one friend avatar. It stores the FriendInfo for GetFriendInfo, optionally builds the
 * avatar sprite from a texture, and sets sorting for the icon and its border together.
 */
using BPProtocol;
using UnityEngine;
using DG.Tweening;

public class MapUserIconElement : MonoBehaviour
{
    private FriendInfo m_friendInfo;
    [SerializeField]
    private SpriteRenderer m_userIconRenderer;
    [SerializeField]
    private SpriteRenderer m_userIconBoundRenderer;

    public void Initiaize(FriendInfo fInfo, Texture2D userTexture = null)
    {
        this.m_friendInfo = fInfo;

        if (userTexture != null)
        {
            // Cuts the bottom-left 77×77 pixel area with a centered pivot at 1 pixel per unit;
            // with no texture the existing sprite stays.
            m_userIconRenderer.sprite = Sprite.Create(userTexture, new Rect(0, 0, MapUserCharIcon.kUserIconSize, MapUserCharIcon.kUserIconSize), new Vector2(.5f, .5f), 1f);
        }
    }

    public FriendInfo GetFriendInfo()
    {
        return this.m_friendInfo;
    }

    public void SetRendererSortingOrder(int sortNum)
    {
        // The border draws one order above the icon.
        m_userIconBoundRenderer.sortingOrder = sortNum + 1;
        m_userIconRenderer.sortingOrder = sortNum;
    }
}
