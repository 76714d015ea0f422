/*
 * Exception types for the two failures callers handle apart from domain errors: the API being
 * unreachable or failing, and a session that can no longer be renewed. ServerDown separates
 * gateway outages from other statuses.
 */
using Raltalix.Core.Localization;




namespace Raltalix.Client;




/// <summary>A API não respondeu (a rede caiu ou o servidor está fora do ar): falha de infraestrutura, não do domínio.</summary>
public class ServerUnavailableException : Exception
{
    /// <summary>
    /// Used for server-side failures, where the caller supplies the message and sets ServerDown.
    /// </summary>
    public ServerUnavailableException ( string message, Exception? inner = null ) : base ( message, inner ) { }

    /// <summary>
    /// Used when no reply arrived, such as a network error or timeout, and carries the fixed
    /// localized connection message.
    /// </summary>
    public ServerUnavailableException ( Exception inner ) : this ( L.T ( "Sem conexão com o servidor do Raltalix. Confira a internet e tente de novo." ), inner ) { }




    /// <summary>
    /// A falha veio do servidor ou do proxy na frente dele (502 a 504, 520 a 530), e não da conexão do aparelho.
    /// <c>false</c> para qualquer outro caso.
    /// </summary>
    public bool ServerDown { get; init; }




    /// <summary>
    /// O status que denuncia servidor fora de cena: 502 a 504, 520 a 530.
    /// </summary>
    public static bool IsServerDown ( System.Net.HttpStatusCode status ) =>
        status is
            System.Net.HttpStatusCode.BadGateway
            or System.Net.HttpStatusCode.ServiceUnavailable
            or System.Net.HttpStatusCode.GatewayTimeout
            or ( >= ( System.Net.HttpStatusCode ) 520 and <= ( System.Net.HttpStatusCode ) 530 )
        ;
}




/// <summary>A sessão caiu e não há com que renovar: a tela manda entrar de novo.</summary>
public class SessionExpiredException : Exception
{
    /// <summary>
    /// Carries only the fixed localized message and no details of the refused token.
    /// </summary>
    public SessionExpiredException () : base ( L.T ( "Sua sessão expirou. Entre de novo para continuar." ) ) { }
}
