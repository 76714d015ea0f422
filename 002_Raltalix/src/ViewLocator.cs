/*
 * Acts as an Avalonia data template that turns view-model objects into controls. Match first
 * decides which objects this locator accepts, then Build creates the matching view by testing the
 * object's runtime type.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Raltalix.ViewModels;
using Raltalix.Views;

namespace Raltalix
{
    /// <summary>
    /// Resolves a view for a given view‑model at runtime.
    /// Each known view‑model type is mapped explicitly to its view in the
    /// <c>Raltalix.Views</c> namespace; any other type yields a <see cref="TextBlock"/>
    /// showing the type name.  Avalonia calls this whenever a
    /// <see cref="ContentControl"/> or <see cref="DataTemplate"/> needs to instantiate a view.
    /// </summary>
    public class ViewLocator : IDataTemplate, ITemplate<object?, Control>
    {
        /// <summary>
        /// A new view instance is built on every call and nothing is cached. A null argument falls
        /// to the default arm and yields a TextBlock with no text.
        /// </summary>
        public Control Build(object? param)
        {
            // The first arm whose type matches wins. If one view-model derives from another listed
            // here, it must come before its base type.
            return param switch
            {
                LoginViewModel => new LoginView(),
                MainViewModel => new MainView(),
                TaskDetailViewModel => new TaskDetailView(),
                BoardSettingsViewModel => new BoardSettingsView(),
                ProfileViewModel => new ProfileView(),
                CompanyAdminViewModel => new CompanyAdminView(),
                BoardPickerViewModel => new BoardPickerView(),
                ImportBoardViewModel => new ImportBoardView(),
                NewBoardViewModel => new NewBoardView(),
                SaveTemplateViewModel => new SaveTemplateView(),
                TemplateEditorViewModel => new TemplateEditorView(),
                AutomationsViewModel => new AutomationsView(),
                IntegrationsViewModel => new IntegrationsView(),
                NotificationsViewModel => new NotificationsView(),
                ArchiveViewModel => new ArchiveView(),
                AssistantsViewModel => new AssistantsView(),
                OpsViewModel => new OpsView(),
                _ => new TextBlock { Text = param?.GetType().Name },
            };
        }

        /// <summary>
        /// Null never matches. DialogViewModel and ShellViewModel instances, including their
        /// subclasses, are refused even when they derive from ViewModelBase.
        /// </summary>
        public bool Match(object? data) => data is ViewModelBase and not (DialogViewModel or ShellViewModel);
    }
}
