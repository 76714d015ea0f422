/*
 * The base of every sheet: a page shown over the current screen until it closes. The host awaits
 * Closed; the sheet closes itself with Close when its work is done, and CancelCommand closes it
 * without doing anything.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;

namespace Raltalix.ViewModels;

public abstract partial class SheetViewModel : ViewModelBase
{
    private readonly TaskCompletionSource _closed = new();

    /// <summary>The heading the host shows above the sheet.</summary>
    public virtual string Title => string.Empty;

    /// <summary>Wide sheets get more room than the usual column.</summary>
    public virtual bool IsWide => false;

    /// <summary>Completes once the sheet has closed; closing twice changes nothing.</summary>
    public Task Closed => _closed.Task;

    protected void Close() => _closed.TrySetResult();

    [RelayCommand]
    private void Cancel() => Close();
}
