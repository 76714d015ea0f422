using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;

namespace Raltalix.Core.Integrations;

/// <summary>O servidor entrega um POST pra URL que a pessoa cola — isso não pode alcançar a própria
/// máquina dele. Por isso só HTTPS, e nenhum endereço de loopback. Em desenvolvimento o limite afrouxa.</summary>
public class WebhookUrlPolicy(bool allowHttp)
{
    public string Validate(string? url)
    {
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
            throw new DomainException(L.T("Informe o endereço (URL) do webhook."));
        if (uri.Scheme != Uri.UriSchemeHttps && !(allowHttp && uri.Scheme == Uri.UriSchemeHttp))
            throw new DomainException(L.T("O endereço do webhook precisa começar com https://."));
        if (uri.IsLoopback || uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
        {
            if (!allowHttp) throw new DomainException(L.T("Esse endereço não é acessível de fora."));
        }
        return uri.ToString();
    }
}
