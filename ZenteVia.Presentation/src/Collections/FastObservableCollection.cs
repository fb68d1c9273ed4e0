using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ZenteVia.Presentation.Collections;

/// <summary>
/// ObservableCollection with batch update support via <see cref="SuppressNotifications"/>.
///
/// <para><b>AddRange / ReplaceAll</b> add to the underlying list directly instead of
/// calling base.Add() per item, which would fire CollectionChanged after EVERY insertion.</para>
///
/// <para>When <see cref="SuppressNotifications"/> = true, ALL mutations just set
/// <see cref="_hasPendingChanges"/>. Setting it back to false fires a single
/// CollectionChanged(Reset) if there were pending changes.</para>
///
/// <para>Usage in hot paths:
/// <code>
/// Shapes.SuppressNotifications = true;   // defer all CollectionChanged events
/// Shapes.Add(shape1);                    // mutates list, no event yet
/// Shapes.RemoveAt(5);                     // mutates list, no event yet
/// Shapes.AddRange(shapes);                // mutates list in bulk, no event yet
/// Shapes.SuppressNotifications = false;  // ONE Reset event — canvas re-renders once
/// </code></para>
/// </summary>
public class FastObservableCollection<T> : ObservableCollection<T>
{
    /// <summary>
    /// When true, collection mutations just set <see cref="_hasPendingChanges"/> — triggering
    /// no OnCollectionChanged events.
    /// </summary>
    private bool _suppressNotifications;
    /// <summary>
    /// Set by any change made while notifications are off; cleared when the single Reset is raised.
    /// </summary>
    private bool _hasPendingChanges;

    public FastObservableCollection() : base() { }
    public FastObservableCollection(IEnumerable<T> collection) : base(collection) { }
    /// <summary>
    /// This goes to the ObservableCollection constructor that takes a List.
    /// </summary>
    public FastObservableCollection(List<T> list) : base(list) { }

    /// <summary>
    /// Batch suppression. When true, add/remove/insert/set/clear operations do NOT fire
    /// CollectionChanged — they just set the internal <see cref="_hasPendingChanges"/>
    /// flag. When transitioning back to false, if there were pending changes, fires ONE
    /// CollectionChanged(Reset) event.
    /// </summary>
    public bool SuppressNotifications
    {
        get => _suppressNotifications;
        set
        {
            // Setting the same value again does nothing, so a repeated false raises no extra
            // Reset.
            if (_suppressNotifications == value) return;
            _suppressNotifications = value;
            // Fire one Reset on deactivation if there were pending changes
            // (whether from AddRange, RemoveAt, ClearItems, or SetItem)
            if (!_suppressNotifications && _hasPendingChanges)
            {
                // The flag is cleared before raising, so a handler that changes the collection
                // again begins a new pending state.
                _hasPendingChanges = false;
                RaiseResetNotifications();
            }
        }
    }

    /// <summary>
    /// Sets SuppressNotifications = true until the returned scope is disposed, which restores
    /// the previous state.
    /// </summary>
    public IDisposable DeferNotifications()
    {
        return new DeferResetScope(this);
    }

    /// <summary>
    /// Scope helper for <see cref="DeferNotifications"/> — sets SuppressNotifications = true,
    /// restores the previous state on Dispose. Use a using block around the batch section.
    /// </summary>
    private sealed class DeferResetScope : IDisposable
    {
        private readonly FastObservableCollection<T> _owner;
        private readonly bool _prevState;

        public DeferResetScope(FastObservableCollection<T> owner)
        {
            _owner = owner;
            // The earlier state is saved, so nested scopes do not end an outer batch early.
            _prevState = owner.SuppressNotifications;
            owner.SuppressNotifications = true;
        }

        public void Dispose()
        {
            // A Reset is raised only when this restores false and changes are pending.
            _owner.SuppressNotifications = _prevState;
        }
    }

    // ── Single-item operations (notifications gated when suppressed) ─────────

    protected override void SetItem(int index, T item)
    {
        if (_suppressNotifications)
        {
            // Direct list access — no CollectionChanged. Track pending change so the
            // batch-complete toggle fires ONE Reset when drained.
            Items[index] = item;
            _hasPendingChanges = true;
        }
        else
            base.SetItem(index, item);
    }

    protected override void InsertItem(int index, T item)
    {
        if (_suppressNotifications)
        {
            Items.Insert(index, item);
            _hasPendingChanges = true;
        }
        else
            base.InsertItem(index, item);
    }

    protected override void RemoveItem(int index)
    {
        if (_suppressNotifications)
        {
            Items.RemoveAt(index);
            _hasPendingChanges = true;
        }
        else
            base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
        if (_suppressNotifications)
        {
            Items.Clear();
            _hasPendingChanges = true;
        }
        else
            base.ClearItems();
    }

    // ── Bulk operations ──────────────────────────────────────────────────────

    /// <summary>
    /// Adds multiple items without firing CollectionChanged for each one.
    /// Calls <see cref="RaiseResetNotifications"/> once at the end unless notifications
    /// are suppressed.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // Throws if a CollectionChanged handler is changing this collection while it is still
        // handling an event.
        CheckReentrancy();

        // The items are copied to a list once, so a lazy sequence is read only a single time and
        // can be counted.
        var itemsList = items as IList<T> ?? items.ToList();
        // An empty range raises no event and marks nothing as pending.
        if (itemsList.Count == 0) return;

        if (_suppressNotifications)
        {
            foreach (var item in itemsList) Items.Add(item);
            _hasPendingChanges = true;
        }
        else
        {
            foreach (var item in itemsList) Items.Add(item);
            RaiseResetNotifications();
        }
    }

    /// <summary>
    /// Replaces all items in one batch, raising one reset notification at the end
    /// (unless notifications are suppressed, in which case the change is marked pending).
    /// </summary>
    public void ReplaceAll(IEnumerable<T> newItems)
    {
        ArgumentNullException.ThrowIfNull(newItems);
        CheckReentrancy();
        // Clears first and raises a Reset even when the new items are empty, since clearing alone
        // is a change.
        Items.Clear();
        foreach (var item in newItems) Items.Add(item);
        if (!_suppressNotifications)
            RaiseResetNotifications();
        else
            _hasPendingChanges = true;
    }

    // ── Reset helpers ────────────────────────────────────────────────────────

    /// <summary>
    /// Raises the Count / indexer property notifications and a CollectionChanged(Reset).
    /// </summary>
    public void RaiseResetNotifications()
    {
        // Count and the indexer are raised as well because the direct Items changes above skip the
        // base class's property notices.
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
