/*
 * Shows a small topmost dialog with a message and OK and Cancel buttons, and reports only an OK
 * choice to the caller through a callback. The constructor picks the message from the
 * dontShowAgain flag and keeps both the flag and the callback. OK passes that flag back in a
 * FlagChangedArgs and then closes the form. Cancel closes the form without a report.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LocalizationResources;

// ReSharper disable once CheckNamespace

/// <summary>
///   Prompts the user to update to the latest Ubiquity or cancel
/// </summary>
public sealed class ConfirmDialog : Form
{
    /// <summary>
    /// Invoked only on OK, with this dialog as sender; it must then be non-null or the call throws.
    /// </summary>
    private readonly EventHandler<FlagChangedArgs> _chooseCallback;
    private readonly IContainer _components;
    private readonly bool _dontShowAgain;
    public Label messageLabel;
    private Button _buttonCancel;
    private Button _buttonOK;
    private bool _finished;

    public ConfirmDialog(bool dontShowAgain, EventHandler<FlagChangedArgs> chooseCallback)
    {
        InitializeComponent();
        _chooseCallback = chooseCallback;
        _dontShowAgain = dontShowAgain;

        // True selects a fixed English prompt; false selects the localized update-available
        // string.
        messageLabel.Text = dontShowAgain ? "A newer version is needed to connect. Connect again after the update?" : UbiquityStrings.STR_404_UpdateAvailable;
    }

    /// <summary>
    ///   Fires when the close button is clicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCloseClicked(object sender, EventArgs e)
    {
        ExecuteCallback(true);
        _finished = true;
        Close();
    }

    /// <summary>
    ///   Fires when the form is closed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnFormClosing(object sender, CancelEventArgs e)
    {
        // A button already settled the outcome. Otherwise ExecuteCallback(false) returns at once,
        // so closing by other means reports nothing.
        if (_finished) { return; }
        ExecuteCallback(false);
    }

    /// <summary>
    ///   Triggers the callback
    /// </summary>
    /// <param name="updateClicked"></param>
    private void ExecuteCallback(bool updateClicked)
    {
        // Only fire callback if the user successfully interacted with the form
        if (!updateClicked) { return; }

        FlagChangedArgs args = new FlagChangedArgs(_dontShowAgain);
        _chooseCallback(this, args);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && _components != null) { _components.Dispose(); }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfirmDialog));
        messageLabel = new Label();
        _buttonOK = new Button();
        _buttonCancel = new Button();
        SuspendLayout();
        // 
        // labelText
        // 
        messageLabel.Location = new Point(6, 20);
        messageLabel.Name = "labelText";
        messageLabel.Size = new Size(230, 44);
        // 
        // buttonCancel
        // 
        _buttonCancel.BackColor = Color.White;
        _buttonCancel.DialogResult = DialogResult.Cancel;
        _buttonCancel.ForeColor = Color.FromArgb(64, 64, 64);
        _buttonCancel.Location = new Point(90, 76);
        _buttonCancel.Name = "buttonCancel";
        _buttonCancel.Size = new Size(70, 24);
        _buttonCancel.TabIndex = 8;
        _buttonCancel.Text = "Cancel";
        _buttonCancel.Click += delegate { ExecuteCallback(false); _finished = true; Close(); };
        // 
        // buttonOK
        // 
        _buttonOK.BackColor = Color.White;
        _buttonOK.DialogResult = DialogResult.OK;
        _buttonOK.ForeColor = Color.FromArgb(64, 64, 64);
        _buttonOK.Location = new Point(166, 76);
        _buttonOK.Name = "buttonOK";
        _buttonOK.Size = new Size(70, 24);
        _buttonOK.TabIndex = 7;
        _buttonOK.Text = "OK";
        _buttonOK.Click += OnCloseClicked;
        // 
        // ConfirmDialog
        // 
        AutoScaleMode = AutoScaleMode.Inherit;
        ClientSize = new Size(248, 110);
        Controls.Add(messageLabel);
        Controls.Add(_buttonCancel);
        Controls.Add(_buttonOK);
        Icon = AppResources.UbiquityIconCE;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "LanguageUpdateForm";
        Text = "Update";
        TopMost = true;
        ResumeLayout(false);
    }
}
