/*
 * Runs a delegate inside one transaction, with or without a returned value.
 */
namespace Raltalix.Core.Interfaces;

/// <summary>Groups several repository calls into one atomic database transaction.</summary>
public interface IUnitOfWork
{
    Task ExecuteAsync(Func<Task> work);
    Task<T> ExecuteAsync<T>(Func<Task<T>> work);
}
