/*
 * Sends the anonymous account calls (register, password reset and the provider list) through the
 * given HttpClient with no Authorization header. Posts go through one helper that turns transport
 * failures into ServerUnavailableException and non-success replies into the same exceptions
 * ApiClient builds, so callers see one set of errors whether or not a session exists.
 */
using System.Net.Http.Json;

using Raltalix.Core;
using Raltalix.Core.Api;




namespace Raltalix.Client;




/// <summary>
/// Cadastro e recuperação da conta, anônimos na API. São as únicas chamadas que partem de uma máquina sem nenhuma
/// sessão ativa, por isso moram numa classe de instância comum: não têm relação com a sessão do
/// <see cref="AuthSession"/> nem com o que usa o token para falar com a API.
/// </summary>
public sealed class AccountSignup
{
    readonly HttpClient http;




    public AccountSignup ( HttpClient http )
    {
        this.http = http;
    }




    /// <summary>Cria a conta e já manda o e-mail de confirmação.</summary>
    public Task RegisterAsync ( string name, string email, string password ) =>
        PostAsync ( "v1/auth/register", new RegisterRequest ( name, email, password ) );




    /// <summary>Manda o e-mail de redefinição. A resposta é a mesma para e-mail cadastrado ou não.</summary>
    public Task ForgotPasswordAsync ( string email ) =>
        PostAsync ( "v1/auth/forgot-password", new ForgotPasswordRequest ( email ) );




    /// <summary>Os provedores de entrada que têm credencial configurada.</summary>
    public async Task<List<string>> GetProvidersAsync ()
    {
        try
        {
            // A JSON null body becomes an empty list, and a body that is not a list of strings is
            // reported as the server being unavailable.
            return await http.GetFromJsonAsync<List<string>> ( "v1/auth/providers", ApiJson.Options ) ?? [];
        }
        catch ( Exception ex ) when ( ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException )
        {
            throw new ServerUnavailableException ( ex );
        }
    }




    /// <summary>
    /// Only the status matters here: a successful reply body is never read, and the response is
    /// disposed on both paths.
    /// </summary>
    async Task PostAsync ( string path, object body )
    {
        HttpResponseMessage response;

        try
        {
            response = await http.PostAsJsonAsync ( path, body, ApiJson.Options );
        }
        catch ( Exception ex ) when ( ex is HttpRequestException or TaskCanceledException )
        {
            throw new ServerUnavailableException ( ex );
        }

        using ( response )
            if ( !response.IsSuccessStatusCode )
                throw await ApiClient.ToExceptionAsync ( response );
    }
}
