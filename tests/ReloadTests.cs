/*
 * Checks the Reload generator, its analyzer and its code fix. The generated code is expected to
 * hold a non-public static method with [RuntimeInitializeOnLoadMethod] that puts the class's
 * static fields, from all its partial parts, back to their initializers or defaults. The test
 * finds that method by its attribute and invokes it as Unity would. REL001 flags [Reload] classes
 * that are not partial, and the fix-all test feeds those diagnostics through the Diagnostics
 * provider to rewrite every one of them in a document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using UnityEngine;
using Xunit;

namespace Oblenia.Tests;

public class ReloadTests
{
    /// <summary>
    /// Plain and Bare are [Reload] without partial, and Bare has no access modifier, so the fix
    /// must place partial directly before class; Fine and Unmarked are not reported.
    /// </summary>
    private const string NotPartial = @"using Oblenia.Generators;
[Reload] public class Plain { }
[Reload] class Bare { }
[Reload] public partial class Fine { }
public class Unmarked { }
";

    [Fact]
    public void PlayStartResetsTheStaticFields()
    {
        // The second source adds bonus in another part of Game.Core.Score, and the third declares
        // a different Score in Game.Menu that must not clash with it.
        var (output, diagnostics) = Harness.Generate(@"
using Oblenia.Generators;
namespace Game.Core
{
    [Reload]
    public partial class Score
    {
        public static int total = 10;
        public static string lastPlayer;
        public static readonly int limit = 99;
        public const int Max = 5;
        public int round = 1;
    }
}", @"
namespace Game.Core
{
    public partial class Score
    {
        public static int bonus = 2;
    }
}", @"
namespace Game.Menu
{
    [Oblenia.Generators.Reload]
    public partial class Score
    {
        public static int total;
    }
}");
        Assert.Empty(diagnostics);
        var type = Harness.Load(output).GetType("Game.Core.Score")!;
        var score = Activator.CreateInstance(type)!;
        type.GetField("total")!.SetValue(null, 42);
        type.GetField("lastPlayer")!.SetValue(null, "Ada");
        type.GetField("bonus")!.SetValue(null, 5);
        // round is an instance field set on score, to show that the reset leaves instances alone.
        type.GetField("round")!.SetValue(score, 3);

        // Single requires exactly one non-public static method with the attribute on Score.
        type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
            .Single(method => method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)))
            .Invoke(null, null);

        // total returns to 10, bonus to 2 and lastPlayer to null, while limit stays 99 and round
        // stays 3.
        Assert.Equal(10, type.GetField("total")!.GetValue(null));
        Assert.Null(type.GetField("lastPlayer")!.GetValue(null));
        Assert.Equal(2, type.GetField("bonus")!.GetValue(null));
        Assert.Equal(99, type.GetField("limit")!.GetValue(null));
        Assert.Equal(3, type.GetField("round")!.GetValue(score));
    }

    [Fact]
    public void FailureIsReportedAsOneError()
    {
        const string score = "[Oblenia.Generators.Reload] public partial class Score { }";
        // The same source twice gives two Score declarations that share the hint name
        // Score.Reload.g.cs, and the driver reports this as one ReloadGen error.
        var (_, diagnostics) = Harness.Generate(score, score);

        var error = Assert.Single(diagnostics);
        Assert.Equal("ReloadGen", error.Id);
        Assert.Equal(DiagnosticSeverity.Error, error.Severity);
        Assert.Contains("Score.Reload.g.cs", error.GetMessage());
    }

    [Fact]
    public void AnalyzerReportsReloadClassThatIsNotPartial()
    {
        Assert.Equal(new[] { "REL001 Plain", "REL001 Bare" }, Harness.Located(Harness.Analyze(NotPartial)));
    }

    [Fact]
    public async Task CodeFixMakesEveryReportedClassPartial()
    {
        var document = new AdhocWorkspace().AddProject("User", LanguageNames.CSharp).AddDocument("User.cs", NotPartial);
        var diagnostics = Harness.Analyze((await document.GetSyntaxTreeAsync())!);
        var fix = Harness.Find<CodeFixProvider>("ObleniaGenerators", typeof(ExportCodeFixProviderAttribute)).Single();
        var actions = new List<CodeAction>();
        // Registering for the first diagnostic must offer one action, and its EquivalenceKey then
        // selects the fix-all group.
        await fix.RegisterCodeFixesAsync(new CodeFixContext(document, diagnostics[0], (action, _) => actions.Add(action), default));
        Assert.Equal("Type must be partial", actions.Single().Title);

        var fixAll = await fix.GetFixAllProvider()!.GetFixAsync(new FixAllContext(document, fix, FixAllScope.Document,
            actions[0].EquivalenceKey, fix.FixableDiagnosticIds, new Diagnostics(diagnostics), default));
        var operations = await fixAll!.GetOperationsAsync(default);
        // A single fix-all operation rewrites both Plain and Bare in the same document.
        var fixedDocument = operations.OfType<ApplyChangesOperation>().Single().ChangedSolution.GetDocument(document.Id)!;

        Assert.Equal(NotPartial
                .Replace("public class Plain", "public partial class Plain")
                .Replace("[Reload] class Bare", "[Reload] partial class Bare"),
            (await fixedDocument.GetTextAsync()).ToString());
    }

    /// <summary>
    /// Hands the analyzer's diagnostics to fix-all, as the IDE does.
    /// </summary>
    private class Diagnostics : FixAllContext.DiagnosticProvider
    {
        private readonly IEnumerable<Diagnostic> all;

        public Diagnostics(IEnumerable<Diagnostic> all) => this.all = all;

        /// <summary>
        /// All three overrides return the same list, whatever document or project is asked for.
        /// </summary>
        public override Task<IEnumerable<Diagnostic>> GetDocumentDiagnosticsAsync(Document document, CancellationToken token) => Task.FromResult(all);

        public override Task<IEnumerable<Diagnostic>> GetProjectDiagnosticsAsync(Project project, CancellationToken token) => Task.FromResult(all);

        public override Task<IEnumerable<Diagnostic>> GetAllDiagnosticsAsync(Project project, CancellationToken token) => Task.FromResult(all);
    }
}
