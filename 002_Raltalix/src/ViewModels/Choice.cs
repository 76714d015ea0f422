namespace Raltalix.ViewModels;

/// <summary>Uma opção de um seletor: o rótulo mostrado e o valor que o pedido recebe.</summary>
public record Choice(string Label, object? Value)
{
    /// <summary>O valor da opção já com o tipo pedido.</summary>
    public T As<T>() => (T)Value!;
}
