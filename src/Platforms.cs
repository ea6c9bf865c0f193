using UnityEngine;

/// <summary>
/// The device class, from the runtime platform and the screen size.
/// </summary>
public static class Platforms
{
    // Screens with a smaller diagonal count as phones.
    private const float TabletDiagonalInches = 7f;

    public static Platform platform
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return IsSmallScreen ? Platform.iPhone : Platform.iPad;
                case RuntimePlatform.Android:
                    return IsSmallScreen ? Platform.Android : Platform.AndroidTablet;
                default:
                    return Platform.Desktop;
            }
        }
    }

    public static bool IsPhone
    {
        get
        {
            var p = platform;
            return p == Platform.iPhone || p == Platform.Android;
        }
    }

    public static bool IsiOS
    {
        get { return Application.platform == RuntimePlatform.IPhonePlayer; }
    }

    public static bool IsMobilePlatform
    {
        get { return Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android; }
    }

    private static bool IsSmallScreen
    {
        get
        {
            // A device that does not report its dpi is taken for a phone.
            if (Screen.dpi <= 0f)
                return true;
            float diagonal = Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
            return diagonal < TabletDiagonalInches;
        }
    }
}
