/*
 * Keeps a license file whose lines are checked against an embedded public key with ECDSA over
 * SHA-256. TryActivate base64-decodes a card key, verifies its signature, adds its span of days to
 * the stored expiry and appends the decoded card as a new line. IsActivated reads the file, drops
 * card lines whose signatures fail, deletes or rewrites the file to match, and compares the first
 * line with today's UTC date. The first line holds a yyyy-MM-dd expiry or permanent, and each
 * later line is a used card; a lone line with one colon is read in the older expiry:signature
 * form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZhuBaoTool;

/// <summary>
/// 卡密授权：校验签名、累加有效期，授权文件保存在 ProgramData 数据目录下。
/// </summary>
internal static class LicenseManager
{
    /// <summary>
    /// Base64 SubjectPublicKeyInfo, imported by VerifySignature.
    /// </summary>
    private const string PubKeyB64 = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEyktpVFQ5adA8xMBJcGRNEPcD8O9p14BQzDpDfyijZfOm69HfSwGEUcSU8HAUV/VdsfwoGNbjsFV5A2YXTGV6vA==";
    private const string LicenseFileName = "license.dat";

    private static string LicenseFilePath => Path.Combine(AppPaths.DataRoot, LicenseFileName);

    /// <summary>
    /// 授权文件存在、签名有效且未过期时返回 true；签名无效的卡密行会被剔除。
    /// </summary>
    public static bool IsActivated()
    {
        string path = LicenseFilePath;
        if (!File.Exists(path))
            return false;

        try
        {
            // ReadLicenseLines returns trimmed non-empty lines, so blank lines never shift which
            // line is treated as the expiry.
            List<string> lines = ReadLicenseLines().Lines;
            if (lines.Count == 0)
                return false;

            // 旧格式：单行「到期日:签名」
            if (lines.Count == 1 && CountColons(lines[0]) == 1)
            {
                string[] parts = lines[0].Split(':');
                // In the older form the signed data is the expiry text itself; a bad signature
                // deletes the whole file.
                if (!VerifySignature(parts[0], parts[1]))
                {
                    File.Delete(path);
                    return false;
                }
                return IsValidExpiry(parts[0]);
            }

            // One line that is not in the older form, such as a bare expiry, is not enough to
            // count as activated.
            if (lines.Count < 2)
                return false;

            // 新格式：首行为到期日，其后每行为一张已使用的卡密
            string expiry = lines[0];
            bool dropped = false;
            var kept = new List<string> { expiry };
            for (int i = 1; i < lines.Count; i++)
            {
                // ParseCardLine rejoins the first two fields, so a stored expiry:start:signature
                // line is verified against expiry:start, the same data TryActivate checked.
                var (data, signature) = ParseCardLine(lines[i]);
                if (data != null && signature != null && VerifySignature(data, signature))
                    kept.Add(lines[i]);
                else
                    dropped = true;
            }

            // If no card line survives, the expiry line alone is not trusted and the file is
            // removed.
            if (kept.Count < 2)
            {
                File.Delete(path);
                return false;
            }

            // The file is rewritten only when a line was dropped, keeping the expiry line and the
            // valid cards in their order.
            if (dropped)
                File.WriteAllLines(path, kept, Encoding.UTF8);

            // Only the first line decides the result; the kept card lines are not used to
            // recompute it.
            return IsValidExpiry(expiry);
        }
        catch
        {
            // Any read, delete or parse error is reported as not activated.
            return false;
        }
    }

    /// <summary>
    /// 校验卡密并累加有效期；成功返回 null，失败返回错误提示。
    /// </summary>
    public static string? TryActivate(string cardKey)
    {
        if (string.IsNullOrWhiteSpace(cardKey))
            return "卡密不能为空。";

        try
        {
            // Text that is not valid base64 throws FormatException, which is caught below and
            // reported as a format error.
            string decoded = Encoding.UTF8.GetString(Convert.FromBase64String(cardKey.Trim()));
            var (expiryText, startText, signature) = ParseCardEntry(decoded);
            if (expiryText == null || signature == null)
                return "卡密格式无效。";

            // A permanent card signs just the word permanent; others sign expiry:start, and for a
            // two-field card the null start concatenates as empty, giving expiry followed by a
            // colon.
            string signedData = expiryText == "permanent" ? "permanent" : expiryText + ":" + startText;
            if (!VerifySignature(signedData, signature))
                return "卡密无效或已被篡改。";

            List<string> existing = ReadLicenseLines().Lines;
            // Once the first line is permanent, more cards are refused.
            if (existing.Count > 0 && existing[0] == "permanent")
                return "已永久激活，无法继续累加。";

            string newExpiry;
            if (expiryText == "permanent")
            {
                newExpiry = "permanent";
            }
            else
            {
                if (!DateTime.TryParse(expiryText, out DateTime cardExpiry))
                    return "卡密数据损坏。";

                DateTime today = DateTime.UtcNow.Date;
                // Dates are compared in UTC, so a card can still be used on its expiry day.
                if (today > cardExpiry.Date)
                    return "卡密已过期。";

                int days;
                // A card's value is its span in days: start to expiry when a start is given,
                // otherwise today to expiry, so a two-field card that expires today gives 0 and is
                // rejected.
                if (startText != null && DateTime.TryParse(startText, out DateTime cardStart))
                    days = (int)(cardExpiry.Date - cardStart.Date).TotalDays;
                else
                    days = (int)(cardExpiry.Date - DateTime.UtcNow.Date).TotalDays;

                if (days <= 0)
                    return "卡密已过期。";

                // With no stored lines, the card's own expiry is used as is, not today plus days.
                if (existing.Count == 0)
                {
                    newExpiry = cardExpiry.Date.ToString("yyyy-MM-dd");
                }
                else
                {
                    // Days are added to the later of the stored expiry and today, so remaining
                    // time is kept but an expired license restarts from today. Example: stored
                    // expiry 10 days ahead, card spanning 30 days, new expiry 40 days from today.
                    DateTime baseDate;
                    if (!DateTime.TryParse(existing[0], out DateTime currentExpiry))
                        baseDate = DateTime.UtcNow.Date;
                    else
                        baseDate = currentExpiry > DateTime.UtcNow.Date ? currentExpiry : DateTime.UtcNow.Date;

                    newExpiry = baseDate.AddDays(days).ToString("yyyy-MM-dd");
                }
            }

            // The new expiry replaces the first line, existing card lines follow in order, and the
            // decoded card text is appended; IsActivated re-verifies this layout later.
            var output = new List<string> { newExpiry };
            for (int i = 1; i < existing.Count; i++)
                output.Add(existing[i]);
            output.Add(decoded);

            File.WriteAllLines(LicenseFilePath, output, Encoding.UTF8);
            return null;
        }
        catch (FormatException)
        {
            return "卡密格式无效，请检查输入。";
        }
    }

    /// <summary>
    /// 到期信息的显示文本（永久 / 剩余天数 / 已过期 / 未激活）。
    /// </summary>
    public static string GetExpiryDisplay()
    {
        if (!File.Exists(LicenseFilePath))
            return "未激活";

        try
        {
            List<string> lines = ReadLicenseLines().Lines;
            if (lines.Count == 0)
                return "未激活";

            // In the older one-line form, the display uses the text before the colon.
            if (lines.Count == 1 && CountColons(lines[0]) == 1)
                return FormatExpiryDisplay(lines[0].Split(':')[0]);

            return FormatExpiryDisplay(lines[0]);
        }
        catch
        {
            return "未激活";
        }
    }

    private static string FormatExpiryDisplay(string dateStr)
    {
        if (dateStr == "permanent")
            return "永久";

        if (!DateTime.TryParse(dateStr, out DateTime expiry))
            return "未激活";

        // Whole days between UTC dates: an expiry of today shows 0 remaining, and one of yesterday
        // shows expired.
        int remaining = (expiry.Date - DateTime.UtcNow.Date).Days;
        if (remaining < 0)
            return "已过期";

        return $"剩余 {remaining} 天";
    }

    /// <summary>
    /// Valid through the expiry day itself; text that does not parse is invalid.
    /// </summary>
    private static bool IsValidExpiry(string dateStr)
    {
        if (dateStr == "permanent")
            return true;

        if (!DateTime.TryParse(dateStr, out DateTime expiry))
            return false;

        return DateTime.UtcNow.Date <= expiry.Date;
    }

    /// <summary>解析解码后的卡密：「到期日:起始日:签名」或「到期日:签名」。</summary>
    private static (string? Expiry, string? Start, string? Signature) ParseCardEntry(string decoded)
    {
        // Three fields mean expiry, start and signature, and two mean expiry and signature; any
        // other count returns nulls, which TryActivate reports as a bad format.
        string[] parts = decoded.Split(':');
        if (parts.Length == 3)
            return (parts[0], parts[1], parts[2]);
        if (parts.Length == 2)
            return (parts[0], null, parts[1]);
        return (null, null, null);
    }

    /// <summary>解析授权文件中的卡密行，返回被签名的数据与签名。</summary>
    private static (string? Data, string? Signature) ParseCardLine(string line)
    {
        string[] parts = line.Split(':');
        if (parts.Length == 2)
            return (parts[0], parts[1]);
        // With more than three parts, fields after the third are ignored.
        if (parts.Length >= 3)
            return (parts[0] + ":" + parts[1], parts[2]);
        return (null, null);
    }

    private static int CountColons(string s)
    {
        int count = 0;
        foreach (char ch in s)
        {
            if (ch == ':')
                count++;
        }
        return count;
    }

    /// <summary>
    /// Any decode, key import or verify exception gives false, so a malformed signature is treated
    /// like a wrong one.
    /// </summary>
    private static bool VerifySignature(string data, string signatureB64)
    {
        try
        {
            byte[] signature = Convert.FromBase64String(signatureB64);
            byte[] payload = Encoding.UTF8.GetBytes(data);
            using ECDsa ecdsa = ECDsa.Create();
            // The public key is imported again on every call from the embedded constant.
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PubKeyB64), out _);
            return ecdsa.VerifyData(payload, signature, HashAlgorithmName.SHA256);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>读取授权文件的非空行（已去除首尾空白）。</summary>
    private static (List<string> Lines, bool Failed) ReadLicenseLines()
    {
        string path = LicenseFilePath;
        if (!File.Exists(path))
            return (new List<string>(), false);

        try
        {
            var lines = new List<string>();
            foreach (string raw in File.ReadAllLines(path, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.Length > 0)
                    lines.Add(line);
            }
            return (lines, false);
        }
        catch
        {
            // A read failure gives an empty list, which IsActivated and GetExpiryDisplay treat as
            // not activated and TryActivate as a fresh start.
            return (new List<string>(), false);
        }
    }
}
