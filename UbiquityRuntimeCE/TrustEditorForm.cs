using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RemoteHostRuntime.Resources;
using System.Collections.Generic;
using System.Linq;

public sealed class TrustEditorForm : Form
{
    private String path;
    private String SecureStorageLocation;

    private IContainer components;
    private TextBox textBoxRelease;
    private TextBox textBoxSource;
    private ListBox listBoxPmap;
    private Label labelUserName;
    private Label labelPassword;
    private Label labelDomain;
    private Label labelMAP;
    private Label labelTARGET;
    private TextBox textBoxDomain;
    private TextBox textBoxPassword;
    private TextBox textBoxName;
    private Label labelModuleInfo;
    private CheckBox checkBoxAllowWithoutSecurity;

    private Button btnRelease;
    private Button btndelete;
    private Button btnAdd;

    private int Width_Window = 338;
    private int Height_Window = 324;

    // C'tor 
    public TrustEditorForm(String path, String SecureStorageLocation)
    {
        InitializeComponent();
        initializeUIElements();
        ApplyWindowLayout();

        // Set the path and the secure storage location
        this.path = path;
        this.SecureStorageLocation = SecureStorageLocation;
        PrepareModuleInfo();
        // Fill the controls from the configuration file.
        updateAllParameters();
    }

    private void initializeUIElements()
    {
        this.Icon = LocalizationResources.AppResources.UbiquityIconCE;
    }

    // Apply the window size and position.
    public void ApplyWindowLayout()
    {
        InitializeWindowProperties();
    }

