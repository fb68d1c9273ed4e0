using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ZenteVia.Presentation.Collections;

/// <summary>
/// A hash set that reports its changes: adding or removing an item raises CollectionChanged (Add or
/// Remove) and a Count change; Clear raises Reset. Calls that change nothing raise nothing.
/// </summary>
public class ObservableHashSet<T> : IReadOnlySet<T>, INotifyCollectionChanged, INotifyPropertyChanged
{
    private readonly HashSet<T> _items;

    public ObservableHashSet()
    {
        _items = [];
    }

    public ObservableHashSet(IEnumerable<T> items)
    {
        // Duplicates in items collapse into one entry. The constructor raises no events.
        _items = new HashSet<T>(items);
    }

    public event NotifyCollectionChangedEventHandler? CollectionChanged;

    public event PropertyChangedEventHandler? PropertyChanged;

    public int Count => _items.Count;

    public bool Add(T item)
    {
        // Adding an item that is already present returns false and raises nothing.
        if (!_items.Add(item)) return false;
        OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
        return true;
    }

    public bool Remove(T item)
    {
        if (!_items.Remove(item)) return false;
        OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
        return true;
    }

    public void Clear()
    {
        // Clearing an empty set raises no Reset.
        if (_items.Count == 0) return;
        _items.Clear();
        OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public bool Contains(T item) => _items.Contains(item);

    /// <summary>
    /// The public struct enumerator lets foreach run without boxing. As with HashSet, changing the
    /// set during enumeration throws.
    /// </summary>
    public HashSet<T>.Enumerator GetEnumerator() => _items.GetEnumerator();

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

    public bool IsSubsetOf(IEnumerable<T> other) => _items.IsSubsetOf(other);

    public bool IsSupersetOf(IEnumerable<T> other) => _items.IsSupersetOf(other);

    public bool IsProperSupersetOf(IEnumerable<T> other) => _items.IsProperSupersetOf(other);

    public bool IsProperSubsetOf(IEnumerable<T> other) => _items.IsProperSubsetOf(other);

    public bool Overlaps(IEnumerable<T> other) => _items.Overlaps(other);

    public bool SetEquals(IEnumerable<T> other) => _items.SetEquals(other);

    private void OnChanged(NotifyCollectionChangedEventArgs args)
    {
        // Both events fire after the set has changed, so handlers see the new contents; Count's
        // PropertyChanged comes first.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
        CollectionChanged?.Invoke(this, args);
    }
}

/// <summary>
/// Factory methods for <see cref="ObservableHashSet{T}"/>.
/// </summary>
public static class ObservableHashSet
{
    /// <summary>
    /// Duplicate arguments collapse, and Create() with no arguments gives an empty set.
    /// </summary>
    public static ObservableHashSet<T> Create<T>(params T[] items) => new(items);
}
