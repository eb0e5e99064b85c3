/*
 * Holds a variant's integer name and float probability, and converts lists of variants to and from
 * "name|prob" strings. The probability is written with invariant culture, e.g. name 3 and prob
 * 0.25 give "3|0.25", so the text does not depend on the device locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using common_infra.Unity.UnityExtensions;
using UnityEngine;

public class Variant
{
    public const string DELIMITER_FOR_VARIANTS = "[@]";
    int name;
    float prob;

    public int Name
    {
        get { return name; }
    }

    public float Prob
    {
        get { return prob; }
    }

    private string Serialise()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(name.ToString());
        sb.Append("|");
        sb.Append(prob.ToString(CultureInfo.InvariantCulture));
        return sb.ToString();
    }

    /// <summary>
    /// Expects at least two '|'-separated parts; Int32.TryParse leaves the name at 0 when the first
    /// part isn't a number.
    /// </summary>
    private static Variant Deserialise(string data)
    {
        var splits = data.Split('|');
        Variant variant = new Variant();
        Int32.TryParse(splits[0], out variant.name);
        ParsingExtensions.TryParseToFloat(splits[1], out variant.prob, NumberStyles.Any);
        return variant;
    }

    /// <summary>
    /// Config values carry only the probability, so the caller's index becomes the name.
    /// </summary>
    public static Variant DecodeFromConfig(int index, string value)
    {
        Variant variant = new Variant();
        variant.name = index;
        ParsingExtensions.TryParseToFloat(value, out variant.prob, NumberStyles.Any);
        return variant;
    }

    public static List<string> Serialise(List<Variant> variants)
    {
        List<string> variantStrings = new List<string>();
        foreach (var var in variants)
        {
            variantStrings.Add(var.Serialise());
        }
        return variantStrings;
    }

    public static List<Variant> Deserialise(List<string> variantList)
    {
        List<Variant> variants = new List<Variant>();
        foreach (var var in variantList)
        {
            variants.Add(Deserialise(var));
        }
        return variants;
    }
}
