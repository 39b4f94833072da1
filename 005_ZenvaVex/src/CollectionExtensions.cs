using System.Collections.Generic;
using System.Linq;

namespace ZenvaVex
{
    internal static class CollectionExtensions
    {
        /// <summary>A new list with the items of source as TTarget (an interface or base type of TSource).</summary>
        public static ICollection<TTarget> CopyTo<TTarget, TSource>(this ICollection<TSource> source) where TSource : TTarget
            => source.Select(item => (TTarget)item).ToList();
    }
}
