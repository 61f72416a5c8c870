// Stand-in for the Unity engine (UnityEngine): see README.md, "Stand-ins".
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SerializeField : System.Attribute { }
}
