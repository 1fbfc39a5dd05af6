// Stand-in for UnityEngine.Transform (Unity engine): a foreach over a transform visits its children by index.
using System.Collections;

namespace UnityEngine
{
    public partial class Transform : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }
    }
}
