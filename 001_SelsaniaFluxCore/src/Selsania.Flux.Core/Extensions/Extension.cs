/*
 * Holds one extension point: a path given at construction and an ArrayList of the codons placed
 * under it. Both members can be replaced through their setters, and nothing here checks either one
 * for null.
 */
using System.Collections;
using Selsania.Flux.Core.Extensions;

namespace Selsania.Flux.Core.Extensions
{
	/// <summary>
	/// Base class for extensions (<see cref="ExtensionTreeNode"/>)
	/// </summary>
	public class Extension
	{
        string _Path;
        public string Path
        {

            get { return _Path; }
            set { _Path = value; }
        
        }

        ArrayList _CodonCollection = new ArrayList();

        public ArrayList CodonCollection
        {

            get { return _CodonCollection; }
            set { _CodonCollection = value; }
        
        }


		public Extension(string path)
		{
			_Path = path;
		}
	}
}
