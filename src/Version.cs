/// <summary>
/// Holds the app's version constants and compares dotted "major.minor.point" strings.
/// CheckVersionNumbers compares the numeric parts from left to right up to a chosen depth, and
/// IsVersionAtLeast applies it to Number. CheckVersionUpdateType reports the highest part in which
/// a version falls behind, and IsBuildLocal checks whether BundleNumber equals a placeholder id.
/// </summary>
public class Version
{
    public enum VersionStatus
    {
        Equal,
        Higher,
        Lower,
    }

    public enum Components
    {
        None,
        Major,
        Minor,
        Point
    }

    public const string Number = "1.4.0";
    private const string LocalBuildId = "*Local*";
    public const string BundleIdentifier = "com.dorbetor.sonicboomandroid";
    public const string BundleNumber = "1601221403";
    public const int PlayerStateDevelopmentVersion = 1;
    public const int PlayerStateVersionUninitialised = 0;
    public const int PlayerStateVersion = 5;

    public static VersionStatus CheckVersionNumbers(string versionToCheck, string expectedVersion, Components checkDepth)
    {
        string[] expectedSplit = expectedVersion.Split('.');
        string[] versionSplit = versionToCheck.Split('.');

        // Each string needs at least three dot-separated integers; any parts after the third are
        // ignored.
        int[] expected = { int.Parse(expectedSplit[0]), int.Parse(expectedSplit[1]), int.Parse(expectedSplit[2]) };
        int[] version = { int.Parse(versionSplit[0]), int.Parse(versionSplit[1]), int.Parse(versionSplit[2]) };

        // The enum value is the number of parts compared: None 0, which always gives Equal, Major
        // 1, Minor 2, Point 3. For example, "1.5.0" against "1.4.9" at Minor depth returns Higher
        // at index 1.
        int depth = (int)checkDepth;
        for (int i = 0; i < depth; ++i)
        {
            if (version[i] > expected[i])
            {
                return VersionStatus.Higher;
            }
            else if (version[i] < expected[i])
            {
                return VersionStatus.Lower;
            }
        }

        return VersionStatus.Equal;
    }

    public static bool IsVersionAtLeast(string versionToCheck)
    {
        // True when Number equals or is newer than the given version; "1.3.9" yields Higher, hence
        // true.
        return (CheckVersionNumbers(Number, versionToCheck, Components.Point) != VersionStatus.Lower);
    }

    public static Components CheckVersionUpdateType(string versionToCheck, string expectedVersion)
    {
        string[] expectedSplit = expectedVersion.Split('.');
        string[] versionSplit = versionToCheck.Split('.');

        int[] expected = { int.Parse(expectedSplit[0]), int.Parse(expectedSplit[1]), int.Parse(expectedSplit[2]) };
        int[] version = { int.Parse(versionSplit[0]), int.Parse(versionSplit[1]), int.Parse(versionSplit[2]) };

        // For example, "1.3.7" against "1.4.0" gives Minor, while an equal or newer version gives
        // None.
        if (version[0] < expected[0])
        {
            return Components.Major;
        }
        else if (version[0] == expected[0] && version[1] < expected[1])
        {
            return Components.Minor;
        }
        else if (version[0] == expected[0] && version[1] == expected[1] && version[2] < expected[2])
        {
            return Components.Point;
        }

        return Components.None;
    }

    public static bool IsBuildLocal()
    {
        return (BundleNumber.CompareTo(LocalBuildId) == 0);
    }
}
