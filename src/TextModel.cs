using System.Collections.Generic;

/// <summary>
/// The game's texts (data/TextModel.csv: Name, EN), one row per TID name. Labels are
/// (placeholder, value) pairs: each placeholder, written in the text as e.g. "&lt;level&gt;" or
/// "&lt;count&gt;", is replaced by its value.
/// </summary>
public class TextModel : BaseModel<TextModel>
{
    public string Name;
    public string EN;

    /// <summary>The text named <paramref name="name"/> with its labels replaced; a missing text gives the name itself.</summary>
    public static string findByNameAndReplaceLbs(string name, params KeyValuePair<string, string>[] labels)
    {
        TextModel row = FindByName(name);
        string text = row != null ? row.EN : (name ?? string.Empty);
        foreach (KeyValuePair<string, string> label in labels)
        {
            if (!string.IsNullOrEmpty(label.Key))
                text = text.Replace(label.Key, label.Value ?? string.Empty);
        }
        return text;
    }

    public static string findByNameAndReplaceLbs(TID tid, params KeyValuePair<string, string>[] labels)
    {
        return findByNameAndReplaceLbs(tid.ToString(), labels);
    }
}
