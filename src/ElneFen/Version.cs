/*
 * Turns a dotted version string into one integer by padding one-digit parts with a leading zero
 * and joining them, so "1.2.10" gives 10210.
 */
namespace ElneFen
{
    public static class Version
    {
        public static int ParseVersion(string versionString)
        {
           string result = string.Empty;
           string[] data = versionString.Split('.');

           foreach (string x in data)
           {
               result += (x.Length == 1 ? "0" : string.Empty) + x;
           }

           return int.Parse(result);
        }
    }
}
