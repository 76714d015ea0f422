/*
 * Holds static, read-only settings of the partial TaskDetailViewModel, which derives from
 * SheetViewModel; being static, every open sheet shares one copy of these values.
 */
using System.Net.WebSockets;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Client;
using Raltalix.Core.Enums;
using Raltalix.Core.Models;
using Raltalix.Core.Localization;
using Raltalix.Services.Offline;

using Raltalix.Core.Services;
using Raltalix.Services;

namespace Raltalix.ViewModels;

public partial class TaskDetailViewModel : SheetViewModel
{
    /// <summary>
    /// At 3 seconds this is half of TypingShownFor's 6, so two announcements at this rate fit
    /// within one display window.
    /// </summary>
    private static readonly TimeSpan TypingEvery = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan TypingShownFor = TimeSpan.FromSeconds(6);

    /// <summary>Events shown as comments in the feed.</summary>
    private static readonly HashSet<string> ShownAsComments = ["Commented", "CommentEdited", "AttachmentAdded"];
}
