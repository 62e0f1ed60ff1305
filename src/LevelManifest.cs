/*
 * A manifest entry for one level: version, level number and file path.
 */
using SharedCore;

[System.Reflection.Obfuscation(ApplyToMembers=false)]
public class LevelManifest
{
    public int version;
    public int levelNumber;
    public string path;
}
