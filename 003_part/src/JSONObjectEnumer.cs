/*
 * Lets a foreach walk a JSONObject's children, by index for arrays and through the keys list for
 * objects.
 */
using System.Collections;

public class JSONObjectEnumer : IEnumerator
{
	public JSONObject _jobj;

	// Enumerators are positioned before the first element
	// until the first MoveNext() call.
	private int position = -1;

	public JSONObjectEnumer(JSONObject mediationJsonObject)
	{
		_jobj = mediationJsonObject;
	}

	public bool MoveNext()
	{
		position++;
		return (position < _jobj.Count);
	}

	public void Reset()
	{
		position = -1;
	}

	object IEnumerator.Current => Current;

	/// <summary>
	/// Read this only after MoveNext returns true; otherwise the index is -1 or past Count.
	/// </summary>
	public JSONObject Current
	{
		get
		{
			if (_jobj.IsArray)
			{
				return _jobj[position];
			}
			else
			{
				string key = _jobj.keys[position];
				return _jobj[key];
			}

		}
	}
}
