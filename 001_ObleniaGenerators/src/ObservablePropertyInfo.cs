/*
 * Captures from a field symbol and its containing type the names, types and flags the property
 * template splices in, including whether the setter may compare values with ==.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

using System;
using System.Linq;

namespace Oblenia.Generators
{
    internal class ObservablePropertyInfo
    {
        public string Name { get; }
        public string Type { get; }
        public string PropertyName { get; }
        public bool IsPrivateSet { get; }
        public string EventName { get; }
        public bool IsEquatable { get; }

        public string ContainingNamespace { get; }
        public string ContainingType { get; }
        public string ContainingAccessModifier { get; }

        public ObservablePropertyInfo(IFieldSymbol field, INamedTypeSymbol type, bool privateSetter)
        {
            // With its type parameters, e.g. "Slot<T>", so a generic class gets the same partial.
            ContainingType = type.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
            ContainingNamespace = type.ContainingNamespace?.ToDisplayString();
            // The global namespace displays as this placeholder; clearing it makes the template
            // emit no namespace block.
            if (ContainingNamespace == "<global namespace>")
                ContainingNamespace = null;
            // The enum name is lowercased, e.g. Public gives public, so the generated partial
            // repeats the class's modifier.
            ContainingAccessModifier = type.DeclaredAccessibility.ToString().ToLower();

            Name = field.Name;
            // Fully qualified, e.g. global::Game.Item, with keywords kept for built-in types, so
            // the property type resolves without the using directives of the field's file.
            Type = field.Type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
            // A field _health gives property Health and event OnHealthChanged.
            PropertyName = Name.CapitalizeFirstLetter();
            IsPrivateSet = privateSetter;
            EventName = $"On{PropertyName}Changed";
            IsEquatable = IsTypeEquatable(field.Type);
        }

        private static bool IsTypeEquatable(ITypeSymbol type)
        {
            if (type.SpecialType != SpecialType.None) // eg. int, bool
                return true;
            
            bool isEquatable = type.AllInterfaces
                .Any(iFace => iFace.OriginalDefinition.ToString() == "System.IEquatable<T>");
            // IEquatable<T> alone gives no == operator, so the type must declare one as well.
            return isEquatable && type.GetMembers("op_Equality").Any();
        }
    }
}
