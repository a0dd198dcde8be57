/*
 * Holds the diagnostic descriptors the analyzers report: BOX001 to BOX003 come from
 * ObservablePropertyAnalyzer, and BOX004 and BOX005 come from InspectorOnlyAnalyzer. Each message
 * takes one argument, a type or field name, and all are on by default. Only BOX003 is a warning;
 * the rest are errors and so fail the build.
 */
using Microsoft.CodeAnalysis;

namespace Oblenia.Analyzers;

internal static class AnalyzerDiagnostics
{
    /// <summary>
    /// The {0} argument is the containing type's name. It is reported at the identifier of each
    /// class declaration that lacks the partial keyword.
    /// </summary>
    public static readonly DiagnosticDescriptor MustBePartial = new(
        id: "BOX001",
        title: "Declaring type must be partial",
        messageFormat: "The type {0} must be partial",
        category: "ObleniaGeneratorsAnalyzer",
        DiagnosticSeverity.Error,
        isEnabledByDefault: true
    );

    public static readonly DiagnosticDescriptor NotReadonly = new(
        id: "BOX002",
        title: "Must not be readonly",
        messageFormat: "The variable {0} must not be readonly",
        category: "ObleniaGeneratorsAnalyzer",
        DiagnosticSeverity.Error,
        isEnabledByDefault: true
    );
    
    public static readonly DiagnosticDescriptor MustBeEquatable = new(
        id: "BOX003",
        title: "Make struct IEquatable",
        messageFormat: "The type of variable {0} should be made IEquatable<T> to avoid boxing",
        category: "ObleniaGeneratorsAnalyzer",
        DiagnosticSeverity.Warning,
        isEnabledByDefault: true
    );
    
    public static readonly DiagnosticDescriptor InspectorOnly = new(
        id: "BOX004",
        title: "Variable is InspectorOnly",
        messageFormat: "The variable {0} is marked InspectorOnly and should not be assigned to",
        category: "ObleniaAnalyzers",
        DiagnosticSeverity.Error,
        isEnabledByDefault: true
    );
    
    /// <summary>
    /// Raised for an InspectorOnly field that is neither public nor marked with an attribute named
    /// SerializeField.
    /// </summary>
    public static readonly DiagnosticDescriptor MustBeSerialized = new(
        id: "BOX005",
        title: "Variable must be serialized",
        messageFormat: "The variable {0} is marked InspectorOnly and should be serialized.",
        category: "ObleniaAnalyzers",
        DiagnosticSeverity.Error,
        isEnabledByDefault: true
    );
}
