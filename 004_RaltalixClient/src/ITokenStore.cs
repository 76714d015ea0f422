/*
 * Where AuthSession keeps the refresh token between runs. Only the long-lived refresh token is
 * stored; the access token lives in memory alone.
 */
namespace Raltalix.Client;

/// <summary>A guarda do token longo de um servidor: ler, gravar e apagar.</summary>
public interface ITokenStore
{
    /// <summary>The stored refresh token, or null when none is kept.</summary>
    string? Load();

    /// <summary>Replaces the stored refresh token.</summary>
    void Save(string refreshToken);

    /// <summary>Forgets the stored refresh token; nothing happens when none is kept.</summary>
    void Clear();
}
