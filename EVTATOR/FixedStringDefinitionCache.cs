/*
 * Memoizes a string resolver behind 64-byte fixed-string keys. The first TryGet for an id calls
 * the resolver and stores the result, even a null one. Later lookups of that id, whether it was
 * found or not, skip the resolver until Clear empties the cache.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace EVTATOR
{
    /// <summary>
    /// Caches definitions resolved by fixed-string id, including ids that resolve to nothing.
    /// </summary>
    internal sealed class FixedStringDefinitionCache<TDefinition> where TDefinition : class
    {
        private readonly Func<string, TDefinition> resolver;
        private readonly Dictionary<FixedString64Bytes, TDefinition> definitions = new();

        public FixedStringDefinitionCache(Func<string, TDefinition> resolver)
        {
            this.resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
        }

        public bool TryGet(FixedString64Bytes id, out TDefinition definition)
        {
            if (definitions.TryGetValue(id, out definition))
            {
                // A cached null reports false without calling the resolver again, so an unknown id
                // is resolved only once.
                return definition != null;
            }

            definition = resolver(id.ToString());
            definitions.Add(id, definition);
            return definition != null;
        }

        public void Clear()
        {
            definitions.Clear();
        }
    }
}
