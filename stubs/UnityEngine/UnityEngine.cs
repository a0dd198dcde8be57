// Stand-in for Unity's UnityEngine assembly. Unity is the host and is not rebuilt: this holds only
// the members that Oblenia's generated and analysed code names. Unity itself calls each
// [RuntimeInitializeOnLoadMethod] method at play start; here the program that loads it does.
using System;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType
    {
        AfterAssembliesLoaded
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
