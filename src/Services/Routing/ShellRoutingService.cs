using System;
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace IxnoTo.EltaNix.Services.Routing;

/// <summary>
/// Provides routing service support using Microsoft Shell.
/// </summary>
public class ShellRoutingService : IRoutingService
{
    /// <inheritdoc />
    public Task NavigateTo(string route)
    {
        // Shell navigation has to run on the UI thread. The returned task finishes when GoToAsync
        // finishes, not just when the call has been queued.
        return MainThread.InvokeOnMainThreadAsync(() => Microsoft.Maui.Controls.Shell.Current.GoToAsync(route));
    }

    /// <inheritdoc />
    public Task NavigateTo(ShellNavigationState route)
    {
        return MainThread.InvokeOnMainThreadAsync(() => Microsoft.Maui.Controls.Shell.Current.GoToAsync(route));
    }

    /// <inheritdoc />
    public Task NavigateTo(string route, IDictionary<string, object> parameters)
    {
        return MainThread.InvokeOnMainThreadAsync(() => Microsoft.Maui.Controls.Shell.Current.GoToAsync(route, parameters));
    }

    /// <summary>
    /// Navigate to a top level route.
    /// </summary>
    /// <param name="route"></param>
    /// <returns></returns>
    public Task NavigateToTop(string route)
    {
        // A synchronous throw becomes a faulted task, so callers see every failure only through
        // the awaited task.
        try
        {
            // One slash is always put in front of the route. A route that already starts with a
            // slash gets a second one.
            return NavigateTo("/" + route);
        }
        catch (Exception ex)
        {
            return Task.FromException(ex);
        }
    }

    /// <summary>
    /// Navigate to a route location.
    /// </summary>
    /// <param name="route"></param>
    /// <param name="root"></param>
    /// <returns></returns>
    public Task NavigateTo(string route, bool root)
    {
        try {
            // When root is true, three slashes go in front of the route; otherwise the route is
            // passed on unchanged.
            return root ? NavigateTo("///" + route) : NavigateTo(route);
        }
        catch (Exception ex)
        {
            return Task.FromException(ex);
        }
    }

    /// <summary>
    /// Goes back to the previous page in the navigation stack.
    /// </summary>
    /// <returns></returns>
    public Task GoBack()
    {
        return MainThread.InvokeOnMainThreadAsync(() => Shell.Current?.Navigation?.PopAsync());
    }

    /// <summary>
    /// Goes back to the previous page in the navigation stack.
    /// </summary>
    /// <returns></returns>
    public Task GoBack(bool animated)
    {
        // The null-forgiving operator only silences the nullable warning. It adds no runtime
        // check.
        return MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current?.Navigation?.PopAsync(animated)!);
    }

    /// <summary>
    /// Goes back to the previous modal in the navigation stack
    /// </summary>
    /// <returns></returns>
    public Task GoBackModal()
    {
        return MainThread.InvokeOnMainThreadAsync(() => Shell.Current?.Navigation?.PopModalAsync());
    }

    /// <summary>
    /// Goes back to the previous modal in the navigation stack
    /// </summary>
    /// <returns></returns>
    public Task GoBackModal(bool animated)
    {
        return MainThread.InvokeOnMainThreadAsync(async () => await Shell.Current?.Navigation?.PopModalAsync(animated)!);
    }
}
