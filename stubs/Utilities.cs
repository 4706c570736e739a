// Stand-in for the host's Telerik.Utilities assembly, which can't be had: type resolution by name.
using System;

namespace Telerik.Utilities
{
    public static class TypeResolutionService
    {
        /// <summary>The type of an assembly-qualified name, or null when it can't be found.</summary>
        public static Type ResolveType(string name)
        {
            return Type.GetType(name);
        }
    }
}
