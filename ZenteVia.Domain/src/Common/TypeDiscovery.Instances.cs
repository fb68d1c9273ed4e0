using System.Reflection;

namespace ZenteVia.Domain.Common;

public static partial class TypeDiscovery
{
    /// <summary>
    /// Creates one instance of every concrete, non-generic class in <paramref name="assembly"/>
    /// (default: the assembly of <typeparamref name="T"/>) that is assignable to
    /// <typeparamref name="T"/> and has a public parameterless constructor, ordered by full name.
    /// </summary>
    public static IEnumerable<T> CreateInstances<T>(Assembly? assembly = null)
    {
        assembly ??= typeof(T).Assembly;

        Type?[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            types = ex.Types;
        }

        return types
            .OfType<Type>()
            .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                        && typeof(T).IsAssignableFrom(t)
                        && t.GetConstructor(Type.EmptyTypes) is not null)
            .OrderBy(t => t.FullName, StringComparer.Ordinal)
            .Select(t => (T)Activator.CreateInstance(t)!)
            .ToList();
    }
}
