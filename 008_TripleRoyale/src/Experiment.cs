using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Experiment
{
    #region Public

    public Experiment()
    {
        expName        = "";
        version        = 0;
        gaDim          = -1;
        chosenVariant  = 0;
        iosSwitch      = 1;
        androidSwitch  = 1;
        variants       = new List<Variant>();
    }

    /// <summary>
    /// Name of the experiment
    /// e.g. "layout", "iap"
    /// </summary> 
    public string ExpName { get => expName; set => expName = value; } 
 
    /// <summary>
    /// Name of experiment version, a small int
    /// </summary> 
    public int    Version { get => version; set => version = value; }

    /// <summary>
    /// What GA dimension to track the experiment, if unused set to -1
    /// </summary> 
    public int    GaDim { get => gaDim; set => gaDim = value; }

    /// <summary>
    /// Whether or not this experiment is turned ON or OFF on iOS
    /// </summary> 
    public int IosSwitch { get => iosSwitch; set => iosSwitch = value; }

    /// <summary>
    /// Whether or not this experiment is turned ON or OFF on android
    /// </summary> 
    public int AndroidSwitch { get => androidSwitch; set => androidSwitch = value; }

    /// <summary>
    /// The currently chosen variant
    /// </summary> 
    public int ChosenVariant { get => chosenVariant; set => chosenVariant = value; }

    /// <summary>
    /// List of variants
    /// </summary> 
    public List<Variant> Variants => variants;

    /// <summary>
    /// Decode experiment from live config file
    /// </summary>
    public static Experiment DecodeFromConfig(string expString)
    {
        // Config layout is name:version:gaDim:androidSwitch:iosSwitch:[variants]. Android comes
        // before iOS here, the reverse of the field order.
        String[] parts = expString.Split(':');

        // we have something
        if (parts.Length >= 6)
        {
            Experiment exp = new Experiment();
            exp.expName = parts[0];
            // A failed parse leaves 0 in the field, not the constructor default.
            Int32.TryParse(parts[1], out exp.version);
            Int32.TryParse(parts[2], out exp.gaDim);
            Int32.TryParse(parts[3], out exp.androidSwitch);
            Int32.TryParse(parts[4], out exp.iosSwitch);

            // parsing variants
            String[] variantStrings = parts[5].Substring(1,parts[5].Length-2).Split(',');
            for (int i = 0; i < variantStrings.Length; i++)
            {
                Variant v = Variant.DecodeFromConfig(i, variantStrings[i]);
                exp.variants.Add(v);
            }

            return exp;
        }

        // return null if not succsessfully parsed a config
        return null;
    }

    /// <summary>
    /// Decode experiment from user's save file (PSDATA)
    /// </summary>/
    public static Experiment DecodeFromUser(string expString)
    {
        String[] parts = expString.Split(':');

        // we have something
        if (parts.Length >= 3)
        {
            Experiment exp = new Experiment();
            exp.expName = parts[0];
            Int32.TryParse(parts[1], out exp.version);
            Int32.TryParse(parts[2], out exp.chosenVariant);
            return exp;
        }

        // return null if not succsessfully parsed a config
        return null;
    }

    /// <summary>
    /// Return false if this experiment is switched off
    /// </summary>
    public bool CheckAllowed()
    {
        bool allowed = true;

        // -1 means not initialised
        if (version < 0)
        {
            return true;
        }

        // switch the experiment
        if (Application.platform == RuntimePlatform.Android && androidSwitch != 1)
        {
            allowed = false;
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer && iosSwitch != 1)
        {
            allowed = false;
        }

        return allowed;
    }

    /// <summary>
    /// Get the chose variant of this experiment, 0 is the default variant
    /// </summary>
    public int GetChosenVariant()
    {
        // A switched-off test always reports 0, whatever is stored.
        if (!CheckAllowed())
            return 0;

        if (chosenVariant == 0)
            return 0;
        else
            return chosenVariant;
    }

    /// <summary>
    /// Serialise an experiment into a string
    /// </summary>
    public string Serialise()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(expName);
        // Saved fields are separated by ';', while Deserialise reads them by fixed position. Names
        // or variant text that contain ';' would shift every later field.
        sb.Append(";");
        sb.Append(version.ToString());
        sb.Append(";");

        // serialse variants (which is a list of special object),
        // we can convert a list of special object into a list of string, then
        // into a long string, then append that string to current output
        string variantString = PSUtil.ConvertStringListToString(Variant.Serialise(this.variants), "[@]");
        sb.Append(variantString);
        sb.Append(";");

        sb.Append(chosenVariant.ToString());
        sb.Append(";");

        sb.Append(gaDim.ToString());
        sb.Append(";");

        // The order is Android then iOS, and Deserialise must read them in that same order.
        sb.Append(androidSwitch.ToString());
        sb.Append(";");
        sb.Append(iosSwitch.ToString());

        return sb.ToString();
    }

    /// <summary>
    /// Deserialise experiment from string
    /// </summary>
    public static Experiment Deserialise(string data)
    {
        // Fewer than seven parts throws an index error. No null is returned, unlike the Decode
        // methods.
        string[] parts = data.Split(';');

        Experiment exp = new Experiment();
        exp.expName = parts[0];
        Int32.TryParse(parts[1], out exp.version);
        exp.variants = Variant.Deserialise(PSUtil.ConvertStringToStringList(parts[2], "[@]"));
        Int32.TryParse(parts[3], out exp.chosenVariant); 
        Int32.TryParse(parts[4], out exp.gaDim);

        Int32.TryParse(parts[5], out exp.androidSwitch);
        Int32.TryParse(parts[6], out exp.iosSwitch);

        return exp;
    }

    /// <summary>
    /// Randomly allocate a variant to apply for this session
    /// </summary>
    public int AllocateVariant()
    {
        if (!CheckAllowed())
            return 0;

        float    cummulativeProb = 0;
        int      chosenVariant   = 0;
        float    chosenProb      = (float)PSUtil.randomObj.NextDouble();

        // Weighted pick: the running sum of Prob is compared with a roll in [0,1). Example:
        // weights 0.3 and 0.7 with a roll of 0.5 pick the second variant.
        for (; chosenVariant < variants.Count; chosenVariant++)
        {
            cummulativeProb += variants[chosenVariant].Prob;
            if (chosenProb < cummulativeProb)
                break;
        }

        // If the weights sum to less than the roll, or the list is empty, no variant is hit and
        // the player gets 0.
        if (chosenVariant == variants.Count)
            this.chosenVariant = 0;
        else
            this.chosenVariant = variants[chosenVariant].Name;

        return this.chosenVariant;
    }

    /// <summary>
    /// Force this variant to be the chosen one, just like property but with a return :p
    /// </summary>
    public int AssignVariant(int variant)
    {
        chosenVariant = variant;
        return variant;
    }

    /// <summary>
    /// Reallocate the chosen variant of this experiment
    /// </summary>
    public int ReallocateVariant(Experiment oldExperiment)
    {
        if (!CheckAllowed())
            return 0;

        int          oldChosenVariant = oldExperiment.GetChosenVariant();
        List<Variant> oldVarients     = oldExperiment.Variants;

        // Both lists are indexed by the old chosen variant, and an index missing from a list counts
        // as weight 0. The chosen value is treated as a list
        // index here, whereas AllocateVariant stores a variant Name.
        float oldVariantProb = oldChosenVariant < oldVarients.Count ? oldVarients[oldChosenVariant].Prob : 0;
        float newVariantProb = oldChosenVariant < variants.Count ? variants[oldChosenVariant].Prob : 0;
        bool  variantRemoved = oldChosenVariant >= variants.Count;

        // The user's variant has more weight in the newly released experiment, so we keep the variant
        if (newVariantProb >= oldVariantProb && !variantRemoved)
        {
            chosenVariant = oldChosenVariant;
        }

        // The user's variant has less weight, so we need to dice roll again
        else
        {
            // What's the chance of diceroll again
            float diceRollAgainChance = (float)PSUtil.randomObj.NextDouble();
            // Fraction of the old weight this variant lost, relative to its old weight. Example:
            // old 0.30, new 0.25 gives (0.30-0.25)/0.30 ≈ 0.167, so about one user in six is
            // moved. The old weight can be zero only when the variant is missing from the new
            // config, and such a user is always re-rolled.
            float variantDropChance   = (oldVariantProb - newVariantProb) / oldVariantProb;

            // Execute re-diceroll, w8 4 it...
            if (variantRemoved || diceRollAgainChance < variantDropChance)
            {
                // This is a diceroll between the 2 sets of variants after the drop
                // E.g Original:       A1: 30%  A2: 70%
                //     User's variant: A1
                //     after drop:     A1: 25%  A2: 55%  Else: 20%

                // First, we convert each variant into points
                float myDiceRoll = (float)PSUtil.randomObj.NextDouble();
                // The longer list is walked so that variants added or removed in the new config
                // are included, with a missing side counted as weight 0.
                int   maxListLength  = variants.Count > oldVarients.Count ? variants.Count : oldVarients.Count;
                float totalPoint = 0;
                List<Dictionary<string, float>> diceRollingPool = new List<Dictionary<string, float>>();
                for (int i = 0; i < maxListLength; i++)
                {
                    float newProb = 0;
                    float oldProb = 0;

                    if (oldVarients.Count > i)
                    {
                        oldProb = oldVarients[i].Prob;
                    }
                    if (variants.Count > i)
                    {
                        newProb = variants[i].Prob;
                    }
                    // OK we got the OLD prob and NEW prob of an index, is it upgrade or downgrade ?
                    float point = newProb - oldProb;

                    // it is a new variant or an upgrade
                    if (point > 0)
                    {
                        totalPoint += point;

                        // draw a circle of diceroll, where i is the index of the variant this circle represents
                        Dictionary<string, float> circle = new Dictionary<string, float>();
                        circle["v"] = i;
                        circle["d"] = point;
                        diceRollingPool.Add(circle);
                    }
                }

                // we have the array of possible points now, time to re-map the weights, then diceroll
                float movedPoint = 0;
                bool  rollFound  = false;
                for (int i = 0; i < diceRollingPool.Count; i++)
                {
                    Dictionary<string, float> circle = diceRollingPool[i];

                    // Gains are normalised so they sum to 1. Example: gains of 0.05 and 0.15 map
                    // to 0.25 and 0.75 of the roll.
                    float mappedPoint = circle["d"] / totalPoint;
                    movedPoint        += mappedPoint;

                    if (movedPoint >= myDiceRoll)
                    {
                        // Here the result is a list index taken from the pool, not a variant Name.
                        chosenVariant = (int)circle["v"];
                        rollFound     = true;
                        break;
                    }
                }

                /// The while roll result is we don't have a choice !? Need to check again
                /// just to be safe
                if (!rollFound)
                {
                    // With an empty pool no variant gained weight, so the player falls back to 0.
                    // A non-empty pool can reach this only through float rounding leaving the
                    // running sum just below the roll, and then the last entry is taken.
                    if (diceRollingPool.Count == 0)
                    {
                        this.chosenVariant = 0;
                    }
                    else
                    {
                        this.chosenVariant = (int)diceRollingPool[diceRollingPool.Count - 1]["v"];
                    }
                }

            }

            // No need to re-diceroll, we simply keep that user's variant
            else
            {
                chosenVariant = oldChosenVariant;
            }
        }

        return chosenVariant;
    }

    /// <summary>
    /// Track this experiment to GA
    /// </summary>
    public void TrackExperiment()
    {
        int chosenVariant = GetChosenVariant();
        string variantToken = "control";
        // Variants beyond 8 or below 0 are all reported as "default".
        switch (chosenVariant)
        {
            case 0:
                variantToken = "control";
            break;
            case 1:
                variantToken = "var1";
                break;
            case 2:
                variantToken = "var2";
                break;
            case 3:
                variantToken = "var3";
                break;
            case 4:
                variantToken = "var4";
                break;
            case 5:
                variantToken = "var5";
                break;
            case 6:
                variantToken = "var6";
                break;
            case 7:
                variantToken = "var7";
                break;
            case 8:
                variantToken = "var8";
                break;
            default:
                variantToken = "default";
                break;
        }
        // A test that is switched off is tracked as "control".
        Track.TrackCounter("experiment", ExpName, version.ToString(), variantToken);
    }

    #endregion

    #region Private

    private string expName;
    private int version;
    private int gaDim;
    private int chosenVariant;

    private int iosSwitch;
    private int androidSwitch;

    private List<Variant> variants;

    #endregion
}
