using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The dialogs that the main window opens, with what each leaves behind for the code that reads it.
[Collection("program")]
public class DialogTests
{
    private static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    private static void Call(object owner, string name)
    {
        owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { owner, EventArgs.Empty });
    }

    [Fact]
    public void PortAndRangeDialogsStoreWhatTheirReadersUse()
    {
        using (ServerNameDialog dialog = new ServerNameDialog())
        {
            Field<TextBox>(dialog, "tbNavPort").Text = "7";
            Call(dialog, "bOK_Click");
            Assert.Equal(DialogResult.OK, dialog.DialogResult);
        }
        // the port is the notify port of the services a supervisor starts
        Assert.Equal(7, SettingsStore.GetInstance().GetIntSetting(LocalizationResources.AppResources.NotifyPortRegKey, 2));

        using (RouteEditorForm editor = new RouteEditorForm())
        {
            Assert.Empty(editor.GetRanges());
            editor.SetRanges(new List<SettingsManager.SettingEntry> { new SettingsManager.SettingEntry("10.77.1.10", "10.77.1.20", "255.255.255.0") });
            SettingsManager.GetInstance().SaveEntries(editor.GetRanges());
        }
        IPAddress gateway = IPAddress.Parse("10.77.1.1");
        Assert.True(AddressFilter.Instance().HasConflict(IPAddress.Parse("10.77.1.15"), "255.255.255.0", gateway));
        Assert.False(AddressFilter.Instance().HasConflict(IPAddress.Parse("10.77.1.30"), "255.255.255.0", gateway));
        SettingsManager.GetInstance().SaveEntries(new List<SettingsManager.SettingEntry>());
    }

    [Fact]
    public void TrustEditorSavesTheStoreAndKeepsItsCertificate()
    {
        string store = Path.Combine(Path.GetTempPath(), "ubiquity-trust-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(store);
        string file = Path.Combine(store, "Security.conf");
        string certificate = TransportTests.MakeCertificate("trust")[0];
        File.WriteAllText(file, "#UbiquityTrustStore\nDefaultHost=old\nDefaultPort=1\n" + certificate);
        using (TrustEditorForm editor = new TrustEditorForm(file, store))
        {
            Field<ListBox>(editor, "listBoxPmap").Items.Clear(); // the user deletes every host
            Field<CheckBox>(editor, "checkBoxAllowWithoutSecurity").Checked = true;
            Field<TextBox>(editor, "textBoxName").Text = "technician";
            Assert.True((bool)typeof(TrustEditorForm).GetMethod("ConfigureEDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null));
        }
        ConfigFile saved = new ConfigFile(file);
        Assert.Equal("technician", saved.GetDefaultUserName());
        Assert.True(saved.HasAccessWithoutLoginCreds());
        Assert.Empty(saved.GetDefaultServerHost());
        Assert.Contains(certificate.Trim(), File.ReadAllText(file));
    }

    [Fact]
    public void UpdatePromptOkAnswersWithItsFlag()
    {
        bool? answered = null;
        using (ConfirmDialog dialog = new ConfirmDialog(true, (sender, e) => answered = e.GetFlag()))
        {
            Button ok = Field<Button>(dialog, "_buttonOK");
            Assert.Equal(DialogResult.OK, ok.DialogResult);
            Assert.Equal("OK", ok.Text);
            Call(dialog, "OnCloseClicked");
        }
        Assert.True(answered);
    }
}
