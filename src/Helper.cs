using UnityEngine;

/// <summary>
/// Searches of an object's hierarchy, depth first, the root included.
/// </summary>
public static class Helper
{
    /// <summary>
    /// The first transform named <paramref name="name"/> under <paramref name="root"/>, or null.
    /// </summary>
    public static Transform FindInChildren(Transform root, string name)
    {
        if (root.name == name)
        {
            return root;
        }
        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindInChildren(root.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// The component of the object named <paramref name="name"/> under <paramref name="root"/>, or null.
    /// </summary>
    public static T FindInChildren<T>(Component root, string name) where T : Component
    {
        Transform found = FindInChildren(root.transform, name);
        return found != null ? found.GetComponent<T>() : null;
    }

    /// <summary>
    /// The first component of type T on <paramref name="root"/> or its children.
    /// </summary>
    public static T FindInChildren<T>(GameObject root) where T : Component
    {
        return root.GetComponentInChildren<T>();
    }
}
