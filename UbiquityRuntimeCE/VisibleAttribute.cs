/*
 * Assembly-level attribute holding an enabled flag fixed at construction and a settable editable
 * flag.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, Inherited = false,  AllowMultiple = false), System.Runtime.InteropServices.ComVisible(true)]
internal sealed class VisibleAttribute : Attribute
{
    private bool enabled;
    private bool editable;
    /// <summary>
    /// Editable starts true; GetEnabled returns the constructor argument.
    /// </summary>
    public VisibleAttribute(bool isProperty)
    {
        enabled = isProperty;
        editable = true;
    }

    public bool GetEnabled()
    {
        return enabled;
    }
    public bool Editable
    {
        get
        {
            return editable;
        }
        set
        {
            editable = value;
        }
    }
}
