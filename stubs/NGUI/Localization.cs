// Stand-in for NGUI: Localization, the texts of the CSV table Resources/Localization (KEY, then one column per language).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static string _language = "English";
    static TextAsset _asset;
    static readonly List<string> _languages = new List<string>();
    static readonly Dictionary<string, string[]> _rows = new Dictionary<string, string[]>();

    public static string language
    {
        get { return _language; }
        // Setting the language only stores its name here, with an empty value giving "English";
        // NGUI also saves the choice in PlayerPrefs under "Language" and loads that language's
        // texts.
        set { _language = string.IsNullOrEmpty(value) ? "English" : value; }
    }

    /// <summary>The key's text in the current language, else in English, else the key itself.</summary>
    public static string Get(string key)
    {
        if (key == null) return null;
        Load();
        if (!_rows.TryGetValue(key, out var row)) return key;
        string text = Column(row, _languages.IndexOf(_language));
        if (string.IsNullOrEmpty(text)) text = Column(row, _languages.IndexOf("English"));
        return string.IsNullOrEmpty(text) ? key : text;
    }

    public static bool Exists(string key)
    {
        Load();
        return key != null && _rows.ContainsKey(key);
    }

    static string Column(string[] row, int index) { return index >= 0 && index < row.Length ? row[index] : null; }

    /// <summary>Reads the table when the asset is first needed or has been loaded anew (the engine's asset cache was reset).</summary>
    static void Load()
    {
        var asset = Resources.Load("Localization", typeof(TextAsset)) as TextAsset;
        if (ReferenceEquals(asset, _asset)) return;
        _asset = asset;
        _languages.Clear();
        _rows.Clear();
        if (asset == null) return;
        var records = ParseCsv(asset.text);
        if (records.Count == 0) return;
        for (int i = 1; i < records[0].Count; i++) _languages.Add(records[0][i].Trim());
        for (int r = 1; r < records.Count; r++)
        {
            var record = records[r];
            if (record.Count == 0 || string.IsNullOrEmpty(record[0])) continue;
            var texts = new string[_languages.Count];
            for (int i = 0; i < texts.Length && i + 1 < record.Count; i++) texts[i] = record[i + 1].Replace("\\n", "\n");
            _rows[record[0].Trim()] = texts;
        }
    }

    /// <summary>Splits CSV text into records: quoted fields may hold commas, doubled quotes and line breaks.</summary>
    static List<List<string>> ParseCsv(string text)
    {
        text = text.Replace("\r\n", "\n");
        var records = new List<List<string>>();
        var record = new List<string>();
        var field = new StringBuilder();
        bool quoted = false, any = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = false;
                continue;
            }
            switch (c)
            {
                case '"': quoted = true; any = true; break;
                case ',': record.Add(field.ToString()); field.Clear(); any = true; break;
                case '\n':
                    if (any || field.Length > 0) record.Add(field.ToString());
                    if (record.Count > 0) records.Add(record);
                    record = new List<string>();
                    field.Clear();
                    any = false;
                    break;
                default: field.Append(c); any = true; break;
            }
        }
        if (any || field.Length > 0) record.Add(field.ToString());
        if (record.Count > 0) records.Add(record);
        return records;
    }
}
