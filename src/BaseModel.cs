using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One data table: each instance of T is one row, that is one level of one entry. The table is read
/// once, on first use, from the CSV file Resources/data/&lt;T's name&gt;.csv (through
/// Resources.Load&lt;TextAsset&gt;("data/&lt;T's name&gt;")); a table without a file is empty.
/// File format: the first line names the columns, each a public field of T; every other line is one
/// row. Values are parsed by the field's type (int, float, bool, string, enums by name or number,
/// arrays as values separated by ';'). A value holding a comma or a quote is written in double quotes,
/// with "" for a quote. Blank lines and lines starting with '#' are skipped. An empty cell leaves the
/// type's default; string fields start as empty text, never null.
/// Levels: the rows that share a Name are that entry's levels 1, 2, 3 ... in file order, unless the
/// file has a Level column. After the table is read, T's static OnLoadComplete() runs if T has one.
/// </summary>
public class BaseModel<T> where T : BaseModel<T>, new()
{
    public int Level;

    static List<T> rows;
    static Dictionary<string, Dictionary<string, List<T>>> cache;

    /// <summary>
    /// Rows by property name, then by the property's value as text (an enum by its name), each list
    /// holding that value's levels in level order. "Name" and "TID" are filled when the table is
    /// read; any other property is filled on its first findByProperty.
    /// </summary>
    public static Dictionary<string, Dictionary<string, List<T>>> cacheSeqLevels
    {
        get { load(); return cache; }
    }

    public static List<T> getAllExcelRows()
    {
        load();
        return new List<T>(rows);
    }

    public static List<T> getAllExcelRowsFirstLevel()
    {
        load();
        return rows.FindAll(r => r.Level == 1);
    }

    public static T getByTID(TID tid, int level = 1)
    {
        return findByProperty("TID", tid, level);
    }

    public static List<T> getAllLevelsByTID(TID tid)
    {
        List<T> levels;
        return levelsOf("TID").TryGetValue(keyOf(tid), out levels) ? new List<T>(levels) : new List<T>();
    }

    public static int getLevelCount(TID tid)
    {
        List<T> levels;
        return levelsOf("TID").TryGetValue(keyOf(tid), out levels) ? levels.Count : 0;
    }

    public static T FindByName(string name, int level = 1)
    {
        return findByProperty("Name", name, level);
    }

    /// <summary>
    /// The row whose field <paramref name="property"/> equals <paramref name="value"/> at the given
    /// level, or null.
    /// </summary>
    public static T findByProperty(string property, object value, int level = 1)
    {
        List<T> levels;
        if (!levelsOf(property).TryGetValue(keyOf(value), out levels))
            return null;
        return levels.Find(r => r.Level == level);
    }

    public T getBMFirstLevel()
    {
        return getBMFirstLevel(tidOf((T)this));
    }

    public T getBMFirstLevel(TID tid)
    {
        return getByTID(tid, 1);
    }

    /// <summary>The row one level above this one, or this row at the last level.</summary>
    public T getBMNextLevel()
    {
        return getBMNextLevel(tidOf((T)this)) ?? (T)this;
    }

    public T getBMNextLevel(TID tid)
    {
        return getByTID(tid, Level + 1);
    }

    public T getBMLastLevel()
    {
        return getBMLastLevel(tidOf((T)this));
    }

    public T getBMLastLevel(TID tid)
    {
        List<T> levels = getAllLevelsByTID(tid);
        return levels.Count == 0 ? null : levels[levels.Count - 1];
    }

