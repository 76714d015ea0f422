namespace Raltalix.Core.Interfaces;

/// <summary>
/// O limite transacional do caso de uso: tudo que for executado por meio de IUnitOfWork
/// compartilha a mesma conexão e a mesma transação. Ou todas as operações
/// dentro do mesmo caso de uso se confirmam, ou nenhuma.
/// </summary>
public interface IUnitOfWork
{
    /// <summary>
    /// Nest every repository call of one use case in a single call here; work done outside it
    /// commits on its own.
    /// </summary>
    Task ExecuteAsync(Func<Task> work);
    Task<T> ExecuteAsync<T>(Func<Task<T>> work);
}
