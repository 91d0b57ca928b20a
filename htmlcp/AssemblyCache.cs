/*
 * Maps an int hash to a compiled Assembly: GetAssembly returns null for an unknown hash, and
 * PutAsembly replaces any assembly already stored under that hash.
 */
using System.Collections.Generic;
using System.Reflection;

namespace HTMLCP
{
    /// <summary>
    /// Compiled pages by the hash of their code.
    /// </summary>
    public class AssemblyCache
    {
        private Dictionary<int, Assembly> Cache = new Dictionary<int, Assembly>();

        public Assembly GetAssembly(int hash)
        {
            Assembly assembly;
            return Cache.TryGetValue(hash, out assembly) ? assembly : null;
        }

        public void PutAsembly(int hash, Assembly assembly)
        {
            Cache[hash] = assembly;
        }
    }
}
