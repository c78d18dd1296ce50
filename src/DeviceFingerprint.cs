/*
 * Derives a stable machine identifier. It hashes the Windows MachineGuid, the machine name and a
 * fixed suffix with SHA-256, giving 64 lowercase hex characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace AdShield;

public static class DeviceFingerprint
{
    public static string GetDeviceHash()
    {
        string guid = ReadMachineGuid();
        string raw = guid + "|" + Environment.MachineName + "|AdShield_v1";

        using SHA256 sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    private static string ReadMachineGuid()
    {
        try
        {
            // The 64-bit view makes a 32-bit process read the same MachineGuid as a 64-bit one.
            using var baseKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var k = baseKey64.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            var val = k?.GetValue("MachineGuid");
            return val?.ToString() ?? "";
        }
        catch
        {
            // With an empty GUID the hash still computes but depends only on the machine name.
            return "";
        }
    }
}
