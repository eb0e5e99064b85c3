// Stand-in for OSA (Com.TheFallenGames.OSA.CustomParams): parameters with an item prefab and a data list.
using System;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.Core;

namespace Com.TheFallenGames.OSA.CustomParams
{
    [Serializable]
    public class BaseParamsWithPrefabAndData<TData> : BaseParamsWithPrefab
    {
        /// <summary>The items' models; the adapter reads them, changing the list does not refresh the views.</summary>
        public List<TData> Data { get; } = new List<TData>();
    }
}
