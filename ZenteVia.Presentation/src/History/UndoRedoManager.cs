/*
 * Keeps an undo stack and a redo stack of editor snapshots under one lock, capped at a fixed
 * capacity. Push records a new state and discards the redo history. Undo and Redo take the
 * caller's current state, put it on the opposite stack, and return the popped snapshot, so the
 * caller must supply its live state each time. Every call that changes the stacks raises
 * StateChanged after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZenteVia.Presentation.History;

/// <summary>
/// Генерический менеджер undo/redo для снимков состояния редактора.
/// Добавление нового состояния очищает redo-историю.
/// </summary>
/// <typeparam name="T">Тип снимка состояния редактора.</typeparam>
public sealed class UndoRedoManager<T> : IUndoRedoManager<T>
{
    private readonly Stack<T> _undoStack;
    private readonly Stack<T> _redoStack;
    private readonly int _maxCapacity;
    private readonly object _syncRoot;
    private EventHandler? _stateChanged;

    /// <summary>
    /// Создаёт менеджер истории с заданной ёмкостью undo-стека.
    /// </summary>
    /// <param name="maxCapacity">Максимальное количество состояний в undo-стеке. Значение по умолчанию — 50.</param>
    public UndoRedoManager(int maxCapacity = 50)
    {
        _syncRoot = new object();
        // A zero or negative capacity falls back to 50, so passing 0 yields a limit of 50.
        _maxCapacity = maxCapacity > 0 ? maxCapacity : 50;
        _undoStack = new Stack<T>();
        _redoStack = new Stack<T>();
    }

    /// <inheritdoc />
    public bool CanUndo
    {
        get
        {
            lock (_syncRoot)
            {
                return _undoStack.Count > 0;
            }
        }
    }

    /// <inheritdoc />
    public bool CanRedo
    {
        get
        {
            lock (_syncRoot)
            {
                return _redoStack.Count > 0;
            }
        }
    }

    /// <inheritdoc />
    public int UndoCount
    {
        get
        {
            lock (_syncRoot)
            {
                return _undoStack.Count;
            }
        }
    }

    /// <inheritdoc />
    public int RedoCount
    {
        get
        {
            lock (_syncRoot)
            {
                return _redoStack.Count;
            }
        }
    }

    /// <inheritdoc />
    public event EventHandler? StateChanged
    {
        add
        {
            // Lock-free compare-and-swap loop: if another thread changed the delegate between the
            // read and the exchange, the loop retries with the newer value, so concurrent
            // subscriptions are not lost.
            EventHandler? current = _stateChanged;
            EventHandler? expected;
            do
            {
                expected = current;
                EventHandler? updated = (EventHandler?)Delegate.Combine(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref _stateChanged, updated, expected);
            }
            while (current != expected);
        }

        remove
        {
            EventHandler? current = _stateChanged;
            EventHandler? expected;
            do
            {
                expected = current;
                EventHandler? updated = (EventHandler?)Delegate.Remove(expected, value);
                current = System.Threading.Interlocked.CompareExchange(ref _stateChanged, updated, expected);
            }
            while (current != expected);
        }
    }

    /// <inheritdoc />
    public void Push(T state)
    {
        lock (_syncRoot)
        {
            _undoStack.Push(state);
            // A new state starts a new branch, so the old redo states no longer follow from it.
            _redoStack.Clear();

            TrimToCapacity(_undoStack);
        }

        // Raised outside the lock so handlers do not hold up other threads' history calls.
        RaiseStateChanged();
    }

    /// <inheritdoc />
    public T Undo(T currentState)
    {
        T result;
        lock (_syncRoot)
        {
            if (_undoStack.Count == 0)
            {
                // An empty stack returns default(T), which is null for reference types, and raises
                // no event.
                return default!;
            }

            // The current state is saved so that Redo can return to it; the redo stack is capped
            // the same way.
            _redoStack.Push(currentState);
            TrimToCapacity(_redoStack);

            result = _undoStack.Pop();
        }

        RaiseStateChanged();
        return result;
    }

    /// <inheritdoc />
    public T Redo(T currentState)
    {
        T result;
        lock (_syncRoot)
        {
            if (_redoStack.Count == 0)
            {
                return default!;
            }

            _undoStack.Push(currentState);
            TrimToCapacity(_undoStack);

            result = _redoStack.Pop();
        }

        RaiseStateChanged();
        return result;
    }

    /// <inheritdoc />
    public void Clear()
    {
        lock (_syncRoot)
        {
            _undoStack.Clear();
            _redoStack.Clear();
        }

        RaiseStateChanged();
    }

    private void TrimToCapacity(Stack<T> stack)
    {
        if (stack.Count <= _maxCapacity)
        {
            return;
        }

        // ToList yields the newest item first. With a capacity of 2 and [C, B, A] (top first), the
        // loop pushes B and then C, so C stays on top and the oldest item A is dropped.
        var items = stack.ToList();
        stack.Clear();

        for (int i = System.Math.Min(items.Count - 1, _maxCapacity - 1); i >= 0; i--)
        {
            stack.Push(items[i]);
        }
    }

    private void RaiseStateChanged()
    {
        // The field is read once, so a handler removed concurrently cannot null it between the
        // check and the call.
        _stateChanged?.Invoke(this, EventArgs.Empty);
    }
}
