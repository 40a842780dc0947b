using System.Text.RegularExpressions;

/// <summary>
/// The chat's bad-word filter: each listed word, as a whole word in any letter case, becomes as many '*'.
/// </summary>
public class TextFilter
{
    private static readonly string[] BAD_WORDS = { "fuck", "fucking", "shit", "bitch", "bastard", "asshole", "cunt", "dick", "whore", "slut" };

    private readonly Regex _badWords = new Regex(@"\b(" + string.Join("|", BAD_WORDS) + @")\b", RegexOptions.IgnoreCase);

    public string replaceBadWordsIfNecesary(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return _badWords.Replace(text, m => new string('*', m.Length));
    }
}
