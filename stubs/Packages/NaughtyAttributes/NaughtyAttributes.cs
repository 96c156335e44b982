// Stand-in for the namespace of the NaughtyAttributes inspector attributes: the game only imports it, so it holds
// just two of its inspector-only attributes.
using System;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public string Text { get; }
        public ButtonAttribute(string text = null) { Text = text; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute { }
}
