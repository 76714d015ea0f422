/*
 * Names the sources a board import can be read from.
 */
namespace Raltalix.Core.Import;

public enum ImportSource
{
    Trello,
    Csv,
    Monday,
    Template
}
