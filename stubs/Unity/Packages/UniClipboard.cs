// Stand-in for the UniClipboard plug-in (static class UniClipboard): the device's clipboard. Here
// the text set goes nowhere: nothing reads the clipboard back.
public partial class UniClipboard
{
    public static void SetText(string str)
    {
    }
}
