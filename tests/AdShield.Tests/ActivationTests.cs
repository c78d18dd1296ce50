/*
 * Tests the license flow against a Python license server shared through the class fixture. The
 * constructor points XDG_CONFIG_HOME at a fresh temporary folder and ADSHIELD_LICENSE_URL at the
 * server, so LocalLicenseStore and LicenseClient read both from the environment. xUnit builds a
 * new instance for each test, so every test gets its own empty folder, and Dispose deletes it.
 * These variables are process-wide, so a test that changes the URL leaves it changed until the
 * next constructor resets it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace AdShield.Tests;

/// <summary>
/// The start-up check and the activation through LicenseClient, LocalLicenseStore and
/// DeviceFingerprint, against the refusing stand-in. The saved phone goes to a temporary
/// XDG_CONFIG_HOME, never to the user's own config folder.
/// </summary>
public sealed class ActivationTests : IClassFixture<LicenseServiceStub>, IDisposable
{
    private const string Phone = "05550000000";
    private readonly LicenseServiceStub _service;
    /// <summary>
    /// The folder is created per instance, so no test can see another test's saved file.
    /// </summary>
    private readonly string _config = Directory.CreateTempSubdirectory("adshield-tests").FullName;

    public ActivationTests(LicenseServiceStub service)
    {
        _service = service;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        Environment.SetEnvironmentVariable("ADSHIELD_LICENSE_URL", service.BaseUrl);
    }

    /// <summary>
    /// The delete is recursive because SavePhone leaves an AdShield folder and license.json behind.
    /// </summary>
    public void Dispose() => Directory.Delete(_config, recursive: true);

    [Fact]
    public async Task SavedPhoneIsReadBackAndCheckedSilently()
    {
        var store = new LocalLicenseStore();
        store.SavePhone(Phone);
        Assert.True(File.Exists(Path.Combine(_config, "AdShield", "license.json")));

        string? saved = store.TryReadPhone();
        Assert.Equal(Phone, saved);

        // The server refuses every license check, so Active stays false even with a correctly
        // stored phone.
        var check = await new LicenseClient().CheckLicenseAsync(saved!, DeviceFingerprint.GetDeviceHash());
        Assert.False(check.Active);
    }

    [Fact]
    public void TryReadPhoneGivesNullForMissingBrokenOrPhonelessFile()
    {
        var store = new LocalLicenseStore();
        // The store returns null, not an exception, when no file exists yet.
        Assert.Null(store.TryReadPhone());

        string file = Path.Combine(_config, "AdShield", "license.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        // Unparseable content also gives null.
        File.WriteAllText(file, "not json");
        Assert.Null(store.TryReadPhone());
        // Valid JSON without the key the store expects still gives null.
        File.WriteAllText(file, "{\"number\":\"05550000000\"}");
        Assert.Null(store.TryReadPhone());
    }

    [Fact]
    public void DeviceHashIsStableLowercaseHex()
    {
        string hash = DeviceFingerprint.GetDeviceHash();
        // Sixty-four lowercase hex characters encode a 256-bit digest, and the second call checks
        // that it stays the same on one machine.
        Assert.Matches(new Regex("^[0-9a-f]{64}$"), hash);
        Assert.Equal(hash, DeviceFingerprint.GetDeviceHash());
    }

    [Fact]
    public async Task ActivationIsAcceptedButTheLicenceStaysRefused()
    {
        var client = new LicenseClient();
        string deviceHash = DeviceFingerprint.GetDeviceHash();

        var init = await client.InitActivationAsync(Phone, deviceHash);
        Assert.True(init.Ok);

        var check = await client.CheckLicenseAsync(Phone, deviceHash);
        Assert.False(check.Active);
        Assert.Equal("Bu cihaz için aktif lisans bulunamadı.", check.Error);
    }

    [Fact]
    public async Task ServiceFailuresComeBackAsErrors()
    {
        var client = new LicenseClient();
        string deviceHash = DeviceFingerprint.GetDeviceHash();

        // The server rejects an empty phone, and the client passes the server's message through in
        // Error.
        var refused = await client.InitActivationAsync("", deviceHash);
        Assert.False(refused.Ok);
        Assert.Equal("Telefon numarası ve cihaz bilgisi gerekli.", refused.Error);

        // Nothing listens on a port that FreePort has just released, so the request fails. Only
        // the prefix is checked because the message may carry extra detail.
        Environment.SetEnvironmentVariable("ADSHIELD_LICENSE_URL", $"http://127.0.0.1:{LicenseServiceStub.FreePort()}/adshield");
        var offline = await client.CheckLicenseAsync(Phone, deviceHash);
        Assert.False(offline.Active);
        Assert.StartsWith("Sunucuya bağlanılamadı", offline.Error);

        // This path returns a reply the client cannot parse.
        Environment.SetEnvironmentVariable("ADSHIELD_LICENSE_URL", _service.BaseUrl + "/missing");
        var badReply = await client.InitActivationAsync(Phone, deviceHash);
        Assert.False(badReply.Ok);
        Assert.Equal("Sunucudan geçersiz yanıt alındı.", badReply.Error);
    }
}
