/*
 * Drives the slot panel and the other-features tab on the tests' shared UI thread. It covers
 * loading a slot's settings into the controls, writing them back, the text clean-up done on save,
 * and when the loop-click boxes may be edited. The controls are found by walking the control tree,
 * so the order of the TextBoxes matters.
 */
using System.Windows.Forms;
using Xunit;

namespace ZhuBaoTool.Tests;

public sealed class SlotTabsTests
{
    private static ZhubaoSlotPanel NewPanel(ZhubaoSlotSettings slot) => new(slot, ".", _ => { });

    [Fact]
    public void SlotFieldsMakeARoundTripThroughThePanel() => TestSupport.OnUiThread(() =>
    {
        var slot = new ZhubaoSlotSettings
        {
            TaskTabIndex = 1,
            DailyKeju = true,
            OtherLoopClick = true,
            OtherLoopClickPic = "other/button.bmp",
            OtherLoopClickCount = 42,
        };
        using ZhubaoSlotPanel panel = NewPanel(slot);
        panel.LoadFromSettings();
        // Overwrites every field after loading, so the assert can only pass if PersistUiToSlot
        // copies the values back from the controls.
        slot.TaskTabIndex = 0;
        slot.DailyKeju = false;
        slot.OtherLoopClick = false;
        slot.OtherLoopClickPic = "";
        slot.OtherLoopClickCount = 0;

        panel.PersistUiToSlot();

        Assert.Equal(
            (1, true, true, "other/button.bmp", 42),
            (slot.TaskTabIndex, slot.DailyKeju, slot.OtherLoopClick, slot.OtherLoopClickPic, slot.OtherLoopClickCount));
    });

    [Fact]
    public void SavingNormalisesThePictureAndTheCountIntoOneTo999() => TestSupport.OnUiThread(() =>
    {
        var slot = new ZhubaoSlotSettings { OtherLoopClick = true };
        using ZhubaoSlotPanel panel = NewPanel(slot);
        panel.LoadFromSettings();
        TextBox[] boxes = TestSupport.Find<TextBox>(panel).ToArray();
        // Find walks the tree depth first, so this relies on the picture box coming before the
        // count box.
        TextBox picBox = boxes[0], countBox = boxes[1];

        // Text that is not a number saves as 1, 5000 is clamped to 999, and spaces around 7 are
        // trimmed. The picture path is trimmed in the same way.
        foreach (var (typed, saved) in new[] { ("abc", 1), ("5000", 999), (" 7 ", 7) })
        {
            picBox.Text = "  keju/a.bmp ";
            countBox.Text = typed;
            panel.SaveUiToSettings();
            Assert.Equal(("keju/a.bmp", saved), (slot.OtherLoopClickPic, slot.OtherLoopClickCount));
            // Saving also writes the cleaned values back into the boxes.
            Assert.Equal(("keju/a.bmp", saved.ToString()), (picBox.Text, countBox.Text));
        }
    });

    [Fact]
    public void LoopClickBoxesAreEditableOnlyWhenIdleAndTicked() => TestSupport.OnUiThread(() =>
    {
        var tab = new ZhubaoOtherFeaturesTabPanel(() => { });
        CheckBox loopClick = TestSupport.Find<CheckBox>(tab).Single();
        TextBox[] boxes = TestSupport.Find<TextBox>(tab).ToArray();

        // Even when idle, the boxes stay disabled until the loop-click box is ticked.
        tab.RefreshAuxiliaryEnabled(true);
        Assert.All(boxes, b => Assert.False(b.Enabled));
        loopClick.Checked = true;
        Assert.All(boxes, b => Assert.True(b.Enabled));
        // Running disables the checkbox and the boxes even while it is ticked; stopping enables
        // the boxes again.
        tab.SetRunning(true);
        Assert.False(loopClick.Enabled);
        Assert.All(boxes, b => Assert.False(b.Enabled));
        tab.SetRunning(false);
        Assert.All(boxes, b => Assert.True(b.Enabled));
    });
}
