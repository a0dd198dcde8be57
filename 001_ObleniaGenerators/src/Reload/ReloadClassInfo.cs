using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Oblenia.Generators.Reload
{
    public class ReloadClassInfo
    {
        public string Name { get; }
        public string Namespace { get; }
        public string AccessModifier { get; }
        public ImmutableList<ReloadFieldInfo> ReloadFields { get; }
        public ReloadClassInfo(ITypeSymbol symbol, SemanticModel semanticModel)
        {
            Name = symbol.Name;
            // The full dotted namespace, such as "A.B"; the global namespace gives an empty name.
            Namespace = symbol.ContainingNamespace.IsGlobalNamespace ? "" : symbol.ContainingNamespace.ToDisplayString();
            AccessModifier = symbol.DeclaredAccessibility.ToString();
            // Only static fields that a static method can assign are kept, in declaration order and
            // from every part of a partial class: readonly and const fields are left out.
            ReloadFields = symbol.DeclaringSyntaxReferences.Select(part => part.GetSyntax()).OfType<ClassDeclarationSyntax>().SelectMany(part => part.Members)
                .Where(member => member.IsKind(SyntaxKind.FieldDeclaration) && member.Modifiers.Any(mod => mod.IsKind(SyntaxKind.StaticKeyword)) && !member.Modifiers.Any(mod => mod.IsKind(SyntaxKind.ReadOnlyKeyword)))
                .Cast<FieldDeclarationSyntax>()
                .SelectMany(field => GetFieldInfo(field, semanticModel.Compilation.GetSemanticModel(field.SyntaxTree)))
                .ToImmutableList();
        }

        /// <summary>
        /// One declaration such as "static int a = 1, b;" yields one entry per variable, all
        /// sharing the declared type's namespace.
        /// </summary>
        private static IEnumerable<ReloadFieldInfo> GetFieldInfo(FieldDeclarationSyntax field, SemanticModel semanticModel)
        {
            string typeNameSpace = GetNamespace(field, semanticModel);
            foreach (VariableDeclaratorSyntax variable in field.Declaration.Variables)
            {
                string name = variable.Identifier.ToString();
                string initializer = variable.Initializer?.Value.ToString();
                // A missing initializer becomes the literal text "default", so generated code can
                // assign it to any field type.
                if (string.IsNullOrWhiteSpace(initializer)) 
                    initializer = "default";
                
                yield return new ReloadFieldInfo(name, initializer, typeNameSpace);
            }
        }

        /// <summary>
        /// Returns null when the type cannot be resolved or has no containing namespace; otherwise
        /// the full dotted name, such as "System.Collections.Generic".
        /// </summary>
        private static string GetNamespace(FieldDeclarationSyntax fieldDeclaration, SemanticModel semanticModel)
        {
            TypeInfo typeInfo = semanticModel.GetTypeInfo(fieldDeclaration.Declaration.Type);
            ITypeSymbol? typeSymbol = typeInfo.Type;
            if (typeSymbol is null) return null;

            INamespaceSymbol? namespaceSymbol = typeSymbol.ContainingNamespace;
            if (namespaceSymbol is null) return null;

            return namespaceSymbol.ToDisplayString();
        }
    }
}
