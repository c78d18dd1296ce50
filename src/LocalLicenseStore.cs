/*
 * Persists the activated phone number as {"phone": ...} in license.json under the user's roaming
 * AppData AdShield folder. SavePhone overwrites the file and lets IO errors propagate.
 * TryReadPhone returns null when the file is missing, is invalid JSON or lacks the property.
 */
using System;
using System.IO;
using System.Text.Json;

namespace AdShield
{
    public class LocalLicenseStore
    {
        private static string Dir => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "AdShield");

        private static string FilePath => Path.Combine(Dir, "license.json");

        public void SavePhone(string phone)
        {
            // Creates the folder if absent and does nothing when it already exists, so the write
            // that follows has a target.
            Directory.CreateDirectory(Dir);
            var obj = new { phone = phone };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(obj));
        }

        public string TryReadPhone()
        {
            try
            {
                if (!File.Exists(FilePath)) return null;
                var txt = File.ReadAllText(FilePath);
                using var doc = JsonDocument.Parse(txt);
                return doc.RootElement.GetProperty("phone").GetString();
            }
            catch
            {
                return null;
            }
        }
    }
}
