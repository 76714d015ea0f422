/*
 * Names the source an import reads from, including CSV files and templates.
 */
namespace Raltalix.Core.Import;

public enum ImportSource
{
    Trello,
    Csv,
    Monday,
    Template
}
