/*
 * Drives tweens, the canvas scaler and the dynamic grid layout through engine-loop steps on a
 * fresh GameTest player. Components are added to inactive objects and their fields set before
 * activation, so Awake and OnEnable see the configured values. Results are then read from
 * transforms and layout properties after a fixed number of steps.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J29: show/hide tweens, the canvas scale for a screen size, the grid cell size for a count.
public class UiHelperTests : GameTest
{
    // Built as the scene holds it: fields set before Awake, on a hidden panel.
    static TweenScale ScaleTween(TweenMode mode)
    {
        var panel = new GameObject("Panel");
        // The panel is hidden first, so the tween's Awake runs only when the panel is activated,
        // after the fields below are set.
        panel.SetActive(false);
        var tween = panel.AddComponent<TweenScale>();
        tween.from = Vector3.zero;
        tween.to = Vector3.one;
        tween.duration = 0.5f;
        tween.mode = mode;
        tween.playOnAwake = false;
        return tween;
    }

    [Fact]
    public void TweenSetShowsOverItsTimeAndHidesBack()
    {
        GameObject panel = ScaleTween(TweenMode.Once).gameObject;
        var setObject = new GameObject("Set");
        setObject.SetActive(false);
        var set = setObject.AddComponent<TweenSet>();
        set.tweens.Add(panel);
        panel.SetActive(true);
        setObject.SetActive(true);
        bool shown = false;

        set.Show(() => shown = true);
        // Fifteen steps fall inside the half-second run; twenty more pass its end, when the show
        // callback fires and the scale reaches its target.
        EngineLoop.Step(15);
        Assert.InRange(panel.transform.localScale.x, 0.4f, 0.6f);
        Assert.False(shown);
        EngineLoop.Step(20);
        Assert.True(shown);
        Assert.Equal(Vector3.one, panel.transform.localScale);

        // Hide runs the same tween back from one to zero and leaves the set marked as not shown.
        set.Hide();
        EngineLoop.Step(15);
        Assert.InRange(panel.transform.localScale.x, 0.4f, 0.6f);
        EngineLoop.Step(20);
        Assert.Equal(Vector3.zero, panel.transform.localScale);
        Assert.False(set.isShown);
    }

    [Fact]
    public void ALoopingTweenPlayedBackwardWrapsToItsEnd()
    {
        TweenScale tween = ScaleTween(TweenMode.Loop);
        GameObject panel = tween.gameObject;
        panel.SetActive(true);

        // Played backward in Loop mode, the tween wraps back to its end (scale one) after each
        // pass, so part-way into the next pass the scale lies near the top.
        tween.ResetAndPlay(false);
        EngineLoop.Step(35);
        Assert.InRange(panel.transform.localScale.x, 0.75f, 0.9f);
    }

    [Theory]
    [InlineData(1280, 720, 1f)]
    [InlineData(2560, 1440, 2f)]
    [InlineData(800, 480, 0.625f)]
    public void CanvasScalerScalesByScreenArea(int width, int height, float scale)
    {
        Screen.width = width;
        Screen.height = height;
        var canvas = new GameObject("Canvas", typeof(DraranorCanvasScaler)).GetComponent<Canvas>();
        // 2560 x 1440 is twice 1280 x 720 on each side and gives 2; 800 x 480 gives 0.625, which
        // is 800 / 1280.
        Assert.Equal(scale, canvas.scaleFactor);
    }

    [Theory]
    [InlineData(6, 200)]
    [InlineData(4, 200)]
    [InlineData(2, 400)]
    public void DynamicGridSizesCellsForItsCount(int count, float height)
    {
        var grid = new GameObject("Grid", typeof(RectTransform));
        ((RectTransform)grid.transform).sizeDelta = new Vector2(600, 400);
        for (int i = 0; i < count; i++) new GameObject("Item" + i, typeof(RectTransform)).transform.SetParent(grid.transform);
        var layout = grid.AddComponent<GridLayoutGroup>();
        layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        // Three fixed columns across 600 make cells 200 wide. Six or four items fill two rows of
        // the 400 height (200 each); two items fill one row (400).
        layout.constraintCount = 3;
        grid.AddComponent<DynamicGridLayout>();

        EngineLoop.Step();

        Assert.Equal(new Vector2(200, height), layout.cellSize);
    }
}
