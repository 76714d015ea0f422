/*
 * Shared serializer settings so client and server agree on one JSON shape.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Raltalix.Core.Api;

/// <summary>
/// Wire-format options for API requests, client and server. Web defaults, with enums
/// travelling as their names rather than their numbers.
/// </summary>
public static class ApiJson
{
    /// <summary>
    /// Built once and reused; Web defaults give camelCase names and case-insensitive reading.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() }
    };
}
