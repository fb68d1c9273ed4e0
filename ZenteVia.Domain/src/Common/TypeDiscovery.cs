using System.Reflection;

namespace ZenteVia.Domain.Common;

/// <summary>
/// Generic type discovery for SDK extensions.
/// </summary>
public static partial class TypeDiscovery
{
    /// <summary>
    /// Resolves instances from an optional list or discovers them via reflection.
    /// </summary>
    /// <typeparam name="T">Type of instances to resolve</typeparam>
    /// <param name="provided">Optional list of instances</param>
    /// <param name="assembly">Optional assembly to search</param>
    /// <returns>List of instances</returns>
    public static IEnumerable<T> ResolveOrDiscover<T>(this IEnumerable<T>? provided, Assembly? assembly = null)
    {
        if (provided is not null)
        {
            // The sequence is read only once: a collection is used as is, anything else is copied
            // so it is not enumerated twice.
            var providedList = provided as IReadOnlyCollection<T> ?? provided.ToList();
            // An empty list counts the same as no list, so discovery runs instead of returning
            // nothing.
            if (providedList.Count > 0)
            {
                return providedList;
            }
        }

        return CreateInstances<T>(assembly);
    }
}
