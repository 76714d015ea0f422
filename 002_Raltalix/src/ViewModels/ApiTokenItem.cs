/*
 * Wraps one token's info for display and revocation: read-only properties format its name, key
 * prefix with access level, and localized created, expiry and last-used dates, and the generated
 * RevokeCommand passes this item to the callback given at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Raltalix.Core.Api;
using Raltalix.Core.Localization;

namespace Raltalix.ViewModels;

/// <summary>Um token da integração listada na página “Conexão com o listo”. <see cref="RevokeCommand"/> repassa este
/// próprio item ao chamador.</summary>
public partial class ApiTokenItem : ObservableObject
{
    private readonly ApiTokenInfo _info;
    private readonly Func<ApiTokenItem, Task> _revoke;

    public ApiTokenItem(ApiTokenInfo info, Func<ApiTokenItem, Task> revoke)
    {
        _info = info;
        _revoke = revoke;
    }

    public Guid Id => _info.Id;

    public string Name => _info.Name;

    /// <summary>
    /// Only Write gets the read-write label; any other access value is shown as read-only.
    /// </summary>
    public string Details => $"{_info.Prefix}… · {(_info.Access == ApiTokenAccess.Write ? L.T("Leitura e escrita") : L.T("Só leitura"))}";

    public string Dates
    {
        get
        {
            var parts = new[]
            {
                L.T("Criado em {0}", Day(_info.CreatedAt)),
                _info.ExpiresAt is { } exp ? L.T("Vence em {0}", Day(exp)) : L.T("Sem validade"),
                _info.LastUsedAt is { } used ? L.T("Último uso em {0}", Day(used)) : L.T("Nunca usado"),
            };
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// Converts to local time before taking the date, so the shown day follows the user's time
    /// zone.
    /// </summary>
    private static string Day(DateTime utc) => L.LongDate(DateOnly.FromDateTime(utc.ToLocalTime()));

    [RelayCommand]
    private Task RevokeAsync() => _revoke(this);
}
