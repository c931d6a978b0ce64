using System;
using System.Collections.Generic;
using System.Reflection;

// Marks a message struct whose fields carry a FieldOrder and are serialized in that order.
[AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
internal sealed class MarkerAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
internal sealed class FieldOrderAttribute : Attribute
{
    private int order;
    public FieldOrderAttribute(int order)
    {
        this.order = order;
    }

    public int GetOrder()
    {
        return order;
    }
}

// The public instance fields of a type that have a FieldOrder, sorted by FieldOrderComparer, cached per type.
internal static class FieldOrderCache
{
    private static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

    public static FieldInfo[] GetCachedFields(Type type)
    {
        lock (cache)
        {
            FieldInfo[] fields;
            if (!cache.TryGetValue(type, out fields))
            {
                List<FieldInfo> ordered = new List<FieldInfo>();
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (field.IsDefined(typeof(FieldOrderAttribute), true))
                    {
                        ordered.Add(field);
                    }
                }
                ordered.Sort(new FieldOrderComparer());
                fields = ordered.ToArray();
                cache[type] = fields;
            }
            return fields;
        }
    }
}
