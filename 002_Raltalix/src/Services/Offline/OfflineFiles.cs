/*
 * Keeps files attached while offline on local disk until their queued entry is sent or dropped.
 * SaveAsync checks the new total against a 500 MB cap, copies each file under a fresh random id
 * and returns the records the queue entry stores. PathOf turns a stored record back into a disk
 * path, and Delete and DeleteAll both go through the shared Directory setting. Everything is
 * static, so changing Directory affects every later call.
 */
using Raltalix.Client;
using Raltalix.Core.Localization;

namespace Raltalix.Services.Offline;

/// <summary>
/// O que uma entrada salva guarda na fila de mandar depois — o arquivo em si ficou no aparelho, longe do
/// banco de dados (o que o usuário anexou num comentário que ninguém abriu não entra no backup nem tranca o
/// banco); o nome e o tamanho continuam aqui, que é o que o anexo precisa para mandar o arquivo, e o que o
/// drive mostra enquanto ele ainda espera conexão.
/// </summary>
public sealed class OfflineStoredFile
{
    /// <summary>
    /// Used as the file name on disk, and PathOf rejects an empty value or one with invalid
    /// file-name characters.
    /// </summary>
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public long SizeBytes { get; set; }
}

/// <summary>
/// Os arquivos que o usuário anexou a uma entrada sem internet: copiados para um diretório próprio dentro
/// dos dados do aplicativo, onde ficam até a entrada ser enviada ou desistida.
/// </summary>
public static class OfflineFiles
{
    /// <summary>O total de arquivos guardados para envio depois, em bytes. Um rascunho guarda as mesmas fotos
    /// várias vezes: sem um teto, um comentário colado cheio de fotos encheria a memória do aparelho. Só
    /// algumas entradas grandes passam, e o aviso diz que o envio espera uma conexão por inteiro.</summary>
    public const long MaxBytes = 500L * 1024 * 1024;

    /// <summary>O diretório dos arquivos esperando conexão, ou nulo sem um caminho definido. Nos testes de
    /// unidade ele aponta para uma pasta temporária antes de qualquer escrita.</summary>
    public static string? Directory { get; set; } = Path.Combine(AppPaths.DataDirectory, "offline-files");

    /// <summary>
    /// False only when Directory has been set to null, and SaveAsync then throws instead of saving.
    /// </summary>
    public static bool IsAvailable => Directory is not null;

    /// <summary>Copia cada arquivo para o diretório e devolve os registros prontos para entrar na entrada da
    /// fila. Se o total passar do teto, nada é copiado e o aviso pede o envio com conexão; se uma cópia
    /// falhar, o que já entrou é apagado (nada fica pela metade no aparelho).</summary>
    public static async Task<List<OfflineStoredFile>> SaveAsync(IReadOnlyList<OfflineFile> files)
    {
        var directory = Directory ?? throw new ServerUnavailableException(
            L.T("Sem conexão. Comentários com arquivo precisam de internet."));
        // Can be negative if the folder already holds more than the cap, so any non-empty batch is
        // rejected. Example: 450 MB used and 60 MB requested leaves 50 MB allowed, and 60 > 50
        // throws.
        var allowed = MaxBytes - UsedBytes();
        if (files.Sum(f => f.SizeBytes) > allowed)
            throw new ServerUnavailableException(L.T(
                "Sem conexão, e já há {0} de arquivos esperando no aparelho. Envie este quando a conexão " +
                "voltar.", $"{MaxBytes >> 20} MB"));
        // Runs only after the cap check, and UsedBytes counts a missing folder as zero bytes.
        System.IO.Directory.CreateDirectory(directory);
        var saved = new List<OfflineStoredFile>();
        try
        {
            foreach (var file in files)
            {
                // The "N" format gives 32 hex digits with no hyphens, so the id always passes the
                // check in PathOf.
                var stored = new OfflineStoredFile { Id = Guid.NewGuid().ToString("N"), Name = file.Name, SizeBytes = file.SizeBytes };
                // Both streams are disposed at the end of each iteration, so no file handle stays
                // open into the next copy.
                await using var source = await file.Open();
                await using var target = File.Create(Path.Combine(directory, stored.Id));
                await source.CopyToAsync(target);
                saved.Add(stored);
            }
            return saved;
        }
        catch
        {
            // Um arquivo que não abriu (uma seleção que o aparelho apagou no caminho) não pode virar uma
            // entrada pela metade: o que já foi copiado sai, e o usuário escolhe os arquivos de novo.
            Delete(saved);
            // A bare throw rethrows the original exception, keeping its type and stack for the
            // caller.
            throw;
        }
    }

    /// <summary>O caminho do arquivo de <paramref name="file"/> no aparelho, ou nulo quando o aplicativo não
    /// tem onde guardá-los. O id do arquivo é conferido contra nomes de arquivo antes de virar caminho.</summary>
    public static string? PathOf(OfflineStoredFile file)
    {
        var directory = Directory;
        // An empty Id is refused because Path.Combine would then return the folder itself rather
        // than a file.
        if (directory is null || file.Id.Length == 0
            || file.Id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            return null;
        return Path.Combine(directory, file.Id);
    }

    /// <summary>Apaga os arquivos de uma entrada que saiu da fila — enviada ou desistida. Um arquivo que já
    /// sumiu ou não pôde ser apagado não conta: o aviso de pendência não pode travar o envio da fila.</summary>
    public static void Delete(IEnumerable<OfflineStoredFile> files)
    {
        // A null sequence is treated as empty, so this call never fails on missing input.
        foreach (var file in files ?? Array.Empty<OfflineStoredFile>())
        {
            var path = PathOf(file);
            if (path is null) continue;
            // File.Delete does not throw when the file is already gone, so only locked or
            // forbidden files reach the catches.
            try { File.Delete(path); }
            catch (IOException) { /* já sumiu ou está em uso */ }
            catch (UnauthorizedAccessException) { /* idem */ }
        }
    }

    /// <summary>Apaga todos os arquivos esperando conexão, com o diretório inteiro.</summary>
    public static void DeleteAll()
    {
        var directory = Directory;
        if (directory is null || !System.IO.Directory.Exists(directory)) return;
        // The recursive delete also removes files the queue no longer references.
        try { System.IO.Directory.Delete(directory, recursive: true); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    private static long UsedBytes()
    {
        var directory = Directory;
        if (directory is null || !System.IO.Directory.Exists(directory)) return 0;
        // Only files directly inside the folder are counted, and their lengths are summed as
        // actual on-disk sizes.
        return new DirectoryInfo(directory).EnumerateFiles().Sum(f => f.Length);
    }
}
