using System.Globalization;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Core.Services;

/// <summary>A currency a money field can be kept in.</summary>
public record Currency(string Code, string Symbol);

/// <summary>
/// How a field's value, kept as invariant text, is shown: numbers and money in the current
/// language's format (R$ 1.234,50 in Portuguese, $ 1,234.50 in English), dates as short dates,
/// a ticked checkbox as ✓ and a choice by its option's name.
/// </summary>
public static class FieldValues
{
    public static IReadOnlyList<Currency> Currencies { get; } =
    [
        new("BRL", "R$"), new("USD", "$"), new("EUR", "€"), new("GBP", "£"), new("JPY", "¥"),
        new("CNY", "¥"), new("KRW", "₩"), new("INR", "₹"), new("ILS", "₪"), new("SAR", "﷼"),
    ];

    /// <summary>The currency a new money field starts with in a language.</summary>
    public static string CurrencyFor(string language) => language switch
    {
        "pt" => "BRL",
        "es" => "EUR",
        "ja" => "JPY",
        "zh-Hans" => "CNY",
        "ko" => "KRW",
        "hi" => "INR",
        "he" => "ILS",
        "ar" => "SAR",
        _ => "USD",
    };

    public static string Display(BoardField field, string invariantValue)
    {
        var culture = L.Culture(L.Current);
        switch (field.Type)
        {
            case FieldType.Number when decimal.TryParse(invariantValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var number):
                return number.ToString("#,0.##", culture);
            case FieldType.Money when decimal.TryParse(invariantValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount):
                var symbol = Currencies.FirstOrDefault(c => c.Code == field.Currency)?.Symbol ?? field.Currency ?? "";
                return $"{symbol} {amount.ToString("#,0.00", culture)}".Trim();
            case FieldType.Date when DateOnly.TryParse(invariantValue, CultureInfo.InvariantCulture, out var date):
                return L.ShortDate(date);
            case FieldType.Checkbox:
                return invariantValue == "true" ? "✓" : "";
            case FieldType.Select when Guid.TryParse(invariantValue, out var optionId):
                return field.Options.FirstOrDefault(o => o.Id == optionId)?.Name ?? "";
            default:
                return invariantValue;
        }
    }
}
