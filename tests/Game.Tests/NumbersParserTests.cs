/*
 * Checks that ParseFloat accepts a dot or a comma and returns the given default on unparseable
 * text; the assembly attribute makes all test classes run serially.
 */
using Assets.Scripts.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class NumbersParserTests
{
    [Fact]
    public void ReadsEitherDecimalSeparatorAndFallsBackOnGarbage()
    {
        Assert.Equal(1.5f, NumbersParser.ParseFloat("1.5"));
        Assert.Equal(1.5f, NumbersParser.ParseFloat("1,5"));
        Assert.Equal(7f, NumbersParser.ParseFloat("abc", 7f));
    }
}
