/*
 * Dialog that reads a card key, passes the trimmed text to LicenseManager.TryActivate, and shows
 * either the returned error or a success message. The status and expiry labels are read from
 * LicenseManager.IsActivated and GetExpiryDisplay, so they show the license file's state at
 * construction, after a successful activation, and again when the form appears. On success the
 * form pauses, sets DialogResult.OK and closes, so the caller can tell activation apart from a
 * plain close. Pressing Enter in the input runs the same handler as the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZhuBaoTool;

/// <summary>
/// 激活窗体：用户输入卡密并验证激活
/// </summary>
internal sealed class ActivationForm : Form
{
    private readonly TextBox _cardKeyInput = new();
    private readonly Button _activateBtn = new();
    private readonly Label _hintLabel = new();
    private readonly Label _statusLabel = new();
    private readonly Label _expiryLabel = new();

    public ActivationForm()
    {
        Text = "welvovex — 激活";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(420, 200);
        BackColor = ZhubaoUiTheme.Bg;
        Font = ZhubaoUiTheme.UiFont(10f, FontStyle.Regular);
        ShowInTaskbar = true;

        // The prompt is picked once at construction: a currently valid license gets wording about
        // extending the term, otherwise wording about first activation.
        _hintLabel.Text = LicenseManager.IsActivated() ? "输入新卡密延长有效期：" : "请输入卡密激活程序：";
        _hintLabel.Location = new Point(20, 20);
        _hintLabel.AutoSize = true;
        _hintLabel.ForeColor = ZhubaoUiTheme.TextPrimary;

        _cardKeyInput.Location = new Point(20, 50);
        _cardKeyInput.Width = 380;
        _cardKeyInput.Font = ZhubaoUiTheme.UiFont(12f, FontStyle.Bold);
        _cardKeyInput.TextAlign = HorizontalAlignment.Center;
        ZhubaoUiTheme.StyleTextBox(_cardKeyInput);
        _cardKeyInput.MaxLength = 512;

        _activateBtn.Text = "激活";
        _activateBtn.Location = new Point(160, 85);
        _activateBtn.Size = new Size(100, 34);
        ZhubaoUiTheme.StylePrimaryButton(_activateBtn);
        _activateBtn.Click += OnActivateClick;

        _statusLabel.Location = new Point(20, 130);
        _statusLabel.AutoSize = true;
        _statusLabel.ForeColor = ZhubaoUiTheme.TextSecondary;

        _expiryLabel.Location = new Point(20, 155);
        _expiryLabel.AutoSize = true;
        _expiryLabel.ForeColor = ZhubaoUiTheme.TextMuted;
        // Filled here so the label has text before the form is shown; OnShown fills it again.
        UpdateExpiryLabel();

        Controls.Add(_hintLabel);
        Controls.Add(_cardKeyInput);
        Controls.Add(_activateBtn);
        Controls.Add(_statusLabel);
        Controls.Add(_expiryLabel);

        // Enter starts activation; SuppressKeyPress keeps the key from reaching the single-line
        // box, and a null sender is passed because the handler never reads it.
        _cardKeyInput.KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                OnActivateClick(null, EventArgs.Empty);
            }
        };
    }

    private async void OnActivateClick(object? sender, EventArgs e)
    {
        // The button stays disabled while activation runs so a second click cannot start another
        // one; it is turned back on only on failure, because success closes the form.
        _activateBtn.Enabled = false;
        _statusLabel.Text = "验证中…";
        _statusLabel.ForeColor = ZhubaoUiTheme.TextSecondary;
        // TryActivate runs synchronously on the UI thread, so Refresh paints the in-progress text
        // before that call starts.
        Refresh();

        string? error = LicenseManager.TryActivate(_cardKeyInput.Text.Trim());
        if (error != null)
        {
            _statusLabel.Text = error;
            _statusLabel.ForeColor = Color.Red;
            _activateBtn.Enabled = true;
            return;
        }

        _statusLabel.Text = "激活成功！";
        _statusLabel.ForeColor = ZhubaoUiTheme.Success;
        UpdateExpiryLabel();
        Refresh();

        // The short pause keeps the success message visible before the dialog closes with OK.
        await Task.Delay(800);
        DialogResult = DialogResult.OK;
        Close();
    }

    private void UpdateExpiryLabel()
    {
        _expiryLabel.Text = LicenseManager.IsActivated()
            ? $"当前状态：已激活 · {LicenseManager.GetExpiryDisplay()}"
            : "当前状态：未激活";
    }

    /// <summary>
    /// Re-reads the license state once the dialog is actually on screen and puts the caret in the
    /// key box.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        UpdateExpiryLabel();
        _cardKeyInput.Focus();
    }
}
