/*
 * Serializable record of one process: the only constructor copies its five arguments into public
 * settable properties, so every value is supplied when an instance is built.
 */
using System;

namespace Utility.Model
{
    [Serializable]
    public class ProcessDetailsModel
    {
        #region Constructor

        public ProcessDetailsModel(string _name, string _packageName, string _type, int _pid, string _uid)
        {
            // Nothing is checked here, so the string fields can be null.
            pid = _pid;
            uid = _uid;
            name = _name;
            packageName = _packageName;
            type = _type;
        }

        #endregion Constructor

        #region Properties

        public int pid { get; set; }

        public string uid { get; set; }

        public string name { get; set; }

        public string packageName { get; set; }

        public string type { get; set; }

        #endregion Properties
    }
}
