/*
 * Builds and converts file paths rooted at a "levels" folder under Unity's persistent data path,
 * and stores a start directory and a remember-path flag in PlayerPrefs. Most helpers go through
 * Combine, which joins two paths and then turns only the last DirectorySeparatorChar into
 * AltDirectorySeparatorChar. On Windows that is the backslash Path.Combine inserted; where both
 * separators are '/', nothing changes. Paths convert between absolute and relative forms through
 * BasePath: GetRelativePath strips it, and Combine or GetAbsolutePath adds it back, with
 * TrimFirstSlash dropping the leading separator that the relative form keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;

public static class PathAssistant {
    private const string RememberPathPrefix = "RememberPath";
    private const string UserPathPrefix = "StartDirectory";
    private const string RecordingsPath = "recordings";
    private const string DropBoxFolder = "levels";
    /// <summary>
    /// BasePath must stay declared above _startDirectory, because static field initializers run in
    /// textual order and _startDirectory's default reads BasePath.
    /// </summary>
    public static readonly string BasePath = Combine(Application.persistentDataPath, DropBoxFolder);
    private static string _currentDirectory;

    /// <summary>
    /// Read once when the type initializes; it falls back to BasePath when the key was never saved.
    /// </summary>
    private static string _startDirectory = PlayerPrefs.GetString(UserPathPrefix, BasePath);
    private static bool _rememberPath = PlayerPrefs.GetInt(RememberPathPrefix, 0) == 1;

    public static bool RememberPath {
        set {
            _rememberPath = value;
            PlayerPrefs.SetInt(RememberPathPrefix, value ? 1 : 0);
        }
        get { return _rememberPath; }
    }

    /// <summary>
    /// While RememberPath is true, each assignment also writes through StartDirectory to
    /// PlayerPrefs; otherwise only the in-memory value changes.
    /// </summary>
    public static string CurrentDirectory {
        set {
            _currentDirectory = value;
            if (RememberPath) {
                StartDirectory = CurrentDirectory;
            }
        }
       get { return _currentDirectory; }
    }

    public static string StartDirectory {
        get { return _startDirectory; }
        set {
            _startDirectory = value;
            PlayerPrefs.SetString(UserPathPrefix, value);
        }
    }

    public static string GetAbsolutePath(string relativePath) {
        return Combine(BasePath, relativePath);
    }

    public static string GetRelativePath(string absolutePath) {
        // Slashes are normalized first so that the separators match BasePath. Every occurrence is
        // removed and the leading separator stays, e.g. BasePath + "/a/b.json" gives "/a/b.json".
        return absolutePath.NormalizeSlashes().Replace(BasePath, string.Empty);
    }

    public static string GetPathForDialog(string absolutePath) {
        // Unlike GetRelativePath, this does not normalize slashes, so a path whose separators
        // differ from BasePath is kept whole under "levels".
        return Combine(DropBoxFolder, absolutePath.Replace(BasePath, string.Empty));
    }

    public static string[] GetFolders(string path) {
        // Only the last backslash of each entry becomes '/'; GetFolderEntries returns entries
        // unchanged.
        return ReplaceSlash(Directory.GetDirectories(path));
    }

    public static string[] GetFiles(string path) {
        return ReplaceSlash(Directory.GetFiles(path));
    }

    public static string[] GetFolderEntries(string path) {
        return Directory.GetFileSystemEntries(path);
    }

    public static string[] GetDrives() {
        return DriveInfo.GetDrives().Select(x => x.Name).ToArray();
    }

    public static string Combine(string path1, string path2) {
        // The leading separator is dropped because Path.Combine returns path2 alone when it is
        // rooted, which would discard path1.
        path2 = TrimFirstSlash(path2);
        return ReplaceLastOccurrence(Path.Combine(path1, path2), Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// Folds left: Combine(a, b, c) equals Combine(Combine(a, b), c), so the joint separator of
    /// each step becomes '/'.
    /// </summary>
    public static string Combine(string startPath, params string[] args) {
        foreach (var arg in args) {
            startPath = Combine(startPath, arg);
        }
        return startPath;
    }

    public static string[] GetEntryNames(string[] paths) {
        // Overwrites the caller's array in place and returns that same array.
        for (int i = 0; i < paths.Length; i++) {
            paths[i] = GetEntryName(paths[i]);
        }
        return paths;
    }

    public static string GetEntryName(string s) {
        return Path.GetFileName(s);
    }

    public static string GetParent(string path) {
        return Directory.GetParent(path).ToString();
    }

    public static string GetExtension(string path) {
        return Path.GetExtension(path);
    }

    public static string GetSavePath(string relativePath, string fileName) {
        // Example: relativePath "/world1" and fileName "level3" give "/world1/level3.json", and
        // the outer Combine trims its first slash to give BasePath/world1/level3.json.
        return Combine(BasePath, Combine(relativePath, fileName) + ".json");
    }

    public static string GetTrackSavePath(string user, string name) {
        return Combine(BasePath, RecordingsPath, user, name);
    }

    public static string GetDafaultTrackFolder(string userName) {
        // The relative form keeps a leading separator, e.g. "/recordings/" followed by the user
        // name.
        return GetRelativePath(Combine(BasePath, RecordingsPath, userName));
    }

    public static string GetAbsoluteTrackFolder(string userName) {
        return Combine(BasePath, RecordingsPath, userName);
    }

    public static string GetDefaultSaveFolder(string boardPath) {
        // Takes the parent directory of the board file's relative path.
        return GetParent(GetRelativePath(boardPath));
    }

    public static string GetSaveFileName(string boardPath) {
        return Path.GetFileNameWithoutExtension(boardPath);
    }

    public static string TrimFirstSlash(string path) {
        // Removes only one leading separator, so "//a" becomes "/a".
        if (path.StartsWith(Path.DirectorySeparatorChar.ToString()) || path.StartsWith(Path.AltDirectorySeparatorChar.ToString())) {
            path = path.Substring(1);
        }
        return path;
    }

    public static string[] ReplaceSlash(string[] values) {
        for (int i = 0; i < values.Length; i++) {
            values[i] = ReplaceSlash(values[i]);
        }
        return values;
    }

    public static string ReplaceSlash(string value) {
        return ReplaceLastOccurrence(value, Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    public static string ReplaceLastOccurrence(string source, char oldValue, char newValue) {
        // With no occurrence the source is returned unchanged; otherwise only the character at
        // that index is swapped.
        int place = source.LastIndexOf(oldValue);
        if (place == -1)
            return source;
        return source.Remove(place, 1).Insert(place, newValue.ToString());
    }
}
