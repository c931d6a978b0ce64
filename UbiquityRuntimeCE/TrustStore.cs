using System;
using System.Text;
using System.IO;
using RemoteHostRuntime.Resources;

/* This class is used for abstracting the Repository related 
 * stuff. At present it supports only Security Repository.
 */
internal sealed class TrustStore
{
    private bool customRepositoryExists;
    private string securityFileContent;
    static private object lockForCustomRepository = new object();
    static private TrustStore customRepository = null;

    /* Returns the single instance of the trust store,
     * creating it on first use.
     */
    public static TrustStore GetInstance()
    {
        if (customRepository == null)
        {
            lock (lockForCustomRepository)
            {
                if (customRepository == null)
                {
                    customRepository = new TrustStore();
                }
            }
        }
        return customRepository;
    }

    // Returns the location of the Security Folder.
    public string GetStorePath()
    {
        return (string)Microsoft.Win32.Registry.GetValue(LocalizationResources.AppResources.TrustStoreRegistryKey,
            UbiCoreStrings.IN_SECURITY_FILE, null);
    }

    // Ensures the security repporsitory has been initialized 
    public void EnsureLoaded()
    {
        if (!customRepositoryExists)
        {
            LoadStore();
        }
    }

    // Returns the collected content of the security files.
    public string GetStoreText()
    {
        return this.securityFileContent;
    }

    // Sets the Security File Content
    private void SetSecurityFileContent(string SecurityFilesContent)
    {
        securityFileContent = SecurityFilesContent;
    }

    // Moves the given file into the trust store and reloads the store
    public void ImportFile(string EDropPath)
    {
        string serverSecureFileLocationPath = Path.Combine(GetStorePath(), UbiCoreStrings.MSMS_SECURITY_FILE_NAME);
        if (File.Exists(EDropPath))
        {
            try
            {
                //File should not be empty to move it
                if (new System.IO.FileInfo(EDropPath).Length == 0)
                {
                    File.Delete(EDropPath);
                    return;
                }
                if (!Directory.Exists(GetStorePath()))
                    Directory.CreateDirectory(GetStorePath());

                //File empty criteria satisfied just move to the ubi repository
                File.Delete(serverSecureFileLocationPath);
                File.Move(EDropPath, serverSecureFileLocationPath);
                LoadStore();
            }
            catch (Exception ex)
            {
                Logger.LogError("[Failed to Move the Security.conf from E:DROP to Trust Store].Reason =" + ex.Message);
            }
        }
    }

    /* Collects the content of all configuration files in the
     * Security dir that are in the trust store format and
     * hands it on as the secure settings.
     */
    public void LoadStore()
    {
        StringBuilder securityFiles = new StringBuilder();
        if (Directory.Exists(GetStorePath()))
        {
            string[] files = Directory.GetFiles(GetStorePath(), UbiCoreStrings.CONFIG_FILE_EXTN);
            foreach (string file in files)
            {
                //keep only files in the trust store format
                string content = FileReadToString(file);
                if (content.StartsWith(UbiCoreStrings.TRUST_STORE_FORMAT))
                {
                    securityFiles.Append(content);
                    securityFiles.Append('\n');
                }
            }
            SetSecurityFileContent(securityFiles.ToString());
            if (!string.IsNullOrEmpty(GetStoreText()) && TlsSocketStream.SetTargetHost(GetStoreText()) != CertificateErrorCode.OK)
            {
                Logger.LogError("[Failed to load the Trust Store]");
                return;
            }
        }
        customRepositoryExists = true;
    }

    //Using StreamReader for reading purpose
    private string FileReadToString(string file)
    {
        string streamContent;

        //read all contents of the file and return the same
        using (StreamReader sr = new StreamReader(file))
        {
            streamContent = sr.ReadToEnd();
        }
        return streamContent;
    }
}
