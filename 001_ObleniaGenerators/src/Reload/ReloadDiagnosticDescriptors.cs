/*
 * Defines the REL001 error that the analyzer raises and the code fix resolves; {0} is filled with
 * the type name.
 */
using Microsoft.CodeAnalysis;

namespace Oblenia.Generators.Reload
{
    public static class ReloadDiagnosticDescriptors
    {
        public static readonly DiagnosticDescriptor MustBePartial = new DiagnosticDescriptor(
            id: "REL001",
            title: "Type must be partial",
            messageFormat: "The type {0} must be partial",
            category: "ReloadAnalyzer",
            DiagnosticSeverity.Error,
            isEnabledByDefault: true);
    }
}
