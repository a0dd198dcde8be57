/*
 * Holds the attribute source added to every compilation and builds the text of each generated
 * property from an ObservablePropertyInfo.
 */
using Oblenia.Generators;

internal class ObservablePropertyText
{
    /// <summary>
    /// Must match the namespace and class name inside ObservableAttribute, or the generator finds
    /// no fields.
    /// </summary>
    public const string FullyQualifiedName = "Oblenia.Generators.ObservablePropertyAttribute";
    
    public const string ObservableAttribute = @"
using System;
namespace Oblenia.Generators
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ObservablePropertyAttribute : Attribute 
    {
        public bool IsPrivateSet { get; }
        public ObservablePropertyAttribute(bool privateSet) => IsPrivateSet = privateSet;
    }
}";
    
    /// <summary>
    /// For an int field _health with a private setter, this yields a partial class with an int
    /// Health property. Its setter returns early when the value is unchanged; otherwise it stores
    /// the value and invokes OnHealthChanged with it. The namespace block is emitted only when a
    /// namespace exists.
    /// </summary>
    public static string GetObservableProperty(ObservablePropertyInfo info)
    {
        return @"
" + (string.IsNullOrWhiteSpace(info.ContainingNamespace) ? "" : "namespace " + info.ContainingNamespace + "\n{") + @"
    " + info.ContainingAccessModifier + @" partial class " + info.ContainingType + @"
    {
        public " + info.Type + " " + info.PropertyName + @"
        {
            get => " + info.Name + @";
            " + (info.IsPrivateSet ? "private " : "") + @"set
            {
                if(" + ToEqualityString(info.Name, info.IsEquatable) + @")
                    return;
                " + info.Name + @" = value;
                " + info.EventName + @"?.Invoke(value);
            }
        }
        public event System.Action<" + info.Type + "> " + info.EventName + @";
    }
" + (string.IsNullOrWhiteSpace(info.ContainingNamespace) ? "" : "}") + @"
";
    }
    
    /// <summary>
    /// Special types and equatable types that declare == compare with ==, others fall back to the
    /// static object.Equals, which also holds while the stored field is null.
    /// </summary>
    private static string ToEqualityString(string name, bool isEquatable)
    {
        return isEquatable ? $"{name} == value" : $"object.Equals({name}, value)";
    }
}
