namespace AutoCorrect.Core.Tests;

public class ProtectZonesTests
{
    [Theory]
    [InlineData("@sam", true)]
    [InlineData("#launch", true)]
    [InlineData("sam@example.com", true)]
    [InlineData("https://example.com/x", true)]
    [InlineData("www.example.org", true)]
    [InlineData(@"C:\Users", true)]
    [InlineData("src/main.cs", true)]
    [InlineData("System.IO", true)]
    [InlineData("deadbeef42", true)]
    [InlineData("a=b", true)]
    [InlineData("hello", false)]
    [InlineData("don't", false)]
    [InlineData(" ", false)]
    public void Tokens_that_look_technical_are_protected(string token, bool expected) =>
        Assert.Equal(expected, ProtectZones.IsProtectedToken(token));

    [Fact]
    public void A_span_is_protected_when_it_overlaps_a_protected_zone()
    {
        const string text = "see https://example.com/teh or mail @sam now";
        Assert.True(ProtectZones.SpanIsProtected(text, text.IndexOf("teh"), 3));
        Assert.True(ProtectZones.SpanIsProtected(text, text.IndexOf("sam"), 3));
        Assert.False(ProtectZones.SpanIsProtected(text, text.IndexOf("now"), 3));
        Assert.False(ProtectZones.SpanIsProtected(text, 0, 0));
    }
}
