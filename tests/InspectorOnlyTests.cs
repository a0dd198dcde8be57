/*
 * Checks the inspector-only analyzer: BOX004 flags assignments outside field initializers and the
 * parameterless Reset(), and BOX005 flags non-public fields that lack [SerializeField].
 */
using Xunit;

namespace Oblenia.Tests;

public class InspectorOnlyTests
{
    [Fact]
    public void AssignmentIsReportedOutsideResetAndFieldInitializers()
    {
        var diagnostics = Harness.Analyze(@"
using Oblenia.Utils;
public class Weapon
{
    [InspectorOnly] public int damage = 5;
    public int other;
    private System.Func<int> reader = () => { var w = new Weapon(); w.damage = 1; return w.damage; };
    private void Reset() { damage = 2; }
    private void Reset(int value) { damage = value; }
    public void Fire() { damage += 1; other = 3; }
}");

        // The assignment inside the reader field's lambda and the one in Reset() pass, while
        // Reset(int) is not the parameterless Reset, and a compound assignment also counts.
        Assert.Equal(new[] { "BOX004 damage = value", "BOX004 damage += 1" }, Harness.Located(diagnostics));
    }

    [Fact]
    public void NonPublicFieldMustBeSerialized()
    {
        var diagnostics = Harness.Analyze(@"
using Oblenia.Utils;
using UnityEngine;
public class Weapon
{
    [InspectorOnly] private int hidden;
    [InspectorOnly, SerializeField] private int serialized;
    [InspectorOnly] public int shown;
    private int plain;
}");

        // shown is public and serialized carries [SerializeField], so only hidden is reported.
        Assert.Equal(new[] { "BOX005 hidden" }, Harness.Located(diagnostics));
    }
}
