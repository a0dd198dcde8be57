using System;
using System.Collections.Generic;
using Xunit;

namespace Oblenia.Tests;

public class ObservablePropertyTests
{
    [Fact]
    public void PropertyRaisesItsEventOnlyWhenTheValueChanges()
    {
        var (output, diagnostics) = Harness.Generate(@"
using Oblenia.Generators;
namespace Game.Units
{
    public partial class Player
    {
        [ObservableProperty(false)] private int health;
    }
}");
        Assert.Empty(diagnostics);
        dynamic player = Activator.CreateInstance(Harness.Load(output).GetType("Game.Units.Player")!)!;
        var raised = new List<int>();
        player.OnHealthChanged += (Action<int>)raised.Add;

        player.Health = 90;
        player.Health = 90;
        player.Health = 75;

        Assert.Equal(new[] { 90, 75 }, raised);
        Assert.Equal(75, player.Health);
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

        Assert.Equal(new[] { "BOX001 Plain", "BOX002 fixedCount", "BOX003 point" }, Harness.Located(diagnostics));
    }
}
