using System.Text.Json;
using System.Text.Json.Serialization;

namespace Raltalix.Core.Api;

public static class ApiJson
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads, and the converter writes and
    /// reads enums by member name rather than number, so renaming an enum member breaks stored or
    /// in-flight JSON.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        // Enums travel as their member names.
        Converters = { new JsonStringEnumConverter() }
    };
}
