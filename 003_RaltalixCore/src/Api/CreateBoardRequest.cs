/*
 * Request for creating a board; its nullable Name may be left out.
 */
namespace Raltalix.Core.Api;

using System.Text.Json.Serialization;

public record CreateBoardRequest(
    string? Name
);