    // Initialize Window Properties 
    private void InitializeWindowProperties()
    {
        this.Width = Width_Window;
        this.Height = Height_Window;
        // set the position to the center of the primary screen
        Rectangle res = Screen.PrimaryScreen.WorkingArea;
        this.Left = (res.Width - this.Width) / 2;
        this.Top = (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2;
    }

    private void PrepareModuleInfo()
    {
        this.Text = SystemMessages.MANAGE_SECURITY_TITLE + this.SecureStorageLocation + SystemMessages.MSG_END_UBIQUITY;
        this.labelModuleInfo.Text = SystemMessages.CONFIG_FILE_PATH + this.SecureStorageLocation + SystemMessages.UBI_CONFIG_EXTN;

    }

    // Intialize the controls from the configuration file
    private void updateAllParameters()
    {
        ConfigFile _secureStorageHelper = null;
        try
        {
            _secureStorageHelper = new ConfigFile(this.path);
            this.checkBoxAllowWithoutSecurity.Checked = _secureStorageHelper.HasAccessWithoutLoginCreds();
            this.ToggleCredentialBoxes(!_secureStorageHelper.HasAccessWithoutLoginCreds());

            UpdatePMAPList(_secureStorageHelper);
            UpdateDefaultUserName(_secureStorageHelper);
            UpdateCredential(_secureStorageHelper);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            this.btnRelease.Enabled = false;
        }
    }

    #region Update Parameters

    // Remember the PMAP list from the Secure file.
    private void UpdatePMAPList(ConfigFile secureStorageHelper)
    {

        listBoxPmap.Items.Clear();
        if ((NetUtil.IsValidString(secureStorageHelper.GetDefaultServerHost())) && (NetUtil.IsValidString(secureStorageHelper.GetDefaultServerPort())))
        {
            listBoxPmap.Items.Add(secureStorageHelper.GetDefaultServerHost() + SystemMessages.COLON_SEPARATOR + secureStorageHelper.GetDefaultServerPort());
        }
        if (secureStorageHelper.GetServerHosts().Length == secureStorageHelper.GetServerPorts().Length)
        {
            for (int i = 0; i < secureStorageHelper.GetServerHosts().Length; i++)
            {
                if ((NetUtil.IsValidString(secureStorageHelper.GetServerHosts()[i])) && (NetUtil.IsValidString(secureStorageHelper.GetServerPorts()[i])))
                {
                    listBoxPmap.Items.Add(secureStorageHelper.GetServerHosts()[i] + SystemMessages.COLON_SEPARATOR + secureStorageHelper.GetServerPorts()[i]);
                }
            }
        }
    }

    /* Remember the User default name and
     * fill the LocalUser Name field
     */
    private void UpdateDefaultUserName(ConfigFile secureStorageHelper)
    {
        if (NetUtil.IsValidString(secureStorageHelper.GetDefaultUserName()))
        {
            this.textBoxName.Text = secureStorageHelper.GetDefaultUserName();
        }
        else
        {
            this.textBoxName.Text = String.Empty;
        }
    }

    /*  Remember the Credential lsit 
     *  Update the first In the list into first Credential TextBox
     *  Update the Second In the list into the second Credential TextBox
     */
    private void UpdateCredential(ConfigFile secureStorageHelper)
    {

        if ((secureStorageHelper.GetCredentials() != null)
            && (secureStorageHelper.GetCredentials().Length > 0))
        {
            this.textBoxPassword.Text = secureStorageHelper.GetCredentials()[0];
        }
        else
        {
            this.textBoxPassword.Text = String.Empty;
        }

        if ((secureStorageHelper.GetCredentials() != null)
            && (secureStorageHelper.GetCredentials().Length > 1))
        {
            this.textBoxDomain.Text = secureStorageHelper.GetCredentials()[1];
        }
        else
        {
            this.textBoxDomain.Text = String.Empty;
        }
    }
    #endregion


    #region UI Events


    // Enable the credential fields only when access requires credentials
    private void checkBoxAllowWithoutSecurity_CheckStateChanged(object sender, EventArgs e)
    {
        this.ToggleCredentialBoxes(!this.checkBoxAllowWithoutSecurity.Checked);
    }

    // Event handler for the Add button
    private void btnAdd_Click(object sender, EventArgs e)
    {

        // Both textboxSource and Release should not be empty 
        if (!NetUtil.IsValidString(this.textBoxSource.Text) || !NetUtil.IsValidString(this.textBoxRelease.Text))
        {
            MessageBox.Show(SystemMessages.MSG_PMAP_HOST_PORT_EMPTY_CONFIG);
            return;
        }
        listBoxPmap.Items.Add(this.textBoxSource.Text + SystemMessages.COLON_SEPARATOR + this.textBoxRelease.Text);
        textBoxSource.Text = string.Empty;
        textBoxRelease.Text = string.Empty;
        textBoxSource.Focus();
    }

    //  Event handler for the delete button 
    private void btnDelete_Click(object sender, EventArgs e)
    {
        //  If the item selected in the listbox then delete
        int selectedIndex = this.listBoxPmap.SelectedIndex;
        if (selectedIndex != -1)
        {
            listBoxPmap.Items.RemoveAt(selectedIndex);
        }
    }

    //  Event handler for the release Button 
    private void btnRelease_Click(object sender, EventArgs e)
    {
        bool isConfigured = this.ConfigureEDrop();
        if (!isConfigured)
        {
            return;
        }
        SupportClient.EnableHardwareChannels();
        MessageBox.Show(SystemMessages.MSG_CONFIGURATION_SUCCESS);
        Close();
    }

    #endregion  

    /* Validates the entries of the window and writes them into a new
     * configuration. Informs the user and returns false if the entries
     * are not valid or the configuration could not be completed.
     */
    private bool ConfigureEDrop()
    {
        List<String> securityPortsList = new List<String>();
        List<String> securityHostNamesList = new List<String>();
        int hostPortIndex = this.HostHasInValidPortValuesIndex(out securityPortsList, out securityHostNamesList);
        if (hostPortIndex != -1)
        {
            string item = listBoxPmap.Items[hostPortIndex].ToString();
            MessageBox.Show(SystemMessages.MSG_PMAP_HOST_PORT_FORMAT_NOT_PROPER_CONFIG + item + SystemMessages.MSG_END_UBIQUITY);
            return false;
        }

        if (!checkBoxAllowWithoutSecurity.Checked && securityPortsList.Count == 0)
        {
            MessageBox.Show(SystemMessages.MSG_PORT_ATLEAST_ONE_CONFIG);
            return false;
        }

        ConfigFile _secureStorageHelper = new ConfigFile(this.path);
        _secureStorageHelper.SetHasAccessWithoutLoginCreds(this.checkBoxAllowWithoutSecurity.Checked);
        if (securityPortsList.Count > 0)
        {
            if (securityHostNamesList.Count > 0)
            {
                _secureStorageHelper.SetDefaultServerHost(securityHostNamesList[0]);
                _secureStorageHelper.SetDefaultServerPort(securityPortsList[0]);
                _secureStorageHelper.SetServerHosts(securityHostNamesList.GetRange(1, securityHostNamesList.Count() - 1).ToArray());
                _secureStorageHelper.SetServerPorts(securityPortsList.GetRange(1, securityPortsList.Count() - 1).ToArray());
            }
        }
        else
        {
            _secureStorageHelper.SetDefaultServerHost(String.Empty);
            _secureStorageHelper.SetDefaultServerPort(String.Empty);
            _secureStorageHelper.SetServerHosts(new String[0]);
            _secureStorageHelper.SetServerPorts(new String[0]);
        }

        if (String.IsNullOrEmpty(textBoxName.Text))
        {
            _secureStorageHelper.SetDefaultUserName(SystemMessages.DEFAULT_USER_NAME);
        }
        else
        {
            _secureStorageHelper.SetDefaultUserName(textBoxName.Text);
        }

        if (this.textBoxDomain.Text != String.Empty)
        {
            _secureStorageHelper.SetCredentials(new String[] { this.textBoxPassword.Text, this.textBoxDomain.Text });
        }
        else
        {
            _secureStorageHelper.SetCredentials(new String[] { this.textBoxPassword.Text });
        }
        String unprefixedPath = FilterDriverInstaller.RemovePrefix(this.path);
        String prefixedPath = FilterDriverInstaller.AddPrefix(this.path);
        bool isExpectedHashExists = _secureStorageHelper.SetExpectedHash(unprefixedPath);
        bool configuringSuccess = isExpectedHashExists;
        configuringSuccess &= _secureStorageHelper.SetDefaultDomainName(prefixedPath);
        if (!configuringSuccess)
        {
            MessageBox.Show(SystemMessages.MSG_TRUSTSTORE_NOT_CONTAIN_MSMS_CREDENTIALS);
            return false;
        }
        _secureStorageHelper.Save(this.path);
        SupportClient.Instance.ApplyProtocolFlags(8u);
        return true;
    }

    /* Every PMAP record in ListBox should be in Hostname:PortNumber format. This method validates the same.
     * Input arguments are taken by reference. If there is no invalid items in the ListBox,
     * securityPortsList and securityHostNamesList returns the valid port numbers and host names respectively.
     * Else function returns the ListBox item index which has the invalid record.
     * If there is no invalid item, it will return -1.  
     */
    private int HostHasInValidPortValuesIndex(out List<string> securityPortsList, out List<string> securityHostNamesList)
    {
        securityPortsList = new List<string>();
        securityHostNamesList = new List<string>();
        for (int i = 0; i < this.listBoxPmap.Items.Count; i++)
        {
            String data = listBoxPmap.Items[i].ToString();
            int separator = data.IndexOf(SystemMessages.COLON_SEPARATOR);
            if (separator != -1)
            {
                String hostName = data.Substring(0, separator);
                String portNumber = data.Substring(separator + 1);
                if (NetUtil.IsValidString(hostName) && NetUtil.IsValidString(portNumber))
                {
                    securityHostNamesList.Add(hostName);
                    securityPortsList.Add(portNumber);
                }
                else
                {
                    return i;
                }
            }
        }
        return -1;
    }

    // Implementation of Dispose method
    protected override void Dispose(Boolean disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void ToggleCredentialBoxes(bool status)
    {
        this.textBoxRelease.Enabled = status;
        this.textBoxSource.Enabled = status;
        this.listBoxPmap.Enabled = status;
        this.textBoxDomain.Enabled = status;
        this.textBoxPassword.Enabled = status;
        this.textBoxName.Enabled = status;
    }

    #region InitializeComponent

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrustEditorForm));
        this.checkBoxAllowWithoutSecurity = new System.Windows.Forms.CheckBox();
        this.labelUserName = new System.Windows.Forms.Label();
        this.labelPassword = new System.Windows.Forms.Label();
        this.labelDomain = new System.Windows.Forms.Label();
        this.labelMAP = new System.Windows.Forms.Label();
        this.labelTARGET = new System.Windows.Forms.Label();
        this.textBoxDomain = new System.Windows.Forms.TextBox();
        this.textBoxPassword = new System.Windows.Forms.TextBox();
        this.textBoxName = new System.Windows.Forms.TextBox();
        this.listBoxPmap = new System.Windows.Forms.ListBox();
        this.textBoxRelease = new System.Windows.Forms.TextBox();
        this.textBoxSource = new System.Windows.Forms.TextBox();
        this.labelModuleInfo = new System.Windows.Forms.Label();
        this.btnAdd = new System.Windows.Forms.Button();
        this.btndelete = new System.Windows.Forms.Button();
        this.btnRelease = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // checkBoxAllowWithoutSecurity
        // 
        this.checkBoxAllowWithoutSecurity.Location = new System.Drawing.Point(13, 62);
        this.checkBoxAllowWithoutSecurity.Name = "checkBoxAllowWithoutSecurity";
        this.checkBoxAllowWithoutSecurity.Size = new System.Drawing.Size(296, 20);
        this.checkBoxAllowWithoutSecurity.TabIndex = 10;
        this.checkBoxAllowWithoutSecurity.Text = SystemMessages.ALLOW_WITHOUT_CREDENTIALS;
        this.checkBoxAllowWithoutSecurity.CheckStateChanged += new System.EventHandler(this.checkBoxAllowWithoutSecurity_CheckStateChanged);
        // 
        // labelUserName
        // 
        this.labelUserName.Location = new System.Drawing.Point(13, 182);
        this.labelUserName.Name = "labelUserName";
        this.labelUserName.Size = new System.Drawing.Size(98, 18);
        this.labelUserName.Text = SystemMessages.USER_NAME;
        // 
        // labelPassword
        // 
        this.labelPassword.Location = new System.Drawing.Point(13, 232);
        this.labelPassword.Name = "labelPassword";
        this.labelPassword.Size = new System.Drawing.Size(98, 18);
        this.labelPassword.Text = SystemMessages.PASSWORD;
        // 
        // labelDomain
        // 
        this.labelDomain.Location = new System.Drawing.Point(123, 232);
        this.labelDomain.Name = "labelDomain";
        this.labelDomain.Size = new System.Drawing.Size(122, 18);
        this.labelDomain.Text = SystemMessages.DOMAIN_NAME;
        // 
        // labelMAP
        // 
        this.labelMAP.Location = new System.Drawing.Point(125, 88);
        this.labelMAP.Name = "labelMAP";
        this.labelMAP.Size = new System.Drawing.Size(98, 18);
        this.labelMAP.Text = SystemMessages.HOST_PORT;
        // 
        // labelTARGET
        // 
        this.labelTARGET.Location = new System.Drawing.Point(14, 88);
        this.labelTARGET.Name = "labelTARGET";
        this.labelTARGET.Size = new System.Drawing.Size(98, 18);
        this.labelTARGET.Text = SystemMessages.HOST_NAME;
        // 
        // textBoxDomain
        // 
        this.textBoxDomain.Location = new System.Drawing.Point(124, 251);
        this.textBoxDomain.Name = "textBoxDomain";
        this.textBoxDomain.Size = new System.Drawing.Size(100, 23);
        this.textBoxDomain.TabIndex = 6;
        // 
        // textBoxPassword
        // 
        this.textBoxPassword.Location = new System.Drawing.Point(14, 251);
        this.textBoxPassword.Name = "textBoxPassword";
        this.textBoxPassword.Size = new System.Drawing.Size(100, 23);
        this.textBoxPassword.TabIndex = 5;
        // 
        // textBoxName
        // 
        this.textBoxName.Location = new System.Drawing.Point(14, 201);
        this.textBoxName.Name = "textBoxName";
        this.textBoxName.Size = new System.Drawing.Size(100, 23);
        this.textBoxName.TabIndex = 4;
        // 
        // listBoxPmap
        // 
        this.listBoxPmap.Location = new System.Drawing.Point(14, 138);
        this.listBoxPmap.Name = "listBoxPmap";
        this.listBoxPmap.Size = new System.Drawing.Size(210, 34);
        this.listBoxPmap.TabIndex = 3;
        // 
        // textBoxRelease
        // 
        this.textBoxRelease.Location = new System.Drawing.Point(124, 107);
        this.textBoxRelease.Name = "textBoxRelease";
        this.textBoxRelease.Size = new System.Drawing.Size(100, 23);
        this.textBoxRelease.TabIndex = 2;
        // 
        // textBoxSource
        // 
        this.textBoxSource.Location = new System.Drawing.Point(14, 107);
        this.textBoxSource.Name = "textBoxSource";
        this.textBoxSource.Size = new System.Drawing.Size(100, 23);
        this.textBoxSource.TabIndex = 1;
        // 
        // labelModuleInfo
        // 
        this.labelModuleInfo.Location = new System.Drawing.Point(13, 13);
        this.labelModuleInfo.Name = "labelModuleInfo";
        this.labelModuleInfo.Size = new System.Drawing.Size(302, 36);
        this.labelModuleInfo.Text = SystemMessages.CONFIG_FILE_PATH_DEFAULT;
        // 
        // btnAdd
        // 
        this.btnAdd.Location = new System.Drawing.Point(240, 107);
        this.btnAdd.Name = "btnAdd";
        this.btnAdd.Size = new System.Drawing.Size(72, 23);
        this.btnAdd.TabIndex = 20;
        this.btnAdd.Text = UIStrings.BUTTON_TEXT_ADD;
        this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
        // 
        // btndelete
        // 
        this.btndelete.Location = new System.Drawing.Point(240, 144);
        this.btndelete.Name = "btndelete";
        this.btndelete.Size = new System.Drawing.Size(72, 23);
        this.btndelete.TabIndex = 21;
        this.btndelete.Text = UIStrings.BUTTON_TEXT_DELETE;
        this.btndelete.Click += new System.EventHandler(this.btnDelete_Click);
        // 
        // btnRelease
        // 
        this.btnRelease.Location = new System.Drawing.Point(240, 251);
        this.btnRelease.Name = "btnRelease";
        this.btnRelease.Size = new System.Drawing.Size(72, 23);
        this.btnRelease.TabIndex = 22;
        this.btnRelease.Text = UIStrings.BUTTON_TEXT_CONFIG;
        this.btnRelease.Click += new System.EventHandler(this.btnRelease_Click);
        // 
        // TrustEditorForm
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        this.AutoScroll = true;
        this.ClientSize = new System.Drawing.Size(Width_Window, Height_Window);
        this.Controls.Add(this.btnRelease);
        this.Controls.Add(this.btndelete);
        this.Controls.Add(this.btnAdd);
        this.Controls.Add(this.checkBoxAllowWithoutSecurity);
        this.Controls.Add(this.labelUserName);
        this.Controls.Add(this.labelPassword);
        this.Controls.Add(this.labelDomain);
        this.Controls.Add(this.labelMAP);
        this.Controls.Add(this.labelTARGET);
        this.Controls.Add(this.textBoxDomain);
        this.Controls.Add(this.textBoxPassword);
        this.Controls.Add(this.textBoxName);
        this.Controls.Add(this.listBoxPmap);
        this.Controls.Add(this.textBoxRelease);
        this.Controls.Add(this.textBoxSource);
        this.Controls.Add(this.labelModuleInfo);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ManageEDrop_WindowsForm";
        this.Text = UIStrings.MANAGE_SECURITY_TITLE;
        this.ResumeLayout(false);

    }

    #endregion

}
