/*
 * Stand-in for the app's API server: the import route, served by the stand-in's ImportService.
 */
using Raltalix.Core.Import;
using Raltalix.Core.Interfaces;

namespace Raltalix.Server;

public static class Import
{
    public static void MapImport(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapPost("import", (ImportedBoard body, IImportService imports) => imports.ImportAsync(body));
    }
}
