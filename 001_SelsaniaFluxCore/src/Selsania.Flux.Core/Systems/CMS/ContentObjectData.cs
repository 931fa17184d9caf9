using Selsania.Flux.Core.Collections;

namespace Selsania.Flux.Core.Systems.CMS
{
    /// <summary>
    /// Named string values of a content type; a missing key reads as "".
    /// </summary>
    public class ContentObjectData : BaseDictionary
    {
        public void Add(string Key, string Value)
        {
            this[Key] = Value;
        }
    }
}
