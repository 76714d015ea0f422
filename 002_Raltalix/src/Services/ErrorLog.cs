/*
 * Appends failures that the person is not shown to the log file under AppPaths, one entry per
 * failure with the time, the context and the exception.
 */
using System.IO;

namespace Raltalix.Services;

public static class ErrorLog
{
	private static readonly object Gate = new();

	public static void Write(string context, Exception ex)
	{
		try
		{
			lock (Gate)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(AppPaths.LogPath)!);
				File.AppendAllText(AppPaths.LogPath, $"{DateTime.Now:O} {context}{Environment.NewLine}{ex}{Environment.NewLine}");
			}
		}
		catch (Exception e) when (e is IOException or UnauthorizedAccessException)
		{
			// A log that cannot be written is not reported anywhere else.
		}
	}
}
