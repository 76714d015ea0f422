/*
 * What the profile menu borrows from the main screen: its dialogs, its sheets and the notification
 * service, and the two areas it opens from there, the company admin and the ops panel. The main
 * screen builds one per connection; the signed-in person and the ops sections are read when asked,
 * since they load after it is built.
 */
using Raltalix.Client;
using Raltalix.Core.Api;
using Raltalix.Core.Interfaces;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public sealed class ManageTeamsUi(
    ICompanyService companies,
    INotificationService notifications,
    HttpOpsService ops,
    UserPhotos photos,
    IDialogService dialogs,
    Func<SheetViewModel, Task> showSheet,
    Func<Guid> me,
    Func<IReadOnlyList<OpsSectionInfo>> opsSections)
{
    public IDialogService Dialogs => dialogs;

    public INotificationService Notifications => notifications;

    public Task ShowSheetAsync(SheetViewModel sheet) => showSheet(sheet);

    /// <summary>The company admin; a null company id offers to create one.</summary>
    public CompanyAdminViewModel CreateTeam(Guid? companyId) => new(companies, photos, dialogs, me(), companyId);

    public OpsViewModel CreateOps() => new(ops, opsSections(), dialogs);
}
