using System.Collections;

namespace Selsania.Flux.Core.Systems.Workflow.Info
{
    /// <summary>
    /// This class is used to hold a list of WorkflowDataDictionaries
    /// </summary>
    public class WorkflowDataDictionaryDescriptor : ArrayList
    {
        /// <summary>
        /// Add a key/description pair
        /// </summary>
        /// <param name="KeyName"></param>
        /// <param name="KeyDescription"></param>
        public void Add(string KeyName, string KeyDescription)
        {
            WorkflowDataDictionary dic = new WorkflowDataDictionary();
            dic.KeyName = KeyName;
            dic.KeyDescription = KeyDescription;
            // dic is a single object, so this calls ArrayList.Add(object), not this two-string
            // overload. Duplicate key names are not checked.
            this.Add(dic);
        }
    }

    /// <summary>
    /// A plain key/description pair. Both values stay null until set.
    /// </summary>
    public class WorkflowDataDictionary
    {
        private string _KeyName;
        private string _KeyDescription;

        public string KeyName { get { return _KeyName; } set { _KeyName = value; } }
        public string KeyDescription { get { return _KeyDescription; } set { _KeyDescription = value; } }
    }
}
