// Stand-in for the UniClipboard plug-in (static class UniClipboard): the device's clipboard. Here the
// clipboard is this process's own: the text set is kept.
public partial class UniClipboard
{
    static string s_Text = "";

    public static void SetText(string str)
    {
        s_Text = str;
    }
}
