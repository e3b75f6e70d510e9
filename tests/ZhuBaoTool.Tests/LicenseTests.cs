using System.Text;
using Xunit;

namespace ZhuBaoTool.Tests;

public sealed class LicenseTests
{
    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    private static readonly string ForgedSignature = Convert.ToBase64String(Enumerable.Range(1, 64).Select(i => (byte)i).ToArray());

    [Fact]
    public void ActivationRefusesEmptyMalformedAndForgedKeys()
    {
        TestSupport.WithDataFileRestored("license.dat", () =>
        {
            Assert.Equal("卡密不能为空。", LicenseManager.TryActivate("  "));
            Assert.Equal("卡密格式无效，请检查输入。", LicenseManager.TryActivate("@@not base64@@"));
            Assert.Equal("卡密格式无效。", LicenseManager.TryActivate(Base64("2099-01-01")));
            Assert.Equal("卡密无效或已被篡改。", LicenseManager.TryActivate(Base64("2099-01-01:2026-01-01:" + ForgedSignature)));
            Assert.False(File.Exists(Path.Combine(AppPaths.DataRoot, "license.dat")));
            Assert.False(LicenseManager.IsActivated());
        });
    }

    [Fact]
    public void ALicenceFileWithForgedCardLinesIsRefusedAndRemoved()
    {
        TestSupport.WithDataFileRestored("license.dat", () =>
        {
            string path = Path.Combine(AppPaths.DataRoot, "license.dat");
            File.WriteAllLines(path, new[] { "2099-01-01", "2099-01-01:2026-01-01:" + ForgedSignature });

            Assert.False(LicenseManager.IsActivated());
            Assert.False(File.Exists(path));
        });
    }
}
