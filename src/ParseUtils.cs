using System;

public static class ParseUtils
{
    /// <summary>The member of T named prefix + name, e.g. parseEnum&lt;EResource&gt;("GOLD", "") gives EResource.GOLD.</summary>
    public static T parseEnum<T>(string name, string prefix) where T : struct, Enum
    {
        return (T)Enum.Parse(typeof(T), prefix + name);
    }

    /// <summary>The resource named (in any case); EResource.SIZE (none) for an empty name.</summary>
    public static EResource parseResource(string name)
    {
        return string.IsNullOrEmpty(name) ? EResource.SIZE : (EResource)Enum.Parse(typeof(EResource), name, true);
    }
}
