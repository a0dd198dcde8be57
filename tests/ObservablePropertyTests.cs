/*
 * Compiles source with the generators through Harness and checks the ObservableProperty output: a
 * property whose setter raises its On...Changed event only on a change, a private setter when the
 * argument is true, and one error diagnostic when generation fails. It also checks the BOX001 to
 * BOX003 analyzer rules, and runtime checks go through dynamic on types from the emitted assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Oblenia.Tests;

public class ObservablePropertyTests
{
    [Fact]
    public void PropertyRaisesItsEventOnlyWhenTheValueChanges()
    {
        // Two Player classes, each with a health field, sit in different namespaces, and
        // Assert.Empty below shows that their outputs do not clash.
        var (output, diagnostics) = Harness.Generate(@"
using Oblenia.Generators;
namespace Game.Units
{
    public partial class Player
    {
        [ObservableProperty(false)] private int health;
        [ObservableProperty(false)] private System.Text.StringBuilder log;
        [ObservableProperty(false)] private Point position;
    }
    public struct Point : System.IEquatable<Point>
    {
        public int X;
        public bool Equals(Point other) => X == other.X;
    }
    public partial class Slot<T>
    {
        [ObservableProperty(false)] private T item;
    }
}", @"
namespace Game.Menu
{
    public partial class Player
    {
        [Oblenia.Generators.ObservableProperty(false)] private int health;
    }
}");
        Assert.Empty(diagnostics);
        dynamic player = Activator.CreateInstance(Harness.Load(output).GetType("Game.Units.Player")!)!;
        var raised = new List<int>();
        player.OnHealthChanged += (Action<int>)raised.Add;
        var logs = new List<StringBuilder>();
        player.OnLogChanged += (Action<StringBuilder>)logs.Add;

        player.Health = 90;
        player.Health = 90;
        // 90 raises, the repeated 90 does not, and 75 raises, so raised ends as [90, 75].
        player.Health = 75;
        // Not equatable, and null at first.
        var log = new StringBuilder();
        player.Log = log;
        // The field starts null, so the first assignment raises, and the same instance again does
        // not, which leaves logs with one entry.
        player.Log = log;

        Assert.Equal(new[] { 90, 75 }, raised);
        Assert.Equal(75, player.Health);
        Assert.Equal(new[] { log }, logs);
    }

    [Fact]
    public void PrivateSetterIsOnlyForItsClass()
    {
        var (output, _) = Harness.Generate(@"
using Oblenia.Generators;
public partial class Player
{
    [ObservableProperty(true)] private string name;
    public void Rename(string newName) => Name = newName;
}");
        // Assigning Name from another class must give CS0272 (set accessor inaccessible) as its
        // only error.
        var outside = output.AddSyntaxTrees(CSharpSyntaxTree.ParseText("class Outside { void Set(Player p) => p.Name = \"Bob\"; }"));
        Assert.Equal(new[] { "CS0272" }, outside.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.Id));

        dynamic player = Activator.CreateInstance(Harness.Load(output).GetType("Player")!)!;
        var raised = new List<string>();
        player.OnNameChanged += (Action<string>)raised.Add;
        player.Rename("Ada");

        Assert.Equal(new[] { "Ada" }, raised);
    }

    [Fact]
    public void FailureIsReportedAsOneError()
    {
        // Both fields lead to the hint name Player.Health.g.cs, which the assertion on the message
        // expects.
        var (_, diagnostics) = Harness.Generate(@"
public partial class Player
{
    [Oblenia.Generators.ObservableProperty(false)] private int health;
    [Oblenia.Generators.ObservableProperty(false)] private int _health;
}");

        var error = Assert.Single(diagnostics);
        Assert.Equal("ObservableProperty", error.Id);
        Assert.Equal(DiagnosticSeverity.Error, error.Severity);
        Assert.Contains("Player.Health.g.cs", error.GetMessage());
    }

    [Fact]
    public void AnalyzerReportsNonPartialClassReadonlyFieldAndNonEquatableStruct()
    {
        var diagnostics = Harness.Analyze(@"
using Oblenia.Generators;
public class Plain
{
    [ObservableProperty(false)] private int count;
}
public partial class Holder
{
    [ObservableProperty(false)] private readonly int fixedCount;
    [ObservableProperty(false)] private Point point;
    [ObservableProperty(false)] private Equatable equatable;
    [ObservableProperty(false)] private string text;
    private Point unmarked;
}
public struct Point { }
public struct Equatable : System.IEquatable<Equatable>
{
    public bool Equals(Equatable other) => true;
}");

        // Plain is not partial (BOX001), fixedCount is readonly (BOX002), and Point is a struct
        // without IEquatable (BOX003), while Equatable, string and the unmarked Point pass.
        Assert.Equal(new[] { "BOX001 Plain", "BOX002 fixedCount", "BOX003 point" }, Harness.Located(diagnostics));
    }
}
