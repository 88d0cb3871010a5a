// Stand-in of the Unity engine for headless runs: Canvas and CanvasGroup (UnityEngine namespace, engine UI module); plain state, nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
    }
}
