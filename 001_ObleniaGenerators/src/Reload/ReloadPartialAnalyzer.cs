/*
 * Reports REL001 on each class declaration of a Reload-attributed type that lacks the partial
 * modifier, because the reload generator can only add its method to a partial class.
 */
using System.Collections.Immutable;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Oblenia.Generators.Reload
{
    [DiagnosticAnalyzer(LanguageNames.CSharp)]
    public class ReloadPartialAnalyzer : DiagnosticAnalyzer
    {
        public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics { get; } =
            ImmutableArray.Create(ReloadDiagnosticDescriptors.MustBePartial);

        public override void Initialize(AnalysisContext ctx)
        {
            // Generated files are neither analyzed nor reported on, so only hand-written
            // declarations are checked.
            ctx.ConfigureGeneratedCodeAnalysis(GeneratedCodeAnalysisFlags.None);
            ctx.EnableConcurrentExecution();
            ctx.RegisterSymbolAction(AnalyzeType, SymbolKind.NamedType);
        }

        private static void AnalyzeType(SymbolAnalysisContext ctx)
        {
            // Matches the attribute by simple class name only, whatever its namespace.
            if (!ctx.Symbol.GetAttributes().Any(x => x.AttributeClass?.Name == "ReloadAttribute"))
                return;

            var type = (INamedTypeSymbol)ctx.Symbol;
            // A type can have several declarations, and each non-partial one is flagged at its own
            // identifier.
            foreach (SyntaxReference typeDeclaringSyntax in type.DeclaringSyntaxReferences)
            {
                if (typeDeclaringSyntax.GetSyntax() is not ClassDeclarationSyntax classDefinition)
                    continue;

                if (!UnityDomainReloadGenerator.IsPartial(classDefinition))
                {
                    var diag = Diagnostic.Create(ReloadDiagnosticDescriptors.MustBePartial, 
                        classDefinition.Identifier.GetLocation(), type.Name);
                    ctx.ReportDiagnostic(diag);
                }
            }
        }
    }
}
