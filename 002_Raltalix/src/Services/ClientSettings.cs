/*
 * The app's own settings, kept as JSON through AppPlatform.ReadSettings and WriteSettings. Every
 * reader loads a fresh copy and every writer saves the whole object, so a change made elsewhere is
 * seen on the next Load. ParseServerUrl turns what the person typed into the server address used
 * everywhere: an absolute http(s) URL whose path ends in "/".
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Raltalix.Services;

public sealed class ClientSettings
{
	private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

	/// <summary>The last server signed in to, as ParseServerUrl normalised it.</summary>
	public string? ServerUrl { get; set; }

	public string? LastEmail { get; set; }

	/// <summary>The chosen interface language; null follows the system.</summary>
	public string? Language { get; set; }

	/// <summary>The name of the AI assistant opened last.</summary>
	public string? LastAssistant { get; set; }

	public List<string> RecentEmojis { get; set; } = [];

	public int EmojiSkinTone { get; set; }

	/// <summary>What is typed in the profile's key box; it is never written to disk.</summary>
	[JsonIgnore]
	public string NewKey { get; set; } = string.Empty;

	/// <summary>Unreadable or missing settings give the defaults.</summary>
	public static ClientSettings Load()
	{
		var json = AppPlatform.ReadSettings();
		if (string.IsNullOrWhiteSpace(json)) return new ClientSettings();
		try
		{
			return JsonSerializer.Deserialize<ClientSettings>(json, Json) ?? new ClientSettings();
		}
		catch (JsonException ex)
		{
			ErrorLog.Write("Falha ao ler as configurações", ex);
			return new ClientSettings();
		}
	}

	public void Save() => AppPlatform.WriteSettings(JsonSerializer.Serialize(this, Json));

	/// <summary>
	/// Null for an empty or unusable address. Without a scheme https is assumed; the query and
	/// fragment are dropped and the path gets its trailing "/", so relative API paths resolve
	/// under it: "127.0.0.1:5080" gives "https://127.0.0.1:5080/".
	/// </summary>
	public static Uri? ParseServerUrl(string? text)
	{
		var value = text?.Trim();
		if (string.IsNullOrEmpty(value)) return null;
		if (!value.Contains("://", StringComparison.Ordinal)) value = "https://" + value;
		if (!Uri.TryCreate(value, UriKind.Absolute, out var uri)
			|| (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
			|| uri.Host.Length == 0)
			return null;

		var path = uri.AbsolutePath.EndsWith('/') ? uri.AbsolutePath : uri.AbsolutePath + "/";
		return new UriBuilder(uri) { Path = path, Query = string.Empty, Fragment = string.Empty }.Uri;
	}
}
