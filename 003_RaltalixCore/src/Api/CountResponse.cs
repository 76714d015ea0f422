/*
 * Response body carrying a single count value.
 */
namespace Raltalix.Core.Api;

public record CountResponse(int Count);
