using Raltalix.Core.Import;

namespace Raltalix.ViewModels;

/// <summary>Linha do diálogo “Importar a partir de…”: a fonte + como explicá-la ao utilizador (instruções) e a que extensões chama.</summary>
public record ImportSourceOption(ImportSource Source, string Name, string Instructions, string Extensions);
