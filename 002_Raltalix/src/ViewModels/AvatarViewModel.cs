/*
 * A person's avatar: the name (the tooltip) and the initials drawn in the round badge. UserPhotos
 * hands out one per person, so every place that shows someone shares the same instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Raltalix.ViewModels;

public partial class AvatarViewModel : ObservableObject
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Initials))] private string _name;

    public AvatarViewModel(string name) => _name = name;

    /// <summary>The first letters of the first and last words: "Ana Souza" gives "AS", "ana" gives "A".</summary>
    public string Initials
    {
        get
        {
            var words = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return words.Length switch
            {
                0 => "?",
                1 => words[0][..1].ToUpperInvariant(),
                _ => (words[0][..1] + words[^1][..1]).ToUpperInvariant(),
            };
        }
    }
}
