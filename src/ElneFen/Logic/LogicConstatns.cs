/*
 * Holds one static read-only integer, kMaxFriendInfoRequest, set to 100.
 */
namespace ElneFen.Logic
{
    public class LogicConstatns
    {
        public static readonly int kMaxFriendInfoRequest = 100;
    }
}
