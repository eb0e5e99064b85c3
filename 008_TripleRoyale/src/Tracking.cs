/*
 * A plain record of tracking strings plus a numeric id, converted to and from a JSONObject and to
 * and from a colon-separated string used for offline storage. The two forms do not carry the same
 * fields: the JSON output has twelve fields but no TrackId, the JSON constructor reads back ten of
 * them, and the colon string carries all thirteen values in a fixed order that the string
 * constructor reads back by position.
 */
using System;
using System.Text;
using UnityEngine;

public class Tracking
{
    /// <summary>
    /// Backing fields for the string properties below; the JSON and colon-string code reads and
    /// writes these directly.
    /// </summary>
    private string rid, k, p, c, o, f, g, s, b, cc, oid, co;
    private int trackId;

    #region Getter & Setters
    
    public string Rid
    {
        get
        {
            return rid;
        }

        set
        {
            rid = value;
        }
    }

    public string K
    {
        get
        {
            return k;
        }

        set
        {
            k = value;
        }
    }

    public string P
    {
        get
        {
            return p;
        }

        set
        {
            p = value;
        }
    }

    public string C
    {
        get
        {
            return c;
        }

        set
        {
            c = value;
        }
    }

    public string O
    {
        get
        {
            return o;
        }

        set
        {
            o = value;
        }
    }

    public string F
    {
        get
        {
            return f;
        }

        set
        {
            f = value;
        }
    }

    public string G
    {
        get
        {
            return g;
        }

        set
        {
            g = value;
        }
    }

    public string S
    {
        get
        {
            return s;
        }

        set
        {
            s = value;
        }
    }

    public string B
    {
        get
        {
            return b;
        }

        set
        {
            b = value;
        }
    }

    public string Cc
    {
        get
        {
            return cc;
        }

        set
        {
            cc = value;
        }
    }

    public string Oid
    {
        get
        {
            return oid;
        }

        set
        {
            oid = value;
        }
    }

    public string Co
    {
        get
        {
            return co;
        }

        set
        {
            co = value;
        }
    }

    /// <summary>
    /// Sent only in the colon-separated form, as its last part.
    /// </summary>
    public int TrackId
    {
        get
        {
            return trackId;
        }

        set
        {
            trackId = value;
        }
    }

    #endregion

    #region Constructors

    public Tracking()
    {
        
    }

    /// <summary>
    /// Reads ten fields; b, rid and trackId are left unset.
    /// </summary>
    public Tracking(JSONObject j)
    {
        k = j.GetField("k").str;
        p = j.GetField("p").str;
        c = j.GetField("c").str;
        o = j.GetField("o").str;
        f = j.GetField("f").str;
        g = j.GetField("g").str;
        s = j.GetField("s").str;
        co = j.GetField("co").str;
        oid = j.GetField("oid").str;
        cc = j.GetField("cc").str;
    }

    #endregion

    #region JSON stuff 
    
    /// <summary>
    /// Writes every string field, including b and rid, but not trackId.
    /// </summary>
    public JSONObject GetJsonObj()
    {
        JSONObject json = new JSONObject();
        json.AddField("k", k);
        json.AddField("p", p);
        json.AddField("c", c);
        json.AddField("o", o);
        json.AddField("f", f);
        json.AddField("g", g);
        json.AddField("s", s);
        json.AddField("co", co);
        json.AddField("oid", oid);
        json.AddField("cc", cc);
        json.AddField("b", b);
        json.AddField("rid", rid);

        return json;
    }

    #endregion

    #region compressed string - Add for offline upload

    /// <summary>
    /// The order here must match the indices in the string constructor. A null field adds nothing,
    /// so it comes back as an empty string.
    /// </summary>
    public string GetCompressedString()
    {
        System.Text.StringBuilder sb = new StringBuilder ();
        sb.Append(rid);
        sb.Append(':');
        sb.Append(k);
        sb.Append(':');
        sb.Append(p);
        sb.Append(':');
        sb.Append(c);
        sb.Append(':');
        sb.Append(o);
        sb.Append(':');
        sb.Append(f);
        sb.Append(':');
        sb.Append(g);
        sb.Append(':');
        sb.Append(s);
        sb.Append(':');
        sb.Append(b);
        sb.Append(':');
        sb.Append(cc);
        sb.Append(':');
        sb.Append(oid);
        sb.Append(':');
        sb.Append(co);
        sb.Append(':');
        sb.Append(trackId);
        return sb.ToString();
    }

    #endregion

    #region Constructors For offline upload

    public Tracking(string compressedString)
    {
        
        // Relies on exactly the thirteen-part layout from GetCompressedString. A colon inside any
        // field shifts every later part, and fewer than thirteen parts throws an index error.
        string[] data =  compressedString.Split(':');
        rid = data[0];
        k = data[1];
        p = data[2];
        c = data[3];
        o = data[4];
        f = data[5];
        g = data[6];
        s = data[7];
        b = data[8];
        cc = data[9];
        oid = data[10];
        co = data[11];
        // Convert.ToInt32 throws if the last part is not a valid integer.
        trackId = System.Convert.ToInt32(data[12]);
    }

    #endregion

}
