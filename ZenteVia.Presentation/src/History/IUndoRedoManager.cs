/*
 * Snapshot history for T: Push records a state, and Undo and Redo take the current state and
 * return the one to restore.
 */
using System;

namespace ZenteVia.Presentation.History;

public interface IUndoRedoManager<T>
{
    bool CanUndo { get; }
    bool CanRedo { get; }
    int UndoCount { get; }
    int RedoCount { get; }

    void Push(T state);
    T Undo(T currentState);
    T Redo(T currentState);
    void Clear();

    event EventHandler StateChanged;
}
