/*
 * Answers platform queries with fixed values: no platform, an empty code, the caller's default
 * name, a fixed user id, and no friends.
 */
using UnityEngine;

public class PlatformHelper : MonoBehaviour
{
    public static bool IsUsingPlatform()
    {
       
        return false;
        
    }
    
    public static string GetPlatformCode()
    {
        return "";
    }

    public static string GetPlayerName(string defaultName)
    {
        return defaultName;
    }

    public static string GetUserId()
    {
        return "#nouser&";
    }

    /// <summary>
    /// Does nothing and produces no result.
    /// </summary>
    public static void GetFriends()
    {
       
    }

    public static bool IsFriend(string userId)
    {
        return false;
    }
}
