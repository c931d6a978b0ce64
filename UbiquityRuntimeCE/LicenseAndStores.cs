using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

// The licence type the server last gave this device, kept bound to its hardware id.
internal sealed class LicenseStore
{
    private static readonly LicenseStore instance = new LicenseStore();
    public static LicenseStore Instance() { return instance; }

    private static string FilePath
    {
        get { return Path.Combine(SettingsStore.GetInstance().GetDataDirectory(), "license.dat"); }
    }

    private static string Seal(LicenseType role, byte[] hwid)
    {
        using (HMACSHA256 hmac = new HMACSHA256(hwid))
        {
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(((int)role).ToString())));
        }
    }

    // Undefined when there is no record, or it was made for other hardware or altered.
    public LicenseType Load(byte[] hwid)
    {
        try
        {
            string[] lines = File.ReadAllLines(FilePath);
            LicenseType role = (LicenseType)int.Parse(lines[0]);
            return hwid != null && lines.Length > 1 && lines[1] == Seal(role, hwid) ? role : LicenseType.Undefined;
        }
        catch (Exception)
        {
            return LicenseType.Undefined;
        }
    }

    public void Save(LicenseType role, byte[] hwid)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllLines(FilePath, new string[] { ((int)role).ToString(), Seal(role, hwid) });
    }
}

// Checks the device's licence: the type that the licence code of the hardware or the stored record gives.
internal sealed class LicenseChecker
{
    private readonly SupportClient client;
    private readonly Guard guard;

    public LicenseChecker(SupportClient client, Guard guard)
    {
        this.client = client;
        this.guard = guard;
    }

    public void Run()
    {
        LicenseType type = client.GatewayKind == LicenseCode.None || client.GatewayKind == LicenseCode.Unknown
            ? LicenseStore.Instance().Load(client.HWID)
            : RecordSerializer.MapLicenseCode(client.GatewayKind);
        if (type != client.LicenseType)
        {
            Logger.LogWarning("Licence " + client.LicenseType + " not confirmed, " + type + " applies");
            client.LicenseType = type;
        }
        guard.ValidateAndActivate();
    }
}

// The server's blob of this device (its registration), with the pending and migrating versions that a
// registration or migration brings until the server accepts them.
internal sealed class LocalStore
{
    private static readonly LocalStore instance = new LocalStore();
    public static LocalStore Instance() { return instance; }

    private static string FileOf(PendingState state)
    {
        string name = state == PendingState.Pending ? "blob.pending" : state == PendingState.Migrating ? "blob.migrating" : "blob.dat";
        return Path.Combine(SettingsStore.GetInstance().GetDataDirectory(), name);
    }

    // The newest version: migrating, then pending, then the accepted one.
    public byte[] ReadData(out PendingState state)
    {
        foreach (PendingState candidate in new PendingState[] { PendingState.Migrating, PendingState.Pending, PendingState.None })
        {
            if (File.Exists(FileOf(candidate)))
            {
                state = candidate;
                return File.ReadAllBytes(FileOf(candidate));
            }
        }
        state = PendingState.None;
        return null;
    }

    public void WriteData(byte[] data)
    {
        Directory.CreateDirectory(SettingsStore.GetInstance().GetDataDirectory());
        File.WriteAllBytes(FileOf(PendingState.None), data);
    }

    public bool HasStoredData()
    {
        PendingState state;
        return ReadData(out state) != null;
    }

    public void DeleteData()
    {
        foreach (PendingState state in new PendingState[] { PendingState.Migrating, PendingState.Pending, PendingState.None })
        {
            File.Delete(FileOf(state));
        }
    }

    public void RemoveVersion(PendingState state)
    {
        File.Delete(FileOf(state));
    }

    // The accepted pending or migrating version becomes the device's blob.
    public void ApplyPending(PendingState state)
    {
        if (state != PendingState.None && File.Exists(FileOf(state)))
        {
            File.Copy(FileOf(state), FileOf(PendingState.None), true);
            File.Delete(FileOf(state));
        }
    }
}

// The licence serials of the device waiting to be registered with the server, one a line.
internal sealed class PlatformSettings
{
    private readonly List<string> entries = new List<string>();

    public static string FilePath
    {
        get { return Path.Combine(SettingsStore.GetInstance().GetDataDirectory(), "licenses.txt"); }
    }

    public void Load()
    {
        entries.Clear();
        if (File.Exists(FilePath))
        {
            foreach (string line in File.ReadAllLines(FilePath))
            {
                if (line.Trim().Length != 0) entries.Add(line.Trim());
            }
        }
    }

    public List<string> GetEntries() { return entries; }

    public void DeleteFile()
    {
        File.Delete(FilePath);
    }
}
