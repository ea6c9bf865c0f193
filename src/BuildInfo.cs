using UnityEngine;

public class BuildInfo : ScriptableObject
{
    private static BuildInfo _instance;

    [SerializeField]
    private string _version;

    /// <summary>
    /// Loads the "BuildInfo" asset from a Resources folder once and caches it; if none exists, an
    /// empty instance stands in, so this never returns null.
    /// </summary>
    private static BuildInfo Instance
    {
        get
        {
            if (_instance == null)
            {
                // Unity's null check also treats a destroyed asset as null, so that case loads it
                // again.
                _instance = Resources.Load("BuildInfo", typeof(BuildInfo)) as BuildInfo;
                if (_instance == null)
                {
                    _instance = CreateInstance<BuildInfo>();
                }
            }

            return _instance;
        }
    }

    public static string Version
    {
        get { return Instance._version; }
    }

    public static int VersionID
    {
        get { return GetVersionID(Version); }
    }

    public static int MajorVersion
    {
        get { return GetMajorVersion(Version); }
    }

    public static int MinorVersion
    {
        get { return GetMinorVersion(Version); }
    }

    public static int PatchVersion
    {
        get { return GetPatchVersion(Version); }
    }

    /// <summary>
    /// Missing or non-numeric parts keep the defaults 1, 0 and 0, so "2.x" yields 2.0.0.
    /// versionString must not be null, or Split throws.
    /// </summary>
    public static void GetVersions(string versionString, out int majorVersion, out int minorVersion, out int patchVersion)
    {
        majorVersion = 1;
        minorVersion = 0;
        patchVersion = 0;
        string[] versionSplit = versionString.Split(new char[] { '.' });
        int part;
        if (versionSplit.Length > 0 && int.TryParse(versionSplit[0], out part))
        {
            majorVersion = part;
        }
        if (versionSplit.Length > 1 && int.TryParse(versionSplit[1], out part))
        {
            minorVersion = part;
        }
        if (versionSplit.Length > 2 && int.TryParse(versionSplit[2], out part))
        {
            patchVersion = part;
        }
    }

    /// <summary>
    /// Get the major version.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <returns>The major version number.</returns>
    public static int GetMajorVersion(string version)
    {
        int majorVersion;
        int minorVersion;
        int patchVersion;
        GetVersions(version, out majorVersion, out minorVersion, out patchVersion);
        return majorVersion;
    }

    /// <summary>
    /// Get the minor version.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <returns>The minor version number.</returns>
    public static int GetMinorVersion(string version)
    {
        int majorVersion;
        int minorVersion;
        int patchVersion;
        GetVersions(version, out majorVersion, out minorVersion, out patchVersion);
        return minorVersion;
    }

    /// <summary>
    /// Get the patch version.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <returns>The patch version number.</returns>
    public static int GetPatchVersion(string version)
    {
        int majorVersion;
        int minorVersion;
        int patchVersion;
        GetVersions(version, out majorVersion, out minorVersion, out patchVersion);
        return patchVersion;
    }

    /// <summary>
    /// Convert a version string to an integer. Format must be {integer}.{integer}.{integer}, for example 1.0.0.
    /// </summary>
    /// <param name="version">The version in the format {integer}.{integer}.{integer}, for example 1.0.0.</param>
    /// <returns>The integer value version of the given version.</returns>
    /// <remarks>For example 071.034.2041 would be represented as 710342041.</remarks>
    public static int GetVersionID(string version)
    {
        int majorVersion;
        int minorVersion;
        int patchVersion;
        GetVersions(version, out majorVersion, out minorVersion, out patchVersion);
        // Each part is zero-padded to three digits, so 1.2.3 becomes "001002003" and parses to
        // 1002003; a part above 999 takes more digits.
        string paddedVersion = string.Format("{0:000}{1:000}{2:000}", majorVersion, minorVersion, patchVersion);
        int versionID;
        // Results beyond int range, such as any major version of 2148 or more, fail to parse and
        // yield 0.
        if (int.TryParse(paddedVersion, out versionID))
        {
            return versionID;
        }
        return 0;
    }
}
