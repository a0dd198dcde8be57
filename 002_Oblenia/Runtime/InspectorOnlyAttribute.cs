using System;

namespace Oblenia.Utils
{
    /// <summary>
    /// Marks a field that only the inspector sets: it may be assigned in its initializer and in
    /// Reset() alone, and it must be serialized (BOX004, BOX005).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InspectorOnlyAttribute : Attribute
    {
    }
}
