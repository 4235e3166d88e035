// Stand-in for the engine's (Unity's) UI package: buttons, images and input fields, and the events
// they raise. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A list of listeners called in order.</summary>
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                // As in the engine, a listener that throws is logged and the others still run.
                try
                {
                    call();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A clickable button; the example clicks it by invoking onClick.</summary>
    public class Button : Behaviour
    {
        /// <summary>The button's click listeners.</summary>
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    /// <summary>An image showing a sprite.</summary>
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    /// <summary>A text box the player types into.</summary>
    public class InputField : Behaviour
    {
        public string text = "";
    }
}
