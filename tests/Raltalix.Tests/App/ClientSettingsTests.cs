/*
 * Checks that ClientSettings survives a Save then Load with every field intact except NewKey,
 * which comes back empty. It also checks how ParseServerUrl turns typed text into a server base
 * address or null.
 */
using Raltalix.Services;

namespace Raltalix.Tests.App;

[Collection(nameof(AppTestPlatform))]
public class ClientSettingsTests
{
    /// <summary>
    /// Reset runs before each test, so Load starts from the same state every time.
    /// </summary>
    public ClientSettingsTests() => AppTestPlatform.Reset();

    [Fact]
    public void Save_ThenLoad_KeepsTheSettings_ButNotTheTypedKey()
    {
        var settings = ClientSettings.Load();
        settings.ServerUrl = "http://127.0.0.1:5080/";
        settings.LastEmail = "ana@example.com";
        settings.Language = "en";
        settings.LastAssistant = "Claude";
        settings.RecentEmojis = ["👍", "🎉"];
        settings.EmojiSkinTone = 3;
        settings.NewKey = "chave";
        settings.Save();

        var loaded = ClientSettings.Load();

        Assert.Equal("http://127.0.0.1:5080/", loaded.ServerUrl);
        Assert.Equal("ana@example.com", loaded.LastEmail);
        Assert.Equal("en", loaded.Language);
        Assert.Equal("Claude", loaded.LastAssistant);
        Assert.Equal(["👍", "🎉"], loaded.RecentEmojis);
        Assert.Equal(3, loaded.EmojiSkinTone);
        Assert.Empty(loaded.NewKey);
    }

    /// <summary>
    /// From the cases: a trailing slash is added, spaces and the query and fragment are dropped, a
    /// bare host gets https, and empty, null, ftp or host-less input gives null.
    /// </summary>
    [Theory]
    [InlineData("http://127.0.0.1:5080", "http://127.0.0.1:5080/")]
    [InlineData(" https://tasks.example/raltalix?x=1#top ", "https://tasks.example/raltalix/")]
    [InlineData("tasks.example", "https://tasks.example/")]
    [InlineData("", null)]
    [InlineData(null, null)]
    [InlineData("ftp://tasks.example", null)]
    [InlineData("http://", null)]
    public void ParseServerUrl_GivesTheServerBaseOrNull(string? text, string? expected) =>
        Assert.Equal(expected, ClientSettings.ParseServerUrl(text)?.AbsoluteUri);
}