    static string keyOf(object value)
    {
        return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    static TID tidOf(T row)
    {
        return (TID)typeof(T).GetField("TID").GetValue(row);
    }

    static Dictionary<string, List<T>> levelsOf(string property)
    {
        load();
        Dictionary<string, List<T>> byValue;
        if (!cache.TryGetValue(property, out byValue))
        {
            FieldInfo field = typeof(T).GetField(property);
            if (field == null)
                throw new ArgumentException(typeof(T).Name + " has no field " + property);
            byValue = new Dictionary<string, List<T>>();
            foreach (IGrouping<string, T> g in rows.GroupBy(r => keyOf(field.GetValue(r))))
                byValue[g.Key] = g.OrderBy(r => r.Level).ToList();
            cache[property] = byValue;
        }
        return byValue;
    }

    static void load()
    {
        if (rows != null)
            return;
        rows = new List<T>();
        cache = new Dictionary<string, Dictionary<string, List<T>>>();
        TextAsset asset = Resources.Load<TextAsset>("data/" + typeof(T).Name);
        if (asset != null)
            parse(asset.text);
        foreach (string property in new[] { "Name", "TID" })
            if (typeof(T).GetField(property) != null)
                levelsOf(property);
        MethodInfo onLoad = typeof(T).GetMethod("OnLoadComplete", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        if (onLoad != null)
            onLoad.Invoke(null, null);
    }

    static void parse(string text)
    {
        List<List<string>> lines = csvLines(text);
        if (lines.Count == 0)
            return;
        FieldInfo[] columns = lines[0].Select(h => fieldNamed(h.Trim())).ToArray();
        bool hasLevel = columns.Any(c => c.Name == "Level");
        FieldInfo nameField = typeof(T).GetField("Name");
        FieldInfo[] stringFields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(string)).ToArray();
        Dictionary<string, int> levelCount = new Dictionary<string, int>();
        for (int i = 1; i < lines.Count; i++)
        {
            T row = new T();
            foreach (FieldInfo f in stringFields)
                f.SetValue(row, string.Empty);
            for (int c = 0; c < columns.Length && c < lines[i].Count; c++)
            {
                try
                {
                    columns[c].SetValue(row, parseValue(lines[i][c], columns[c].FieldType));
                }
                catch (FormatException e)
                {
                    throw new FormatException("data/" + typeof(T).Name + " row " + i + " column " + columns[c].Name + ": '" + lines[i][c] + "'", e);
                }
            }
            if (!hasLevel)
            {
                string name = nameField == null ? string.Empty : keyOf(nameField.GetValue(row));
                int count;
                levelCount.TryGetValue(name, out count);
                row.Level = levelCount[name] = count + 1;
            }
            rows.Add(row);
        }
    }

    static FieldInfo fieldNamed(string name)
    {
        FieldInfo f = typeof(T).GetField(name, BindingFlags.Public | BindingFlags.Instance);
        if (f == null)
            throw new FormatException("data/" + typeof(T).Name + ": no field named '" + name + "'");
        return f;
    }

    static object parseValue(string s, Type type)
    {
        if (type == typeof(string))
            return s;
        s = s.Trim();
        if (type.IsArray)
        {
            Type element = type.GetElementType();
            string[] parts = s.Length == 0 ? new string[0] : s.Split(';');
            Array array = Array.CreateInstance(element, parts.Length);
            for (int i = 0; i < parts.Length; i++)
                array.SetValue(parseValue(parts[i], element), i);
            return array;
        }
        if (s.Length == 0)
            return Activator.CreateInstance(type);
        if (type.IsEnum)
            return Enum.Parse(type, s, true);
        if (type == typeof(bool))
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Splits CSV text into lines of cells, skipping blank lines and '#' comment lines.</summary>
    static List<List<string>> csvLines(string text)
    {
        List<List<string>> lines = new List<List<string>>();
        List<string> cells = new List<string>();
        System.Text.StringBuilder cell = new System.Text.StringBuilder();
        bool quoted = false, lineStart = true, comment = false;
        for (int i = 0; i <= text.Length; i++)
        {
            char ch = i < text.Length ? text[i] : '\n';
            if (comment)
            {
                comment = ch != '\n';
                continue;
            }
            if (lineStart && ch == '#')
            {
                comment = true;
                continue;
            }
            lineStart = false;
            if (quoted)
            {
                if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                else if (ch == '"') quoted = false;
                else cell.Append(ch);
            }
            else if (ch == '"') quoted = true;
            else if (ch == ',') { cells.Add(cell.ToString()); cell.Length = 0; }
            else if (ch == '\r') { }
            else if (ch == '\n')
            {
                cells.Add(cell.ToString());
                cell.Length = 0;
                if (cells.Count > 1 || cells[0].Trim().Length > 0)
                    lines.Add(cells);
                cells = new List<string>();
                lineStart = true;
            }
            else cell.Append(ch);
        }
        return lines;
    }
}
