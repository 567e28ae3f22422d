/*
 * Shared fonts, colours and static helpers that restyle WinForms forms and buttons in place; a
 * caller passes a control it has already created, and the helper overwrites its font, colours,
 * flat appearance and cursor. The fonts and colours are static readonly instances reused for every
 * control styled here.
 */
using System.Drawing;
using System.Runtime.Versioning;
using System.Windows.Forms;

namespace braneLix.Tray;

/// <summary>Windows 11 Fluent-inspired WinForms styling (accent buttons, Segoe UI, neutral surfaces).</summary>
[SupportedOSPlatform("windows7.0")]
internal static class UiTheme
{
    public static readonly Font BaseFont = new Font("Segoe UI", 9, FontStyle.Regular, GraphicsUnit.Point);
    public static readonly Font AccentFont = new Font("Segoe UI", 9, FontStyle.Bold, GraphicsUnit.Point);

    /// <summary>#F3F3F3.</summary>
    public static readonly Color FormBack = Color.FromArgb(0xF3, 0xF3, 0xF3);
    /// <summary>#ffffff.</summary>
    public static readonly Color CardBack = Color.White;
    /// <summary>#D0D0D0.</summary>
    public static readonly Color BorderColor = Color.FromArgb(0xD0, 0xD0, 0xD0);
    /// <summary>#202020.</summary>
    public static readonly Color TextColor = Color.FromArgb(0x20, 0x20, 0x20);

    /// <summary>Primary actions. #0067C0.</summary>
    public static readonly Color Accent = Color.FromArgb(0x00, 0x67, 0xC0);
    /// <summary>Hover state.</summary>
    public static readonly Color AccentHover = Color.FromArgb(0x19, 0x75, 0xC5);
    /// <summary>Pressed state.</summary>
    public static readonly Color AccentDown = Color.FromArgb(0x00, 0x5A, 0xA6);
    /// <summary>#ffffff.</summary>
    public static readonly Color AccentText = Color.White;

    /// <summary>
    /// Child controls that do not set their own font or colours pick these up from the form through
    /// WinForms ambient property inheritance.
    /// </summary>
    public static void ApplyForm(Form f)
    {
        f.Font = BaseFont;
        f.BackColor = FormBack;
        f.ForeColor = TextColor;
    }

    public static void StyleAccentButton(Button b)
    {
        b.Font = AccentFont;
        b.FlatStyle = FlatStyle.Flat;
        b.BackColor = Accent;
        b.ForeColor = AccentText;
        // Without this, the visual-style background would be drawn and the BackColor set above
        // would be ignored.
        b.UseVisualStyleBackColor = false;
        b.Cursor = Cursors.Hand;
        // A zero border leaves the accent fill as the button's only edge, while secondary buttons
        // keep a one-pixel outline.
        b.FlatAppearance.BorderSize = 0;
        b.FlatAppearance.MouseOverBackColor = AccentHover;
        b.FlatAppearance.MouseDownBackColor = AccentDown;
        // The handler runs only when Enabled changes, so a button that is already disabled when
        // styled keeps the accent colours until its next toggle.
        b.EnabledChanged += (s, e) =>
        {
            b.BackColor = b.Enabled ? Accent : Color.FromArgb(200, 216, 232);
            b.ForeColor = b.Enabled ? AccentText : Color.FromArgb(128, 128, 128);
        };
    }

    public static void StyleSecondaryButton(Button b)
    {
        b.Font = BaseFont;
        b.FlatStyle = FlatStyle.Flat;
        b.BackColor = CardBack;
        b.ForeColor = TextColor;
        b.UseVisualStyleBackColor = false;
        b.Cursor = Cursors.Hand;
        b.FlatAppearance.BorderColor = BorderColor;
        b.FlatAppearance.BorderSize = 1;
        b.FlatAppearance.MouseOverBackColor = Color.FromArgb(234, 234, 234);
        b.FlatAppearance.MouseDownBackColor = Color.FromArgb(220, 220, 220);
    }
}
