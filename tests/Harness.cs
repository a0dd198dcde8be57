using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;
using Xunit;

namespace Oblenia.Tests;

/// <summary>
/// Loads the two parts as the compiler does, by their attributes, and runs them on source text.
/// The user's code is compiled against this process's assemblies: the framework, the UnityEngine
/// stand-in and Runtime/InspectorOnlyAttribute.cs.
/// </summary>
internal static class Harness
{
    public static readonly MetadataReference[] References =
        ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!)
        .Split(Path.PathSeparator)
        .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path))
        .ToArray();

    public static T[] Find<T>(string assemblyName, Type attribute) =>
        Assembly.Load(assemblyName).GetTypes()
            .Where(type => type.IsDefined(attribute, false))
            .Select(type => (T)Activator.CreateInstance(type)!)
            .ToArray();

    /// <summary>
    /// The user's compilation with both generators' output, and the generators' own diagnostics.
    /// </summary>
    public static (Compilation Output, ImmutableArray<Diagnostic> Diagnostics) Generate(params string[] sources) =>
        Generate(sources.Select(source => CSharpSyntaxTree.ParseText(source)).ToArray());

    public static (Compilation Output, ImmutableArray<Diagnostic> Diagnostics) Generate(params SyntaxTree[] trees)
    {
        var compilation = CSharpCompilation.Create("User",
            trees,
            References,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var generators = Find<IIncrementalGenerator>("ObleniaGenerators", typeof(GeneratorAttribute))
            .Select(GeneratorExtensions.AsSourceGenerator);
        CSharpGeneratorDriver.Create(generators)
            .RunGeneratorsAndUpdateCompilation(compilation, out var output, out var diagnostics);
        return (output, diagnostics);
    }

    public static Assembly Load(Compilation compilation)
    {
        using var stream = new MemoryStream();
        var result = compilation.Emit(stream);
        Assert.True(result.Success, string.Join("\n", result.Diagnostics));
        return Assembly.Load(stream.ToArray());
    }

    /// <summary>
    /// Every analyzer of both parts on the generated compilation.
    /// </summary>
    public static ImmutableArray<Diagnostic> Analyze(string source) => Analyze(CSharpSyntaxTree.ParseText(source));

    public static ImmutableArray<Diagnostic> Analyze(SyntaxTree tree)
    {
        var analyzers = Find<DiagnosticAnalyzer>("ObleniaGenerators", typeof(DiagnosticAnalyzerAttribute))
            .Concat(Find<DiagnosticAnalyzer>("Oblenia", typeof(DiagnosticAnalyzerAttribute)))
            .ToImmutableArray();
        return Generate(tree).Output.WithAnalyzers(analyzers).GetAnalyzerDiagnosticsAsync().Result;
    }

    /// <summary>
    /// Each diagnostic as its id and the text it points at, in source order.
    /// </summary>
    public static string[] Located(ImmutableArray<Diagnostic> diagnostics) =>
        diagnostics
            .OrderBy(diagnostic => diagnostic.Location.SourceSpan.Start)
            .Select(diagnostic => diagnostic.Id + " " + diagnostic.Location.SourceTree!.GetText().ToString(diagnostic.Location.SourceSpan))
            .ToArray();
}
