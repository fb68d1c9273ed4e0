using System;
using ZenteVia.Presentation.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace ZenteVia.Presentation.ViewModels;

/// <summary>
/// Base class for all ViewModels.
/// Provides common functionality including INotifyPropertyChanged support.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
    /// </summary>
    protected ViewModelBase(IMessenger? messenger = null, IDispatcherService? dispatcher = null)
    {
        // A view model built without a messenger shares the application-wide default, so it can
        // still talk to view models that also use the default.
        Messenger = messenger ?? WeakReferenceMessenger.Default;
        Dispatcher = dispatcher ?? DefaultDispatcherService.Instance;
    }

    /// <summary>
    /// Gets the messenger instance for the application.
    /// </summary>
    public IMessenger Messenger { get; }

    /// <summary>
    /// Gets the dispatcher abstraction for UI thread invocation.
    /// </summary>
    public IDispatcherService Dispatcher { get; private set; }

    /// <summary>
    /// Allows the shell to replace the dispatcher after composition has been assembled.
    /// </summary>
    /// <param name="dispatcher">The dispatcher implementation to use.</param>
    protected void UseDispatcher(IDispatcherService dispatcher)
    {
        // The dispatcher can be replaced but never set to null, so Dispatcher is never null after
        // construction.
        ArgumentNullException.ThrowIfNull(dispatcher);
        Dispatcher = dispatcher;
    }
}
