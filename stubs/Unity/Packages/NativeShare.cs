// Stand-in for the NativeShare plug-in (component NativeShare): opens the device's share sheet with a
// text, a file and a link. There is no device here: the share is logged and nothing is sent.
using UnityEngine;

public partial class NativeShare : MonoBehaviour
{
    public void Share(string body, string filePath, string url, string subject)
    {
        Debug.Log("NativeShare: subject \"" + subject + "\", body \"" + body + "\", file \"" + filePath + "\", url \"" + url + "\"");
    }
}
