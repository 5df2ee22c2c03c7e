/*
 * Checks which HSV inputs a new filter accepts, then that its hue and saturation rules agree
 * whether applied in place or through a Color.
 */
using UnityEngine;
using Xunit;

// J28: vertex colours are recoloured by HSV rules.
public class VertexFilterTests
{
    [Fact]
    public void MatchesInsideItsRangeAndShiftsHue()
    {
        var filter = ScriptableObject.CreateInstance<VertexFilterSettings>();
        filter.hueAdd = 0.5f;
        filter.satMul = 0.5f;

        Assert.True(filter.Matches(0.2f, 0.8f, 0.5f));
        Assert.False(filter.Matches(0.3f, 0.8f, 0.5f));
        Assert.False(filter.Matches(0.2f, 0.5f, 0.5f));

        float h = 0.7f, s = 0.8f, v = 0.5f;
        // Hue 0.7 + 0.5 = 1.2 wraps to 0.2, saturation 0.8 × 0.5 = 0.4, and value stays 0.5.
        filter.ApplyHSV(ref h, ref s, ref v);
        Assert.Equal(0.2f, h, 4);
        Assert.Equal(0.4f, s, 4);
        Assert.Equal(0.5f, v, 4);

        Color c = filter.ApplyModifier(0.7f, 0.8f, 0.5f);
        Color.RGBToHSV(c, out float ch, out float cs, out float cv);
        Assert.Equal(0.2f, ch, 3);
        Assert.Equal(0.4f, cs, 3);
        Assert.Equal(0.5f, cv, 3);
    }
}
