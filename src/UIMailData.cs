using BPProtocol;

/// <summary>
/// 우편 뷰 화면에 출력할 아이템 정보.
/// </summary>
public class UIMailData
{
    /// <summary>
    /// Wraps one post entry for display in the mail list.
    /// </summary>
    public PostInfo PostInfo;

    public UIMailData(PostInfo postInfo)
    {
        this.PostInfo = postInfo;
    }
}
