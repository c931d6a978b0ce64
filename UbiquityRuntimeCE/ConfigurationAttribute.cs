/*
 * Defines an attribute, usable on most kinds of code element and repeatable on one target, that
 * carries enabled, visible and active flags plus a label. Each property is a plain read-write
 * wrapper over its field.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// 設定項目の表示状態を指定する属性です。
/// </summary>
[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
    | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event
    | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate,
    AllowMultiple = true, Inherited = false)]
internal sealed class ConfigurationAttribute : Attribute
{
    private bool enabled;
    private bool visible;
    private string label;
    private bool active;

    /// <summary>
    /// Every flag starts as true and the label starts as a fixed resource string, so an attribute
    /// usage only needs named arguments for values that differ.
    /// </summary>
    public ConfigurationAttribute()
    {
        enabled = true;
        visible = true;
        label = StringResources.GetResourceString(-1190944618);
        active = true;
    }

    public bool Enabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    public bool Visible
    {
        get { return visible; }
        set { visible = value; }
    }

    public string Label
    {
        get { return label; }
        set { label = value; }
    }

    public bool Active
    {
        get { return active; }
        set { active = value; }
    }
}
