/*
 * Result giving a column's task count, serialized under the JSON name "tasks".
 */
namespace Raltalix.Core.Api;

using System.Text.Json.Serialization;

public record ColumnTasksResult(
    [property: JsonPropertyName("tasks")]
    int Tasks);
