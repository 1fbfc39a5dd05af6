// Stand-in for UnityEngine.UI layout and effects (Unity UI): layout groups, scroll rect, shadow and outline hold
// their settings; with nothing drawn there is no layout pass to run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement { }

    public interface ILayoutGroup { }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        [SerializeField] private float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        public void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : UIBehaviour
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private bool m_Horizontal = true;
        private float m_HorizontalNormalizedPosition;

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_HorizontalNormalizedPosition; }
            set { m_HorizontalNormalizedPosition = value; }
        }

        /// <summary>Nothing is dragged here, so there is no scroll velocity to stop.</summary>
        public void StopMovement() { }
    }

    public class Shadow : UIBehaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }

    public class Outline : Shadow { }
}
