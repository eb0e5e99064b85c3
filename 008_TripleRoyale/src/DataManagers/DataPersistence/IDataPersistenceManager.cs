using UnityEngine;

namespace DataManagers.DataPersistence
{
    public interface IDataPersistenceManager
    {
        /// <summary>
        /// Takes an untyped params array, so each implementation decides the count and order of
        /// arguments.
        /// </summary>
        void SetContent(params object[] arguments);
        bool IsContentLoaded();

        /// <summary>
        /// Called when the arguments for the content are updated.
        /// </summary>
        void ContentUpdate();
    }
}
