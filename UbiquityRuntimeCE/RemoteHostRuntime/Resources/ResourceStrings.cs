using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RemoteHostRuntime.Resources
{
    // Names of the trust store: its registry value, the security file and the format its files start with.
    internal static class UbiCoreStrings
    {
        public const string IN_SECURITY_FILE = "Path";
        public const string MSMS_SECURITY_FILE_NAME = "Security.conf";
        public const string CONFIG_FILE_EXTN = "*.conf";
        public const string TRUST_STORE_FORMAT = "#UbiquityTrustStore";
    }

    // Texts of the security configuration window.
    internal static class SystemMessages
    {
        public const string MANAGE_SECURITY_TITLE = "Security (";
        public const string MSG_END_UBIQUITY = ")";
        public const string CONFIG_FILE_PATH = "Configuration: ";
        public const string CONFIG_FILE_PATH_DEFAULT = "Configuration";
        public const string UBI_CONFIG_EXTN = ".conf";
        public const string COLON_SEPARATOR = ":";
        public const string ALLOW_WITHOUT_CREDENTIALS = "Allow access without credentials";
        public const string DEFAULT_USER_NAME = "anonymous";
        public const string DOMAIN_NAME = "Domain";
        public const string HOST_NAME = "Host";
        public const string HOST_PORT = "Port";
        public const string USER_NAME = "User name";
        public const string PASSWORD = "Password";
        public const string MSG_CONFIGURATION_SUCCESS = "The security configuration was saved.";
        public const string MSG_PMAP_HOST_PORT_EMPTY_CONFIG = "Enter a host and a port.";
        public const string MSG_PMAP_HOST_PORT_FORMAT_NOT_PROPER_CONFIG = "Not in host:port form (";
        public const string MSG_PORT_ATLEAST_ONE_CONFIG = "Enter at least one host and port.";
        public const string MSG_TRUSTSTORE_NOT_CONTAIN_MSMS_CREDENTIALS = "The trust store holds no security file.";
    }

    internal static class UIStrings
    {
        public const string BUTTON_TEXT_ADD = "Add";
        public const string BUTTON_TEXT_DELETE = "Delete";
        public const string BUTTON_TEXT_CONFIG = "OK";
        public const string MANAGE_SECURITY_TITLE = "Security";
    }
}

internal static class UbiquityStrings
{
    public const string STR_404_UpdateAvailable = "An update is available. Install it now?";
}

// A security configuration file of the trust store: the format line, then "name=value" lines; the
// certificates (PEM blocks) that the file holds are kept as they are.
internal sealed class ConfigFile
{
    private readonly string path;
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();
    private readonly StringBuilder certificates = new StringBuilder();

    public ConfigFile() : this(null)
    {
    }

    public ConfigFile(string path)
    {
        this.path = path;
        if (path == null || !File.Exists(path))
        {
            return;
        }
        bool inCertificate = false;
        foreach (string line in File.ReadAllLines(path))
        {
            if (line.StartsWith("-----BEGIN")) inCertificate = true;
            if (inCertificate)
            {
                certificates.AppendLine(line);
                if (line.StartsWith("-----END")) inCertificate = false;
                continue;
            }
            int separator = line.IndexOf('=');
            if (!line.StartsWith("#") && separator > 0)
            {
                values[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
        }
    }

    private string Get(string name) { string value; return values.TryGetValue(name, out value) ? value : string.Empty; }
    private static string[] Split(string value) { return value.Length == 0 ? new string[0] : value.Split(','); }

    public bool HasAccessWithoutLoginCreds() { return Get("AllowWithoutLogin") == "1"; }
    public void SetHasAccessWithoutLoginCreds(bool value) { values["AllowWithoutLogin"] = value ? "1" : "0"; }
    public string GetDefaultServerHost() { return Get("DefaultHost"); }
    public void SetDefaultServerHost(string value) { values["DefaultHost"] = value; }
    public string GetDefaultServerPort() { return Get("DefaultPort"); }
    public void SetDefaultServerPort(string value) { values["DefaultPort"] = value; }
    public string[] GetServerHosts() { return Split(Get("Hosts")); }
    public void SetServerHosts(string[] value) { values["Hosts"] = string.Join(",", value); }
    public string[] GetServerPorts() { return Split(Get("Ports")); }
    public void SetServerPorts(string[] value) { values["Ports"] = string.Join(",", value); }
    public string GetDefaultUserName() { return Get("UserName"); }
    public void SetDefaultUserName(string value) { values["UserName"] = value; }

    public string[] GetCredentials()
    {
        List<string> credentials = new List<string>();
        for (int i = 0; values.ContainsKey("Credential" + i); i++) credentials.Add(values["Credential" + i]);
        return credentials.ToArray();
    }

    public void SetCredentials(string[] credentials)
    {
        for (int i = 0; values.Remove("Credential" + i); i++) { }
        for (int i = 0; i < credentials.Length; i++) values["Credential" + i] = credentials[i];
    }

    // Keeps the hash of the trust store's security file; false when there is none.
    public bool SetExpectedHash(string file)
    {
        if (!File.Exists(file))
        {
            return false;
        }
        using (SHA1 sha = SHA1.Create())
        {
            values["ExpectedHash"] = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(file))).Replace("-", string.Empty);
        }
        return true;
    }

    public bool SetDefaultDomainName(string value)
    {
        values["Domain"] = value;
        return !string.IsNullOrEmpty(value);
    }

    public void Save(string target)
    {
        StringBuilder text = new StringBuilder();
        text.AppendLine(RemoteHostRuntime.Resources.UbiCoreStrings.TRUST_STORE_FORMAT);
        foreach (KeyValuePair<string, string> pair in values) text.AppendLine(pair.Key + "=" + pair.Value);
        text.Append(certificates);
        File.WriteAllText(target, text.ToString());
    }

    public void Rename(string target)
    {
        File.Move(path, target);
    }
}
