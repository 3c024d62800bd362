// Stand-in for Unity's UI, TextMeshPro, Cinemachine and 2D Animation parts. Not their code: each keeps what it is
// told and does nothing else; there is no renderer. Host.Click plays a pointer click on a Button.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Animator animator => GetComponent<Animator>();
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ScrollRect : MonoBehaviour
    {
        public float scrollSensitivity = 1;
        public float verticalNormalizedPosition;
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding;
        public float spacing;
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text;
    }
}

namespace Cinemachine
{
    using UnityEngine;

    public class CinemachineVirtualCamera : MonoBehaviour { }

    public class CinemachineConfiner : MonoBehaviour
    {
        public Collider2D m_BoundingShape2D;

        /// <summary>There is no cached path to clear here.</summary>
        public void InvalidatePathCache() { }
    }
}

namespace UnityEngine.Experimental.U2D.Animation
{
    public class SpriteResolver : MonoBehaviour
    {
        [SerializeField] private string category;
        [SerializeField] private string label;

        public string GetCategory() => category;
        public string GetLabel() => label;

        public bool SetCategoryAndLabel(string category, string label)
        {
            this.category = category;
            this.label = label;
            return true;
        }
    }
}
