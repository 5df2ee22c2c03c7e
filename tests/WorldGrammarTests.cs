/*
 * Exercises the road grammar: a producer expands the Level axiom into terminal symbols, steered by
 * a seeded random source and a logic state whose flags select conditional productions, covering
 * order, repeatability, determinism over recursion, weighting and culture-independent parsing.
 */
using System.Collections.Generic;
using System.Globalization;
using Xunit;

// J8: the world's road is produced from the grammar in Resources/<root>/rules.
public class WorldGrammarTests
{
    static List<string> Produce(GenerationRules rules, int seed, int state)
    {
        var producer = new SequenceProducer(rules, "Level", new System.Random(seed), state);
        var symbols = new List<string>();
        // GetNextSymbol returning null marks the end of the sequence.
        for (string s = producer.GetNextSymbol(); s != null; s = producer.GetNextSymbol()) symbols.Add(s);
        return symbols;
    }

    [Fact]
    public void ProducesSectionsInGrammarOrderAndRepeatsForASeed()
    {
        GenerationRules rules = GenerationRules.FromResource(Global.ResourceRoot + "/rules");
        List<string> road = Produce(rules, 7, 0);

        Assert.Equal("StartSection", road[0]);
        int jump = road.IndexOf("Ramp");
        // jump - 1 counts the sections between StartSection and Ramp, which must number four to
        // eight.
        Assert.InRange(jump - 1, 4, 8);
        Assert.All(road.GetRange(1, jump - 1), s => Assert.Contains(s, new[] { "Straight", "CurveLeft", "CurveRight", "Hill" }));
        Assert.Equal("Cliff", road[road.Count - 1]);
        Assert.Equal(road, Produce(rules, 7, 0));
        Assert.Contains("Ramp", rules.GetTerminalSymbolsSet());
        Assert.Equal(new[] { "Level" }, rules.GetAxiomSymbols());
    }

    [Fact]
    public void ThemeStateFlagChoosesTheConditionalProduction()
    {
        GenerationRules rules = GenerationRules.FromResource(Global.ResourceRoot + "/rules");
        // The test only requires that a state built from these names is non-zero.
        int winter = rules.GetLogicState(new[] { "Winter", "Unknown" });

        Assert.NotEqual(0, winter);
        Assert.Contains("IceRamp", Produce(rules, 3, winter));
        Assert.DoesNotContain("Ramp", Produce(rules, 3, winter));
        Assert.False(rules.RuleIsDeterministic("Level"));
        Assert.True(rules.RuleIsDeterministic("Finish"));
    }

    [Fact]
    public void RecursiveRulesAreJudgedDeterministicOrNot()
    {
        var rules = new GenerationRules();
        // Road and Hills both recurse, but Road has one production and Hills two, so Level,
        // reaching only Road, is deterministic while Trip, reaching Hills, is not.
        rules.Parse("Road\n\tStraight Road\n\nHills\n\t%1 Hill Hills\n\t%1 Cliff\n\nLevel\n\tRoad\n\nTrip\n\tRoad Hills\n", "inline");

        Assert.True(rules.RuleIsDeterministic("Level"));
        Assert.False(rules.RuleIsDeterministic("Trip"));
    }

    [Fact]
    public void WeightedChoiceFollowsProbabilities()
    {
        var rules = new GenerationRules();
        rules.Parse("A\n\t%3 X\n\t%1 Y\n", "inline");
        rules.TryGetRule("A", out ProductionRule rule);

        Assert.Equal(4f, rule.probabilityTotal);
        // Weights 3 and 1 total 4, so X covers the first 0.75: 0.70 picks X and 0.80 picks Y.
        Assert.Equal("X", rule.GetProduction(0.70f, 0)[0].symbol);
        Assert.Equal("Y", rule.GetProduction(0.80f, 0)[0].symbol);
    }

    // A weight means the same on a device whose language writes 1,5 (German).
    [Fact]
    public void WeightsDoNotDependOnTheDeviceLanguage()
    {
        var rules = new GenerationRules();
        CultureInfo machine = CultureInfo.CurrentCulture;
        // Under German a decimal point is written as a comma, yet 1.5 and 0.5 must still parse to
        // a total of 2.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { rules.Parse("A\n\t%1.5 X\n\t%0.5 Y\n", "inline"); }
        finally { CultureInfo.CurrentCulture = machine; }
        rules.TryGetRule("A", out ProductionRule rule);

        Assert.Equal(2f, rule.probabilityTotal);
    }
}
