/*
 * Saves a small progress snapshot taken from the hero to an encrypted JSON file under local
 * application data, and reads it back. Save copies values into SaveData, serializes its public
 * fields, encrypts the text, makes sure the folder exists and writes the bytes. LoadData reads the
 * same path from getSavePath, decrypts and deserializes. It returns null when the file is missing
 * or any step throws.
 */
using System;
using System.Text.Json;
using System.IO;
using Core;
using Effects2;

namespace EvvaBex.SaveLoad
{
    class SaveData
    {
        public int WaveReached;
        public int Gold;
        public DateTime Timestamp;
        public int playerLevel;
        public int skillTreePoints;
    }

    class SaveGame
    {
        public static void Save(int _currentLevel, Effects2.Hero player)
        {
            // playerLevel is filled from the hero's Score, and skillTreePoints from SkillPoints.
            var data = new SaveData
            {
                WaveReached = _currentLevel,
                Gold = player.Gold,
                Timestamp = DateTime.UtcNow,
                playerLevel = player.Score,
                skillTreePoints = player.SkillPoints
            };

            // SaveData keeps its values in fields, which System.Text.Json writes only when asked.
            string json = JsonSerializer.Serialize(data, new JsonSerializerOptions
            {
                WriteIndented = true,
                IncludeFields = true
            });

            byte[] encryptedData = EncryptionHelper.EncryptString(json);

            string path = getSavePath();
            // WriteAllBytes throws if the folder does not exist; CreateDirectory does nothing when
            // it already does.
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            File.WriteAllBytes(path, encryptedData);
            // The message and its start time of 0 are added together, so the two lists keep one
            // entry each for it.
            GameSession.GetInstance().Messages.Add("[Save] Character Saved.");
            GameSession.GetInstance().MessageTimes.Add(0f);
        }

        public static SaveData LoadData()
        {
            string path = getSavePath();
            if (!File.Exists(path))
                return null;

            try
            {
                byte[] encryptedData = File.ReadAllBytes(path);
                string json = EncryptionHelper.DecryptBytesToString(encryptedData);

                // IncludeFields is needed here too, or the fields would stay at their defaults.
                SaveData data = JsonSerializer.Deserialize<SaveData>(json, new JsonSerializerOptions { IncludeFields = true });
                return data;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load save: " + ex.Message);
                return null;
            }
        }

        public static void LoadSavedData()
        {
            LoadData();
        }

        public static string getSavePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvvaBex", "autosave.dat");
        }
    }
}
