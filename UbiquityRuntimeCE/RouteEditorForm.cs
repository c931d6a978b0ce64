/*
 * Provides a dialog for editing a list of address ranges, each made of a start address, an end
 * address and a mask. SetRanges loads SettingEntry values into the list box as RangeEntry items,
 * and GetRanges converts them back, so the list box is the only store of the edited ranges. The
 * Add button validates the three text boxes, appends a RangeEntry unless an equal one is already
 * listed, and clears the inputs. Delete removes the selected row, and OK and Cancel only set the
 * dialog result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

/// <summary>
/// アドレス範囲を編集する画面です。
/// </summary>
internal sealed class RouteEditorForm : Form
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.MainMenu mainMenu1;
    private System.Windows.Forms.TextBox maskTextBox;
    private System.Windows.Forms.Label maskLabel;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Button addButton;
    private System.Windows.Forms.Button deleteButton;
    private System.Windows.Forms.TextBox endAddressTextBox;
    private System.Windows.Forms.TextBox startAddressTextBox;
    private System.Windows.Forms.Label endAddressLabel;
    private System.Windows.Forms.Label startAddressLabel;
    private System.Windows.Forms.ListBox rangeListBox;
    private System.Windows.Forms.Label titleLabel;

    public RouteEditorForm()
    {
        InitializeComponent();
        setIcon();
        startAddressTextBox.Focus();
    }

    private void setIcon()
    {
        base.Icon = LocalizationResources.AppResources.UbiquityIconCE;
    }

    /// <summary>
    /// 一覧に登録されているアドレス範囲を取得します。
    /// </summary>
    public List<SettingsManager.SettingEntry> GetRanges()
    {
        List<SettingsManager.SettingEntry> result = new List<SettingsManager.SettingEntry>();
        // Items that are not RangeEntry are skipped, such as the string item that
        // InitializeComponent places in the list.
        foreach (object item in rangeListBox.Items)
        {
            RangeEntry entry = item as RangeEntry;
            if (entry != null) result.Add(entry.ToAddressRange());
        }
        return result;
    }

    /// <summary>
    /// アドレス範囲を一覧に設定します。
    /// </summary>
    public void SetRanges(List<SettingsManager.SettingEntry> ranges)
    {
        // Clearing first also drops that designer string item, so after this the list holds only
        // RangeEntry items.
        rangeListBox.Items.Clear();
        foreach (SettingsManager.SettingEntry range in ranges)
        {
            rangeListBox.Items.Add(new RangeEntry(range));
        }
    }

    private void addButton_Click(object sender, EventArgs e)
    {
        if (validateInput())
        {
            RangeEntry entry = new RangeEntry(startAddressTextBox.Text, endAddressTextBox.Text, maskTextBox.Text);
            // Contains uses RangeEntry.Equals, so an entry whose three texts exactly match a
            // listed one is not added again. The inputs are cleared in either case.
            if (!rangeListBox.Items.Contains(entry))
            {
                rangeListBox.Items.Add(entry);
            }
            clearInput();
        }
    }

    private void deleteButton_Click(object sender, EventArgs e)
    {
        try
        {
            // With nothing selected, SelectedIndex is -1 and RemoveAt throws. The empty catch
            // makes the click do nothing.
            rangeListBox.Items.RemoveAt(rangeListBox.SelectedIndex);
        }
        catch
        {
        }
    }

    private void clearInput()
    {
        startAddressTextBox.Text = string.Empty;
        endAddressTextBox.Text = string.Empty;
        maskTextBox.Text = string.Empty;
        startAddressTextBox.Focus();
    }

    private void showError(string message)
    {
        // The form's own title is used as the message caption.
        MessageBox.Show(message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
    }

    /// <summary>
    /// 入力内容を検証します。
    /// </summary>
    private bool validateInput()
    {
        uint startAddress = 0;
        // The checks run in a fixed order and stop at the first failure: the format of each text,
        // then parsing, then the same-network test, then start not above end. Most failures focus
        // the box that caused them.
        if (!NetUtil.IsValidAddress(startAddressTextBox.Text))
        {
            startAddressTextBox.Focus();
            showError(StringResources.GetResourceString(-1190941502));
            return false;
        }
        if (!NetUtil.IsValidAddress(endAddressTextBox.Text))
        {
            endAddressTextBox.Focus();
            showError(StringResources.GetResourceString(-1190941502));
            return false;
        }
        if (!NetUtil.IsValidAddress(maskTextBox.Text))
        {
            maskTextBox.Focus();
            showError(StringResources.GetResourceString(-1190941531));
            return false;
        }
        try
        {
            startAddress = NetUtil.AddressToUInt32(IPAddress.Parse(startAddressTextBox.Text));
        }
        catch
        {
            showError(StringResources.GetResourceString(-1190941502));
            startAddressTextBox.Focus();
            return false;
        }
        uint endAddress;
        try
        {
            endAddress = NetUtil.AddressToUInt32(IPAddress.Parse(endAddressTextBox.Text));
        }
        catch
        {
            showError(StringResources.GetResourceString(-1190941502));
            endAddressTextBox.Focus();
            return false;
        }
        try
        {
            // The mask is parsed only to confirm it is accepted; its value is not kept.
            IPAddress.Parse(maskTextBox.Text);
        }
        catch
        {
            showError(StringResources.GetResourceString(-1190941531));
            maskTextBox.Focus();
            return false;
        }
        // Both addresses are tested against the same mask text.
        if (!NetUtil.IsSameNetwork(startAddressTextBox.Text, maskTextBox.Text, endAddressTextBox.Text, maskTextBox.Text))
        {
            showError(StringResources.GetResourceString(-1190941553));
            return false;
        }
        // The comparison uses the uint values from NetUtil.AddressToUInt32, not the text.
        if (startAddress > endAddress)
        {
            showError(StringResources.GetResourceString(-1190941363));
            return false;
        }
        return true;
    }

    protected override void Dispose(bool disposing)
    {
        // components is disposed only on an explicit Dispose call, not from a finalizer.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and places every control. The start, end and mask boxes get tab indexes 1 to 3, and
    /// Add, the list, Delete, OK and Cancel follow as 4 to 8.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RouteEditorForm));
        this.mainMenu1 = new System.Windows.Forms.MainMenu();
        this.maskTextBox = new System.Windows.Forms.TextBox();
        this.maskLabel = new System.Windows.Forms.Label();
        this.cancelButton = new System.Windows.Forms.Button();
        this.okButton = new System.Windows.Forms.Button();
        this.addButton = new System.Windows.Forms.Button();
        this.deleteButton = new System.Windows.Forms.Button();
        this.endAddressTextBox = new System.Windows.Forms.TextBox();
        this.startAddressTextBox = new System.Windows.Forms.TextBox();
        this.endAddressLabel = new System.Windows.Forms.Label();
        this.startAddressLabel = new System.Windows.Forms.Label();
        this.rangeListBox = new System.Windows.Forms.ListBox();
        this.titleLabel = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // maskTextBox
        // 
        this.maskTextBox.Location = new System.Drawing.Point(148, 196);
        this.maskTextBox.Name = StringResources.GetResourceString(-1190941360);
        this.maskTextBox.Size = new System.Drawing.Size(100, 23);
        this.maskTextBox.TabIndex = 3;
        // 
        // maskLabel
        // 
        this.maskLabel.Location = new System.Drawing.Point(97, 200);
        this.maskLabel.Name = StringResources.GetResourceString(-1190950334);
        this.maskLabel.Size = new System.Drawing.Size(45, 19);
        this.maskLabel.Text = StringResources.GetResourceString(-1190930059);
        // 
        // cancelButton
        // 
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.Location = new System.Drawing.Point(178, 236);
        this.cancelButton.Name = StringResources.GetResourceString(-1190942539);
        this.cancelButton.Size = new System.Drawing.Size(70, 24);
        this.cancelButton.TabIndex = 8;
        this.cancelButton.Text = StringResources.GetResourceString(-1190924435);
        // 
        // okButton
        // 
        this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.okButton.Location = new System.Drawing.Point(257, 236);
        this.okButton.Name = StringResources.GetResourceString(-1190941405);
        this.okButton.Size = new System.Drawing.Size(70, 24);
        this.okButton.TabIndex = 7;
        this.okButton.Text = StringResources.GetResourceString(-1190940715);
        // 
        // addButton
        // 
        this.addButton.Location = new System.Drawing.Point(257, 144);
        this.addButton.Name = StringResources.GetResourceString(-1190941386);
        this.addButton.Size = new System.Drawing.Size(70, 24);
        this.addButton.TabIndex = 4;
        this.addButton.Text = StringResources.GetResourceString(-1190949585);
        this.addButton.Click += new System.EventHandler(this.addButton_Click);
        // 
        // deleteButton
        // 
        this.deleteButton.Location = new System.Drawing.Point(257, 31);
        this.deleteButton.Name = StringResources.GetResourceString(-1190941430);
        this.deleteButton.Size = new System.Drawing.Size(70, 24);
        this.deleteButton.TabIndex = 6;
        this.deleteButton.Text = StringResources.GetResourceString(-1190949505);
        this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
        // 
        // endAddressTextBox
        // 
        this.endAddressTextBox.Location = new System.Drawing.Point(148, 170);
        this.endAddressTextBox.Name = StringResources.GetResourceString(-1190941413);
        this.endAddressTextBox.Size = new System.Drawing.Size(100, 23);
        this.endAddressTextBox.TabIndex = 2;
        // 
        // startAddressTextBox
        // 
        this.startAddressTextBox.Location = new System.Drawing.Point(148, 144);
        this.startAddressTextBox.Name = StringResources.GetResourceString(-1190941208);
        this.startAddressTextBox.Size = new System.Drawing.Size(100, 23);
        this.startAddressTextBox.TabIndex = 1;
        // 
        // endAddressLabel
        // 
        this.endAddressLabel.Location = new System.Drawing.Point(97, 174);
        this.endAddressLabel.Name = StringResources.GetResourceString(-1190949922);
        this.endAddressLabel.Size = new System.Drawing.Size(20, 13);
        this.endAddressLabel.Text = StringResources.GetResourceString(-1190930078);
        // 
        // startAddressLabel
        // 
        this.startAddressLabel.Location = new System.Drawing.Point(97, 148);
        this.startAddressLabel.Name = StringResources.GetResourceString(-1190949918);
        this.startAddressLabel.Size = new System.Drawing.Size(45, 19);
        this.startAddressLabel.Text = StringResources.GetResourceString(-1190930071);
        // 
        // rangeListBox
        // 
        this.rangeListBox.Items.Add(StringResources.GetResourceString(-1190941189));
        this.rangeListBox.Location = new System.Drawing.Point(12, 31);
        this.rangeListBox.Name = StringResources.GetResourceString(-1190941271);
        this.rangeListBox.Size = new System.Drawing.Size(236, 98);
        this.rangeListBox.TabIndex = 5;
        // 
        // titleLabel
        // 
        this.titleLabel.Location = new System.Drawing.Point(9, 9);
        this.titleLabel.Name = StringResources.GetResourceString(-1190950340);
        this.titleLabel.Size = new System.Drawing.Size(137, 19);
        this.titleLabel.Text = StringResources.GetResourceString(-1190941255);
        // 
        // RouteEditorForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.AutoScroll = true;
        this.ClientSize = new System.Drawing.Size(336, 275);
        this.Controls.Add(this.maskTextBox);
        this.Controls.Add(this.maskLabel);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.addButton);
        this.Controls.Add(this.deleteButton);
        this.Controls.Add(this.endAddressTextBox);
        this.Controls.Add(this.startAddressTextBox);
        this.Controls.Add(this.endAddressLabel);
        this.Controls.Add(this.startAddressLabel);
        this.Controls.Add(this.rangeListBox);
        this.Controls.Add(this.titleLabel);
        this.Icon = (System.Drawing.Icon)resources.GetObject(StringResources.GetResourceString(-1190926090));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = StringResources.GetResourceString(-1190941306);
        this.Text = StringResources.GetResourceString(-1190944145);
        this.ResumeLayout(false);
    }

    /// <summary>
    /// 一覧に表示するアドレス範囲です。
    /// </summary>
    private sealed class RangeEntry
    {
        /// <summary>
        /// These texts are kept exactly as typed or loaded; nothing normalizes them.
        /// </summary>
        public string StartAddress;
        public string EndAddress;
        public string Mask;

        public RangeEntry(string startAddress, string endAddress, string mask)
        {
            StartAddress = startAddress;
            EndAddress = endAddress;
            Mask = mask;
        }

        public RangeEntry(SettingsManager.SettingEntry entry)
        {
            // The SettingEntry fields Key, Value and Tag carry the start address, end address and
            // mask, in the same order that ToAddressRange writes them back.
            StartAddress = entry.Key;
            EndAddress = entry.Value;
            Mask = entry.Tag;
        }

        public override string ToString()
        {
            // A fallback resource string is shown when PrefixLength throws, so a row with a
            // malformed mask still displays.
            string prefix = StringResources.GetResourceString(-1190941661);
            try
            {
                prefix = PrefixLength().ToString();
            }
            catch
            {
            }
            string format = StringResources.GetResourceString(-1190941638);
            // The prefix is passed twice, once for the start address and once for the end address.
            return string.Format(format, new object[] { StartAddress, prefix, EndAddress, prefix });
        }

        public SettingsManager.SettingEntry ToAddressRange()
        {
            return new SettingsManager.SettingEntry(StartAddress, EndAddress, Mask);
        }

        public override bool Equals(object obj)
        {
            // The exact-type check also rejects null and any other type before the cast.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            RangeEntry other = obj as RangeEntry;
            return StartAddress == other.StartAddress && EndAddress == other.EndAddress && Mask == other.Mask;
        }

        public override int GetHashCode()
        {
            int hash = 13;
            // Combines as ((13*7 + start)*7 + end)*7 + mask. It agrees with Equals because both
            // use all three fields.
            hash = hash * 7 + StartAddress.GetHashCode();
            hash = hash * 7 + EndAddress.GetHashCode();
            hash = hash * 7 + Mask.GetHashCode();
            return hash;
        }

        /// <summary>
        /// サブネットマスクのプレフィックス長を取得します。
        /// </summary>
        public int PrefixLength()
        {
            // Counts leading one bits octet by octet. A 255 adds 8, and the first other octet adds
            // its run of high bits and sets partial. For example, 255.255.240 gives 8 + 8 + 4 =
            // 20. The number of parts is not checked.
            int length = 0;
            string[] parts = Mask.Split(new char[] { '.' });
            bool partial = false;
            foreach (string part in parts)
            {
                int value = -1;
                try
                {
                    value = int.Parse(part);
                }
                catch
                {
                    throw new ArgumentException(part + StringResources.GetResourceString(-1190941694));
                }
                if (value > 255 || value < 0)
                {
                    throw new ArgumentException(part + StringResources.GetResourceString(-1190941694));
                }
                if (value == 255)
                {
                    // A 255 after a partial octet would leave a gap in the bits, so it is
                    // rejected.
                    if (partial)
                    {
                        throw new ArgumentException(StringResources.GetResourceString(-1190941471));
                    }
                    length += 8;
                }
                else
                {
                    // After the partial octet, every later part that is not 255 must equal one
                    // specific resource string; anything else throws.
                    if (partial && part != StringResources.GetResourceString(-1190930168))
                    {
                        throw new ArgumentException(StringResources.GetResourceString(-1190941471));
                    }
                    partial = true;
                    int sum = 0;
                    int bit = 7;
                    // Adds 128, 64, 32 and so on until the sum equals the value, adding one to
                    // length for each; 240 stops after four. For 250 the sum passes 248, 252, 254
                    // and 255 and then runs out of bits, so the mask is rejected.
                    while (sum != value)
                    {
                        if (bit < 0)
                        {
                            throw new ArgumentException(StringResources.GetResourceString(-1190941471));
                        }
                        sum += (int)Math.Pow(2d, (double)bit);
                        bit--;
                        length++;
                    }
                }
            }
            return length;
        }
    }
}
