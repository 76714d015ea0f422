namespace Raltalix.Core.Interfaces;

/// <summary>
/// Registro de devices de push do usuário autenticado. O userId vem do usuário atual
/// — nunca do corpo da requisição, para impedir um cliente de registrar tokens
/// em nome de outra conta.
/// </summary>
public interface IPushDeviceService
{
    /// <summary>
    /// The user id is taken from the current user, never from this call.
    /// </summary>
    Task RegisterAsync(PushPlatform platform, string token);
    Task UnregisterAsync(string token);
}
