/*
 * A modal form with a single text box. On OK it stores the text in upper case under the
 * "CommDialog" setting, saves the store and closes with DialogResult.OK. Cancel closes without
 * writing anything. The constructor builds the controls and then replaces the designer's icon with
 * one from the localization resources.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


sealed class ServerNameDialog : System.Windows.Forms.Form
{
    public ServerNameDialog()
    {
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();

        // Must run after InitializeComponent so the resource icon overrides the one the designer
        // assigns.
        ResetDialogResources();
    }

    private void bOK_Click(object sender, System.EventArgs e)
    {
        // The input is upper-cased before storing, so "com1" is stored as "COM1".
        string nav = tbNavPort.Text.ToUpper();
        SettingsStore.GetInstance().SetStringSetting( "CommDialog", nav );
        // Saved straight away so the value is written before the dialog closes.
        SettingsStore.GetInstance().Save();
        this.DialogResult = DialogResult.OK;
        this.Close();        
    }

    private void bCancel_Click(object sender, System.EventArgs e)
    {
        this.DialogResult = DialogResult.Cancel;
        this.Close();
    }

    private void ResetDialogResources()
    {
        Icon = LocalizationResources.AppResources.UbiquityIconCE;
    }

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// Contained components are released only on an explicit dispose, not during finalization.
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify 
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ServerNameDialog ) );
        this.bOK = new System.Windows.Forms.Button();
        this.bCancel = new System.Windows.Forms.Button();
        this.tbNavPort = new System.Windows.Forms.TextBox();
        this.lbNavPort = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // bOK
        // 
        this.bOK.Location = new System.Drawing.Point( 84, 121 );
        this.bOK.Name = "bOK";
        this.bOK.Size = new System.Drawing.Size( 102, 28 );
        this.bOK.TabIndex = 0;
        this.bOK.Text = "&OK";
        this.bOK.Click += new System.EventHandler( this.bOK_Click );
        // 
        // bCancel
        // 
        this.bCancel.Location = new System.Drawing.Point( 192, 121 );
        this.bCancel.Name = "bCancel";
        this.bCancel.Size = new System.Drawing.Size( 102, 28 );
        this.bCancel.TabIndex = 1;
        this.bCancel.Text = "Cancel";
        this.bCancel.Click += new System.EventHandler( this.bCancel_Click );
        // 
        // tbNavPort
        // 
        this.tbNavPort.Location = new System.Drawing.Point( 13, 68 );
        this.tbNavPort.Name = "tbNavPort";
        this.tbNavPort.Size = new System.Drawing.Size( 356, 23 );
        this.tbNavPort.TabIndex = 2;
        // 
        // lbNavPort
        // 
        this.lbNavPort.Location = new System.Drawing.Point( 10, 11 );
        this.lbNavPort.Name = "lbNavPort";
        this.lbNavPort.Size = new System.Drawing.Size( 359, 32 );
        this.lbNavPort.Text = "Calrilin Navigation is listening for client connections on port:";
        // 
        // ServerNameDialog
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.ClientSize = new System.Drawing.Size( 381, 178 );
        this.ControlBox = false;
        this.Controls.Add( this.lbNavPort );
        this.Controls.Add( this.tbNavPort );
        this.Controls.Add( this.bCancel );
        this.Controls.Add( this.bOK );
        this.Icon = ( (System.Drawing.Icon) ( resources.GetObject( "$Icon.Icon" ) ) );
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "CommDialog";
        this.Text = "Calrilin Services For CE: Navigation Port";
        this.ResumeLayout( false );
    }

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button bOK;
    private System.Windows.Forms.Button bCancel;
    private System.Windows.Forms.TextBox tbNavPort;
    private System.Windows.Forms.Label lbNavPort;
	#endregion
}
