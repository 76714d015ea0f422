/*
 * Builds the reviewer summary card as a StackPanel of TextBlocks whose values come from bindings
 * against the inherited DataContext, with paths taken from RevisorViewModel property names via
 * nameof. Each count is a translated label Run, a space and a Run from MonoValueRun, so labels and
 * values can be styled separately. The linked-annotations line stays in the tree but its IsVisible
 * is bound to HasLinkedAnnotations.
 */
using Avalonia.Controls;
using Raltalix.Localization;

namespace Raltalix.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Reviewer summary: heading, open and concluded counts, and the annotation count when annotations are linked.
    /// </summary>
    private Control BuildReviewSummary()
    {
        // Two pixels between lines, and a bottom-only margin of CardSpacing keeps the card apart
        // from what follows it.
        return new StackPanel
        {
            Spacing = 2,
            Margin = new global::Avalonia.Thickness(0, 0, 0, CardSpacing),
            Children =
            {
                new TextBlock
                {
                    // The heading's text is bound rather than set, so it tracks Title changes.
                    FontWeight = global::Avalonia.Media.FontWeight.Medium,
                }.Assign(tb => tb.Bind(global::Avalonia.Controls.TextBlock.TextProperty,
                    new global::Avalonia.Data.Binding(nameof(RevisorViewModel.Title)))),

                new TextBlock
                {
                    Classes = { "meta" },
                    Inlines =
                    {
                        new global::Avalonia.Controls.Documents.Run("Em aberto:".T()),
                        " ",
                        MonoValueRun(nameof(RevisorViewModel.ReviewCount)),
                    },
                },

                new TextBlock
                {
                    Classes = { "meta" },
                    Inlines =
                    {
                        new global::Avalonia.Controls.Documents.Run("Concluído:".T()),
                        " ",
                        MonoValueRun(nameof(RevisorViewModel.ConcludedCount)),
                    },
                },

                new TextBlock
                {
                    Classes = { "meta" },
                    Inlines =
                    {
                        new global::Avalonia.Controls.Documents.Run("Nas Anotações:".T()),
                        " ",
                        MonoValueRun(nameof(RevisorViewModel.LinkedAnnotationCount)),
                    },
                }.Assign(tb => tb.Bind(global::Avalonia.Controls.TextBlock.IsVisibleProperty,
                    new global::Avalonia.Data.Binding(nameof(RevisorViewModel.HasLinkedAnnotations)))),
            }
        };
    }

    /// <summary>
    /// The path is resolved against the Run's data context, so it must name a property reachable
    /// from there.
    /// </summary>
    private static global::Avalonia.Controls.Documents.Run MonoValueRun(string path)
    {
        return new global::Avalonia.Controls.Documents.Run().Assign(run =>
        {
            run.Bind(global::Avalonia.Controls.Documents.Run.TextProperty,
                new global::Avalonia.Data.Binding(path));
            // Resource lookup walks up from the Run, and the font changes whenever a "MonoFont"
            // resource is added or replaced above it.
            run.Bind(global::Avalonia.Controls.Documents.TextElement.FontFamilyProperty,
                run.GetResourceObservable("MonoFont"));
        });
    }
}
