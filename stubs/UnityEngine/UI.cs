// Stand-in for Unity's engine runtime (UnityEngine): UI components and UnityEvent, without layout or drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    // Components that need a RectTransform; adding one swaps the object's Transform for a RectTransform.
    internal interface IRequiresRectTransform
    {
    }

    /// <summary>
    /// Canvas has no members in this stub, while Unity's Canvas carries render mode, sorting and
    /// scaling settings.
    /// </summary>
    public sealed class Canvas : Behaviour, IRequiresRectTransform
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Each listener's exception is logged, and the remaining listeners still run.
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                try
                {
                    listener();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour, IRequiresRectTransform
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = string.Empty;
        public FontStyle fontStyle { get; set; }
    }

    public class Image : Graphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Button : MonoBehaviour, IRequiresRectTransform
    {
        public bool interactable { get; set; } = true;

        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class GridLayoutGroup : MonoBehaviour, IRequiresRectTransform
    {
        public int constraintCount { get; set; } = 2;
    }
}
