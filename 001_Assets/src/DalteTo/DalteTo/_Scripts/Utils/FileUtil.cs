/*
 * Wrappers over System.IO that build paths under Unity's streaming-assets and persistent-data
 * folders. Reads, writes, copies and deletes create missing folders or skip missing files instead
 * of throwing.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Files of the question web view: templates under StreamingAssets, working copies under the persistent data path.
/// </summary>
public static class FileUtil
{
    public static string GetStreamingAssetPath(params string[] parts)
    {
        return Path.Combine(Application.streamingAssetsPath, Path.Combine(parts));
    }

    public static string GetPersistentDataPath(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    public static string JoinPath(string first, string second)
    {
        // Turns backslashes into '/' so the result uses one separator style.
        return Path.Combine(first, second).Replace('\\', '/');
    }

    /// <summary>The file's text, or "" when the file is not there.</summary>
    public static string GetTextFromFile(string path)
    {
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    public static void WriteTextToFile(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    public static void CopyIfNewer(string source, string destination)
    {
        // Copies when the destination is missing or the source's UTC write time is later; equal
        // times do not copy.
        if (File.Exists(source) && (!File.Exists(destination) || File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(destination)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            File.Copy(source, destination, true);
        }
    }

    public static void DeletePersistentFile(string fileName)
    {
        var path = GetPersistentDataPath(fileName);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
