/*
 * Stores custom maps as indented JSON files under the local application data folder, one file per
 * map, named from its sanitized map name. SaveMap, LoadMap and DeleteMap turn a map name into that
 * path. ExportMap copies a saved file to a Desktop folder under a .evvabexmap extension.
 * GetAllMaps lists both kinds of file and converts any imported .evvabexmap into a native file as
 * it goes. The save, load, list, delete and export methods catch their own exceptions and report
 * failure as null, false or a shorter list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace EvvaBex.MapEditor
{
    internal static class MapEditorSaveLoad
    {
        private static readonly string MapsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EvvaBex", "CustomMaps");

        /// <summary>
        /// Case-insensitive property matching lets reads accept JSON whose property casing differs
        /// from the class.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };

        // The maps folder, created on first access.
        public static string MapsFolderPath { get { EnsureDirectoryExists(); return MapsFolder; } }

        // Copy a map's JSON to the Desktop as a .evvabexmap file.
        public static string? ExportMap(string mapName)
        {
            try
            {
                string sourcePath = GetMapFilePath(mapName);
                if (!File.Exists(sourcePath)) return null;
                // Exports go to a fixed folder on the Desktop, created if missing, and a later
                // export under the same name replaces the earlier file.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                             "EvvaBex Maps");
                Directory.CreateDirectory(folder);
                string safe = string.Join("_", mapName.Split(Path.GetInvalidFileNameChars()));
                string destPath = Path.Combine(folder, safe + ".evvabexmap");
                File.Copy(sourcePath, destPath, true);
                return destPath;
            }
            catch (Exception)
            {
                // Any path or I/O failure returns null, the same result as a missing source map.
                return null;
            }
        }

        // Ensure maps folder exists
        public static void EnsureDirectoryExists()
        {
            if (!Directory.Exists(MapsFolder))
                Directory.CreateDirectory(MapsFolder);
        }

        // Get file path for a map
        private static string GetMapFilePath(string mapName)
        {
            // Each invalid character splits the name and the pieces are joined with underscores,
            // so "a/b" becomes "a_b"; names that differ only in such characters share one file.
            string safeName = string.Join("_", mapName.Split(Path.GetInvalidFileNameChars()));
            return Path.Combine(MapsFolder, safeName + ".json");
        }

        // Save a map
        public static bool SaveMap(CustomMapData mapData)
        {
            try
            {
                EnsureDirectoryExists();

                // The time is stamped before serializing so the written file and the caller's
                // object carry the same value; it stays set on the object even if the write fails.
                mapData.ModifiedAt = DateTime.UtcNow;

                string filePath = GetMapFilePath(mapData.Name);
                string json = JsonSerializer.Serialize(mapData, JsonOptions);
                // Overwrites any existing file with the same sanitized name.
                File.WriteAllText(filePath, json);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Load a map
        public static CustomMapData? LoadMap(string mapName)
        {
            try
            {
                string filePath = GetMapFilePath(mapName);
                if (!File.Exists(filePath)) return null;

                string json = File.ReadAllText(filePath);
                // Returns null when the file holds a JSON null, and any read or parse error also
                // ends as null.
                return JsonSerializer.Deserialize<CustomMapData>(json, JsonOptions);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Get all maps as entries
        public static List<MapListEntry> GetAllMaps()
        {
            var entries = new List<MapListEntry>();

            try
            {
                EnsureDirectoryExists();

                var files = new List<string>(Directory.GetFiles(MapsFolder, "*.json"));
                // Imported .evvabexmap files placed in the maps folder are listed alongside the
                // native .json maps.
                files.AddRange(Directory.GetFiles(MapsFolder, "*.evvabexmap"));
                foreach (var file in files)
                {
                    // Each file has its own try, so an unreadable or malformed file is skipped
                    // without losing the rest.
                    try
                    {
                        string json = File.ReadAllText(file);
                        var mapData = JsonSerializer.Deserialize<CustomMapData>(json, JsonOptions);

                        if (mapData != null)
                        {
                            if (file.EndsWith(".evvabexmap", StringComparison.OrdinalIgnoreCase))
                            {
                                // Re-save as native .json and remove the imported file. One that the
                                // native file is already newer than (its removal failed before) is
                                // not saved again over later edits.
                                if (File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(GetMapFilePath(mapData.Name)) && SaveMap(mapData))
                                    try { File.Delete(file); } catch { }
                            }
                            // FilePath is the file just read, which for an import is the
                            // .evvabexmap path.
                            entries.Add(new MapListEntry
                            {
                                Name = mapData.Name,
                                Author = mapData.Author,
                                CreatedAt = mapData.CreatedAt,
                                ModifiedAt = mapData.ModifiedAt,
                                FilePath = file
                            });
                        }
                    }
                    catch
                    {
                        // Skip invalid files
                    }
                }

                // Sort by modified date (newest first)
                entries = entries.OrderByDescending(m => m.ModifiedAt).ToList();
            }
            catch (Exception)
            {
            }

            // The list is empty when the folder cannot be created or listed.
            return entries;
        }

        // Delete a map
        public static bool DeleteMap(string mapName)
        {
            try
            {
                // Only the native .json file is removed; the method returns false when that file
                // does not exist or the delete throws.
                string filePath = GetMapFilePath(mapName);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    // Map list entry for UI
    public class MapListEntry
    {
        public string? Name { get; set; }
        public string? Author { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }
        public string? FilePath { get; set; }
    }
}
