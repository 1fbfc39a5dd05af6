// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data object outside any scene.
namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
    }
}
