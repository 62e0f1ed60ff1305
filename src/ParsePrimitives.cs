/*
 * Each parser asks the shared Numbers helper for exactly as many floats as its type has, then
 * builds the value from them in order (x, y, z, w or r, g, b, a). Numbers are read with the
 * invariant culture, so the decimal point is always '.', and malformed numbers throw
 * FormatException.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reads back the text Unity's ToString gives for vectors, quaternions and colours, e.g.
/// "(1.0, 2.0, 3.0)" or "RGBA(1.000, 0.500, 0.000, 1.000)", as ConfigManager stores them.
/// </summary>
public static class ParsePrimitives
{
    private static float[] Numbers(string text, int count)
    {
        int open = text.IndexOf('(');
        int close = text.LastIndexOf(')');
        // Takes the text between the first '(' and the last ')', or the whole text when no such
        // pair exists, so a prefix such as RGBA is skipped; "RGBA(1, 0.5, 0, 1)" gives "1, 0.5, 0,
        // 1".
        string inner = open >= 0 && close > open ? text.Substring(open + 1, close - open - 1) : text;
        float[] numbers = inner.Split(',').Select(n => float.Parse(n.Trim(), CultureInfo.InvariantCulture)).ToArray();
        if (numbers.Length != count)
        {
            throw new FormatException("Expected " + count + " numbers in \"" + text + "\"");
        }
        return numbers;
    }

    public static Vector2 ParseVector2(string text)
    {
        float[] n = Numbers(text, 2);
        return new Vector2(n[0], n[1]);
    }

    public static Vector3 ParseVector3(string text)
    {
        float[] n = Numbers(text, 3);
        return new Vector3(n[0], n[1], n[2]);
    }

    public static Vector4 ParseVector4(string text)
    {
        float[] n = Numbers(text, 4);
        return new Vector4(n[0], n[1], n[2], n[3]);
    }

    public static Quaternion ParseQuaternion(string text)
    {
        float[] n = Numbers(text, 4);
        return new Quaternion(n[0], n[1], n[2], n[3]);
    }

    public static Color ParseColor(string text)
    {
        float[] n = Numbers(text, 4);
        return new Color(n[0], n[1], n[2], n[3]);
    }
}
