using System.Net;
using System.Net.Sockets;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Localization;

namespace Raltalix.Core.Integrations;

/// <summary>O servidor entrega um POST pra URL que a pessoa cola — isso não pode alcançar a própria
/// máquina dele nem a rede interna. Por isso só HTTPS, e nenhum endereço de loopback, privado ou
/// link-local, nem nome que aponte pra um deles. Em desenvolvimento o limite afrouxa.</summary>
public class WebhookUrlPolicy(bool allowHttp)
{
    public string Validate(string? url)
    {
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
            throw new DomainException(L.T("Informe o endereço (URL) do webhook."));
        if (uri.Scheme != Uri.UriSchemeHttps && !(allowHttp && uri.Scheme == Uri.UriSchemeHttp))
            throw new DomainException(L.T("O endereço do webhook precisa começar com https://."));
        if (uri.IsLoopback || uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || !allowHttp && IsInternal(uri))
        {
            if (!allowHttp) throw new DomainException(L.T("Esse endereço não é acessível de fora."));
        }
        return uri.ToString();
    }

    private static bool IsInternal(Uri uri)
    {
        IPAddress[] addresses;
        try { addresses = IPAddress.TryParse(uri.DnsSafeHost, out var ip) ? [ip] : Dns.GetHostAddresses(uri.DnsSafeHost); }
        catch (SocketException) { return false; }
        return addresses.Select(a => a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a).Any(a =>
            IPAddress.IsLoopback(a) || a.IsIPv6LinkLocal || a.IsIPv6SiteLocal || a.IsIPv6UniqueLocal
            || a.Equals(IPAddress.IPv6Any)
            || a.AddressFamily == AddressFamily.InterNetwork && a.GetAddressBytes() is var b
               && (b[0] is 0 or 10 || b[0] == 172 && b[1] is >= 16 and < 32 || b[0] == 192 && b[1] == 168 || b[0] == 169 && b[1] == 254));
    }
}
