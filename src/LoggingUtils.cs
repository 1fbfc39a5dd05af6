using UnityEngine;

/// <summary>
/// Various helper functions related to logging
/// </summary>
public static class LoggingUtils
{
    /// <summary>
    /// Converts a game object reference into an information path which can be used for logging etc.
    /// </summary>
    /// <param name="gobj">game object reference to get full path of</param>
    /// <returns>a full hierarchy expansion of the object</returns>
    public static string PathToGameObject(GameObject gobj)
    {
        // Builds "Root/Child/Leaf" by prepending each parent's name until the top; names are not
        // escaped, so a name holding "/" makes the path ambiguous.
        string path = gobj.name;

        while (gobj.transform.parent != null)
        {
            gobj = gobj.transform.parent.gameObject;
            path = gobj.name + "/" + path;
        }

        return path;
    }
}
