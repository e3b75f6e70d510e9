using System.Text.Json;

namespace ZhuBaoTool;

/// <summary>
/// 程序设置：各槽位的选项，以 JSON 保存在数据目录的 settings.json。
/// </summary>
internal sealed class ZhubaoSettings
{
    private static readonly object SaveLock = new();
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private static string SettingsFilePath => Path.Combine(AppPaths.DataRoot, "settings.json");

    /// <summary>槽位列表，新设置含一个槽位。</summary>
    public List<ZhubaoSlotSettings> Slots { get; set; } = new() { new ZhubaoSlotSettings() };

    /// <summary>读取设置；文件不存在或无法读取时返回默认值。</summary>
    public static ZhubaoSettings Load()
    {
        try
        {
            if (File.Exists(SettingsFilePath))
                return JsonSerializer.Deserialize<ZhubaoSettings>(File.ReadAllText(SettingsFilePath)) ?? new ZhubaoSettings();
        }
        catch (Exception ex)
        {
            Logger.Write("[ZhubaoSettings] 读取配置失败: " + ex.Message);
        }

        return new ZhubaoSettings();
    }

    /// <summary>写盘；可在任意线程调用。</summary>
    public void Save()
    {
        lock (SaveLock)
        {
            Directory.CreateDirectory(AppPaths.DataRoot);
            File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(this, JsonOptions));
        }
    }
}
