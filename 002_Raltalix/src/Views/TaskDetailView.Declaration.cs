using Avalonia.Controls;

namespace Raltalix.Views;

public partial class TaskDetailView : UserControl;
