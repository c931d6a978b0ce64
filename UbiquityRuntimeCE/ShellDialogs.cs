using System;
using System.Drawing;
using System.Windows.Forms;

// The choice of the update prompt: whether "don't show again" was set.
public sealed class FlagChangedArgs : EventArgs
{
    private readonly bool flag;

    public FlagChangedArgs(bool flag)
    {
        this.flag = flag;
    }

    public bool GetFlag()
    {
        return flag;
    }
}

// The three texts of an assistance request: organization, department and location.
internal sealed class MessageEventArgs : EventArgs
{
    private readonly string organization;
    private readonly string department;
    private readonly string location;

    public MessageEventArgs(string organization, string department, string location)
    {
        this.organization = organization;
        this.department = department;
        this.location = location;
    }

    public string GetOrganization() { return organization; }
    public string GetDepartment() { return department; }
    public string GetLocation() { return location; }
}

// Asks for the organization, department and location of an assistance request; OK hands them on.
internal sealed class AssistanceDialog : Form
{
    private readonly EventHandler<MessageEventArgs> accepted;
    internal readonly TextBox organizationBox = new TextBox();
    internal readonly TextBox departmentBox = new TextBox();
    internal readonly TextBox locationBox = new TextBox();
    internal readonly Button okButton = new Button();
    private readonly Button cancelButton = new Button();

    public AssistanceDialog(EventHandler<MessageEventArgs> accepted)
    {
        this.accepted = accepted;
        Text = "Request assistance";
        Icon = LocalizationResources.AppResources.UbiquityIconCE;
        ClientSize = new Size(300, 170);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        string[] labels = { "Organization", "Department", "Location" };
        TextBox[] boxes = { organizationBox, departmentBox, locationBox };
        for (int i = 0; i < 3; i++)
        {
            Label label = new Label();
            label.Text = labels[i];
            label.SetBounds(10, 14 + i * 32, 90, 20);
            boxes[i].SetBounds(105, 10 + i * 32, 185, 20);
            Controls.Add(label);
            Controls.Add(boxes[i]);
        }
        okButton.Text = "OK";
        okButton.SetBounds(130, 130, 75, 26);
        okButton.DialogResult = DialogResult.OK;
        okButton.Click += OnOk;
        cancelButton.Text = "Cancel";
        cancelButton.SetBounds(215, 130, 75, 26);
        cancelButton.DialogResult = DialogResult.Cancel;
        Controls.Add(okButton);
        Controls.Add(cancelButton);
        AcceptButton = okButton;
        CancelButton = cancelButton;
    }

    // All three texts are needed.
    internal void OnOk(object sender, EventArgs e)
    {
        if (organizationBox.Text.Trim().Length == 0 || departmentBox.Text.Trim().Length == 0 || locationBox.Text.Trim().Length == 0)
        {
            DialogResult = DialogResult.None;
            return;
        }
        accepted(this, new MessageEventArgs(organizationBox.Text.Trim(), departmentBox.Text.Trim(), locationBox.Text.Trim()));
        DialogResult = DialogResult.OK;
    }
}
