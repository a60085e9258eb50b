// Stand-in for Unity's UI assembly (UnityEngine.UI) and the game's text component: the layout
// element, the button and a text with a float font size, the members src/ reaches by reflection.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; private set; } = new UnityEvent();

        /// <summary>
        /// A cloned button gets its own copy of the click listeners.
        /// </summary>
        protected internal override Component Copy()
        {
            var copy = (Button)base.Copy();
            copy.onClick = onClick.Copy();
            return copy;
        }
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; }

        public float fontSize { get; set; }
    }
}
