/*
 * String helpers. One turns a MIB enumeration syntax into numbered labels, two open a string or a
 * file as a stream, and the rest pull module names or a syntax symbol out of a parser error
 * message for MibManager.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace Renlaza.MibBrowser.Common;

public static class StringExtension
{
    public static Dictionary<string, string>? GetEnumValues(this string syntax)
    {
        Dictionary<string, string> values = null;
        // Drops punctuation together with the digits and parentheses after it. For example,
        // "INTEGER { up(1), down(2) }" becomes "INTEGER  up down ". Splitting and removing the
        // empty pieces and the first word leaves up and down, each keyed by the number written
        // after it in the syntax, or by its position when it has none.
        var cleanedStr = Regex.Replace(syntax, @"[^0-9a-zA-Z: -]+[(0-9)]*", "");
        var pieces = cleanedStr.Split(" ");
        // Two pieces or fewer return null, not an empty dictionary.
        if (pieces.Length > 2)
        {
            values = new Dictionary<string, string>();
            pieces = pieces.Where(u => u != "" && u != pieces[0]).ToArray();
            var i = 1;
            foreach (var piece in pieces)
            {
                var number = Regex.Match(syntax, $@"\b{Regex.Escape(piece)}\s*\(\s*(-?\d+)\s*\)");
                values.Add(number.Success ? number.Groups[1].Value : i.ToString(), piece);
                i++;
            }
        }

        return values;
    }

    public static Stream ToStream(this string str)
    {
        var stream = new MemoryStream();
        var writer = new StreamWriter(stream);
        writer.Write(str);
        // The writer is flushed but not disposed, so the stream stays open and the caller owns it.
        writer.Flush();
        stream.Position = 0;
        return stream;
    }

    public static Stream GetFileStream(this string filePath)
    {
        if (File.Exists(filePath))
        {
            return new FileStream(filePath, FileMode.Open, FileAccess.Read);
        }

        // Only an existing path opens, read-only; otherwise the missing path is reported in the
        // exception.
        throw new FileNotFoundException("The specified file was not found.", filePath);
    }

    public static string GetSyntaxMib(this string input)
    {
        // Prefers the last angle-bracketed name, so "x <A> y <B>" gives B. MibManager calls this
        // only when GetModulesMib found no brackets, so there the syntax match decides.
        string result = EvaluateModule(input);
        if (string.IsNullOrEmpty(result))
        {
            result = EvaluateSyntax(input);
        }

        return result;
    }

    public static List<string> GetModulesMib(this string input)
    {
        var regex = new Regex(@"<([^>]+)>");
        var matches = regex.Matches(input);
        var dependency = new List<string>();
        if (matches.Count > 0)
        {
            // Every angle-bracketed name is returned in order; no brackets gives an empty list,
            // never null.
            dependency = matches.Select(u => u.Groups[1].Value).ToList();
        }

        return dependency;
    }

    private static string EvaluateSyntax(string input)
    {
        // Case-insensitive and brackets optional, so "SYNTAX Counter32" gives Counter32.
        var regex = new Regex(@"(?i)syntax\s+<?(\w+)>?");
        var match = regex.Match(input);
        var definition = string.Empty;

        if (match.Success)
        {
            definition = match.Groups[1].Value;
        }

        return definition;
    }

    private static string EvaluateModule(string input)
    {
        var regex = new Regex(@"<([^>]+)>");
        var matches = regex.Matches(input);
        var result = string.Empty;

        if (matches.Count > 0)
        {
            result = matches[matches.Count - 1].Groups[1].Value;
        }

        return result;
    }
}
