/*
 * Wraps the protobuf data for an underlay object spanning the rectangle of cells from its top-left
 * corner to its bottom-right corner. Initialize binds it to a view object, sets that view's sprite
 * from the size and sprite IDs, and centers it on the rectangle. Reset clears only the revealed
 * flag.
 */
using UnityEngine;
using PelbeLor.Library;

using ProtoBufClientData;

public class UnderlayObject {

    ProtoBufClientData.UnderlayObjectData m_protobufData;

    /// <summary>
    /// Reset sets this back to false. Nothing else shown here reads or writes it.
    /// </summary>
    public bool IsRevealed = false;

    [System.NonSerialized]
    GameObject m_linkedGameObject;

    UnderlayObjectView m_linkedUnderlayObjectView;

    public UnderlayObject(ProtoBufClientData.UnderlayObjectData data)
    {
        m_protobufData = data;
    }

    public int ID { get { return m_protobufData.ID; } }
    public int TopLeftRow { get { return m_protobufData.TopLeftRow; } }
    public int TopLeftColumn { get { return m_protobufData.TopLeftColumn; } }
    public int BottomRightRow { get { return m_protobufData.BottomRightRow; } }
    public int BottomRightColumn { get { return m_protobufData.BottomRightColumn; } }
    public int SizeID { get { return m_protobufData.SizeID; } }
    public int SpriteID { get { return m_protobufData.SpriteID; } }

    public void Reset()
    {
        IsRevealed = false;
    }

    /// <summary>
    /// The first call links the given object. Later calls ignore the argument and reactivate and
    /// redraw the first object. Every call ends by forcing the Idle clip, so that object needs an
    /// animator.
    /// </summary>
    public void Initialize(GameObject gameObject)
    {
        if (m_linkedGameObject == null)
        {
            m_linkedGameObject = gameObject;
            m_linkedUnderlayObjectView = m_linkedGameObject.GetComponent<UnderlayObjectView>();

            m_linkedUnderlayObjectView.SetSprite(TMonoSingleton<TileSpriteManager>.Instance.GetUnderlayObjectSprite(SizeID, SpriteID));
            m_linkedUnderlayObjectView.SetPositionBetween(TopLeftRow, TopLeftColumn, BottomRightRow, BottomRightColumn);
        }
        else
        {
            m_linkedGameObject.gameObject.SetActive(true);
            m_linkedUnderlayObjectView.SetSprite(TMonoSingleton<TileSpriteManager>.Instance.GetUnderlayObjectSprite(SizeID, SpriteID));
            m_linkedUnderlayObjectView.SetPositionBetween(TopLeftRow, TopLeftColumn, BottomRightRow, BottomRightColumn);
        }

        // 강제 초기화
        m_linkedUnderlayObjectView.m_animator.Play(AnimatorHash.Idle);
    }

    public UnderlayObjectView LinkedUnderlayObjectView { get { return m_linkedUnderlayObjectView; } }
}
