using System.Collections.Generic;

/// <summary>Lets a TID name (string or TID) be turned into its text as name.findByNameAndReplaceLbs(labels).</summary>
public static class TextModelExtensions
{
    public static string findByNameAndReplaceLbs(this string name, params KeyValuePair<string, string>[] labels)
    {
        return TextModel.findByNameAndReplaceLbs(name, labels);
    }

    public static string findByNameAndReplaceLbs(this TID tid, params KeyValuePair<string, string>[] labels)
    {
        return TextModel.findByNameAndReplaceLbs(tid, labels);
    }
}
