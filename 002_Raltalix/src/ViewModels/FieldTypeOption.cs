using Raltalix.Core.Models;

namespace Raltalix.ViewModels;

/// <summary>Tipo de campo personalizado, com o rótulo curto exibido. Type/Label para o ComboBox tipado.</summary>
public record FieldTypeOption(FieldType Type, string Label);

/// <summary>Moeda disponível no campo monetário. Code/Label para o ComboBox tipado.</summary>
public record CurrencyOption(string Code, string Label);
