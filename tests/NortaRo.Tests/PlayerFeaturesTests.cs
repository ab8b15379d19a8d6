using NortaRo.Player;
using Xunit;

namespace NortaRo.Tests;

public class PlayerFeaturesTests
{
    [Fact]
    public void Get_unknown_feature_throws()
    {
        // A known id is checked first, so the throw below comes from the unknown id and not from a
        // lookup that never works.
        Assert.Equal("chart", PlayerFeatures.Get("chart").Id);
        Assert.Throws<ArgumentException>(() => PlayerFeatures.Get("nope"));
    }
}
