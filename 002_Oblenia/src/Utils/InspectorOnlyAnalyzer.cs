/*
 * Guards fields carrying an attribute named InspectorOnlyAttribute with two independent actions. A
 * syntax action on every assignment kind resolves the left side to a field. It reports any
 * assignment to such a field unless the assignment sits in a parameterless method named Reset or
 * inside a field declaration. A field symbol action reports such a field that is not public and
 * has no attribute named SerializeField.
 */
using System.Collections.Immutable;
using System.Linq;
using Oblenia.Analyzers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Diagnostics;

namespace Oblenia.Utils;

[DiagnosticAnalyzer(LanguageNames.CSharp)]
internal partial class InspectorOnlyAnalyzer : DiagnosticAnalyzer
{
    private const string AttributeName = "InspectorOnlyAttribute";
    
    public override ImmutableArray<DiagnosticDescriptor> SupportedDiagnostics { get; } =
        ImmutableArray.Create(
            AnalyzerDiagnostics.InspectorOnly,
            AnalyzerDiagnostics.MustBeSerialized
        );

    /// <summary>
    /// Every kind that is an assignment expression: = and the compound forms such as +=.
    /// </summary>
    private static readonly SyntaxKind[] AssignmentKinds = System.Enum.GetValues(typeof(SyntaxKind))
        .Cast<SyntaxKind>()
        .Where(SyntaxFacts.IsAssignmentExpression)
        .ToArray();

    public override void Initialize(AnalysisContext ctx)
    {
        ctx.ConfigureGeneratedCodeAnalysis(GeneratedCodeAnalysisFlags.ReportDiagnostics);
        ctx.EnableConcurrentExecution();

        // Compound forms are included, so x += 1 or x ??= y on an annotated field is reported just
        // like x = 1.
        ctx.RegisterSyntaxNodeAction(CheckForAssignments, AssignmentKinds);
        ctx.RegisterSymbolAction(EnsureSerialized, SymbolKind.Field);
    }

    private static void CheckForAssignments(SyntaxNodeAnalysisContext ctx)
    {
        var node = ctx.Node as AssignmentExpressionSyntax;

        if (node is null)
            return;

        var left = node.Left;
        // The left side resolves whether it is written x, this.x or other.x. Properties, locals
        // and unresolved symbols give null here and are skipped.
        var sym = ctx.SemanticModel.GetSymbolInfo(left).Symbol as IFieldSymbol;

        if (sym is null)
            return;

        if (!HasAttribute(sym) || IsInResetMethod(node) || IsFieldInitializer(node))
            return;

        var diag = Diagnostic.Create(
            AnalyzerDiagnostics.InspectorOnly,
            node.GetLocation(),
            sym.Name
        );
        
        ctx.ReportDiagnostic(diag);
    }

    private static void EnsureSerialized(SymbolAnalysisContext ctx)
    {
        var sym = ctx.Symbol as IFieldSymbol;

        if (sym is null || !HasAttribute(sym))
            return;
        
        if (sym.DeclaredAccessibility == Accessibility.Public)
            // Public fields are serialized without SerializeField
            return;
        
        if (sym.GetAttributes().Any(x => x.AttributeClass?.Name == "SerializeField"))
            return;
        
        var diag = Diagnostic.Create(
            AnalyzerDiagnostics.MustBeSerialized,
            sym.Locations.FirstOrDefault(),
            sym.Name
        );
        
        ctx.ReportDiagnostic(diag);
    }

    private static bool IsInResetMethod(AssignmentExpressionSyntax syntax)
    {
        // The nearest enclosing method counts, so a lambda or local function inside Reset is
        // exempt too. The name match ignores the containing type, the return type and static, and
        // Reset(bool) is not exempt.
        var met = syntax.FirstAncestorOrSelf<MethodDeclarationSyntax>();
        var isReset =
            met is {
                Identifier.Text: "Reset",
                ParameterList.Parameters.Count: 0
            };
        
        return isReset;
    }

    private static bool HasAttribute(IFieldSymbol field) =>
        field
            .GetAttributes()
            .Any(x => x.AttributeClass?.Name == AttributeName);

    private static bool IsFieldInitializer(AssignmentExpressionSyntax syntax)
    {
        var declarator =
            syntax.FirstAncestorOrSelf<VariableDeclaratorSyntax>();
        
        // A plain initializer like int x = 5 is not an assignment expression. This check therefore
        // exempts assignments nested in a field's initializer, such as inside a lambda stored in
        // the field.
        var declaration = declarator?.FirstAncestorOrSelf<FieldDeclarationSyntax>();
        return declaration is not null;
    }
}
