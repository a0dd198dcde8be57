/*
 * Checks each field that carries an attribute named ObservablePropertyAttribute for three
 * independent problems: the field is readonly, its type is a struct without IEquatable<T>, or a
 * class declaration of its containing type lacks partial. All checks run in the one field symbol
 * action, so a single field can yield several diagnostics.
 */
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Oblenia.Analyzers;

[DiagnosticAnalyzer(LanguageNames.CSharp)]
internal class ObservablePropertyAnalyzer : DiagnosticAnalyzer
{
    private const string AttributeName = "ObservablePropertyAttribute";

    public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics { get; } =
        ImmutableArray.Create(
            AnalyzerDiagnostics.MustBePartial,
            AnalyzerDiagnostics.NotReadonly,
            AnalyzerDiagnostics.MustBeEquatable
        );

    public override void Initialize(AnalysisContext ctx)
    {
        ctx.ConfigureGeneratedCodeAnalysis(GeneratedCodeAnalysisFlags.ReportDiagnostics);
        ctx.EnableConcurrentExecution();

        ctx.RegisterSymbolAction(AnalyzeField, SymbolKind.Field);
    }

    private static void AnalyzeField(SymbolAnalysisContext ctx)
    {
        var sym = ctx.Symbol;

        // Attributes are matched by simple class name only, whatever the namespace. An attribute
        // whose class can't be resolved has a null AttributeClass and is skipped.
        if (!sym.GetAttributes().Any(x => x.AttributeClass?.Name == AttributeName))
            return;

        var containingType = sym.ContainingType;
        var field = (IFieldSymbol) sym;

        if (field.IsReadOnly)
        {
            var diag = Diagnostic.Create(
                AnalyzerDiagnostics.NotReadonly,
                field.Locations.FirstOrDefault(),
                field.Name
            );

            ctx.ReportDiagnostic(diag);
        }

        // Reference types are never reported. An int field passes through the special-type check,
        // while a user struct without IEquatable<T> is reported.
        if (field.Type.IsValueType && !IsEquatable(field.Type))
        {
            var diag = Diagnostic.Create(
                AnalyzerDiagnostics.MustBeEquatable,
                field.Locations.FirstOrDefault(),
                field.Name
            );
            
            ctx.ReportDiagnostic(diag);
        }

        foreach (var declaringSyntaxReference in containingType.DeclaringSyntaxReferences)
        {
            // Only class declarations are checked, so structs and records are never reported here.
            // The diagnostic repeats for every annotated field in the type.
            if (declaringSyntaxReference.GetSyntax() is not ClassDeclarationSyntax syntax)
                continue;

            if (!IsPartial(syntax))
            {
                var diag = Diagnostic.Create(
                    AnalyzerDiagnostics.MustBePartial,
                    syntax.Identifier.GetLocation(),
                    containingType.Name
                );

                ctx.ReportDiagnostic(diag);
            }
        }
    }

    private static bool IsPartial(ClassDeclarationSyntax cds) =>
        cds.Modifiers.Any(SyntaxKind.PartialKeyword);

    private static bool IsEquatable(ITypeSymbol type)
    {
        if (type.SpecialType is not SpecialType.None)
            return true;
        
        const string NAME = "System.IEquatable<T>";
        // AllInterfaces includes inherited interfaces, and comparing the original definition lets
        // IEquatable<Foo> match whatever its type argument.
        return type.AllInterfaces.Any(iFace => iFace.OriginalDefinition.ToString() == NAME);
    }
}
