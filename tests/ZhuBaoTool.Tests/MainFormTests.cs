using System.Windows.Forms;
using Xunit;

namespace ZhuBaoTool.Tests;

public sealed class MainFormTests
{
    [Fact]
    public void MainWindowBuildsAPanelPerSlotAndASecondStartRestoresTheTab()
    {
        TestSupport.WithDataFileRestored("settings.json", () => TestSupport.OnUiThread(() =>
        {
            new ZhubaoSettings { Slots = new() { new ZhubaoSlotSettings(), new ZhubaoSlotSettings() } }.Save();
            using (var first = new ZhubaoMainForm())
            {
                first.Show();
                Application.DoEvents();
                var panels = TestSupport.Find<ZhubaoSlotPanel>(first).ToList();
                Assert.Equal(2, panels.Count);
                TestSupport.Find<TabControl>(panels[1]).Single().SelectedIndex = 1;
                first.Close();
            }

            using var second = new ZhubaoMainForm();
            second.Show();
            Application.DoEvents();
            Assert.Equal(new[] { 0, 1 }, TestSupport.Find<ZhubaoSlotPanel>(second).Select(p => p.FunctionTabIndex));
            second.Close();
        }));
    }
}
