/*
 * Stand-in for the app's API server: the signed-in person's photo, e-mail, password, feedback and
 * the deletion of their account. The photo is kept as sent (raw bytes and their content type).
 * Changing the e-mail or the password, and deleting the account, need the current password (an
 * account that signs in only through a provider has none, so deleting it needs only its e-mail);
 * a wrong one is refused with 422. There is no mail: a new e-mail takes effect at once. Deleting
 * the account deletes the boards it owns with everything on them.
 */
using Raltalix.Core.Api;
using Raltalix.Core.Exceptions;
using Raltalix.Core.Interfaces;
using Raltalix.Core.Localization;
using Raltalix.Core.Models;

namespace Raltalix.Server;

public static class Profile
{
    public static void MapProfile(this WebApplication app)
    {
        var v1 = app.MapGroup("v1");

        v1.MapGet("me/photo", (Store store, ICurrentUserContext current) =>
        {
            lock (store.Gate)
                return store.Photos.GetValueOrDefault(current.UserId) is { } photo
                    ? Results.Bytes(photo.Bytes, photo.ContentType)
                    : throw new NotFoundException(L.T("Não encontrado."));
        });
        v1.MapPut("me/photo", async (HttpRequest request, Store store, ICurrentUserContext current, IClock clock) =>
        {
            using var bytes = new MemoryStream();
            await request.Body.CopyToAsync(bytes);
            if (bytes.Length == 0)
                throw new DomainException(L.T("Escolha uma imagem."));
            lock (store.Gate)
                store.Photos[current.UserId] = new StoredPhoto(bytes.ToArray(), request.ContentType ?? "application/octet-stream", clock.UtcNow);
        });
        v1.MapDelete("me/photo", (Store store, ICurrentUserContext current) =>
        {
            lock (store.Gate)
                store.Photos.Remove(current.UserId);
        });

        v1.MapPost("me/email", (ChangeEmailRequest body, Store store, ICurrentUserContext current) =>
        {
            lock (store.Gate)
            {
                var user = store.User(current.UserId)!;
                RequirePassword(store, user, body.CurrentPassword);
                if (body.NewEmail?.Trim() is not { } email || !email.Contains('@'))
                    throw new DomainException(L.T("Informe um e-mail válido."));
                if (store.Users.Any(u => u.Id != user.Id && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                    throw new DomainException(L.T("Já existe uma conta com este e-mail."));
                user.Email = email;
            }
        });

        v1.MapPost("account/password", (ChangePasswordRequest body, Store store, ICurrentUserContext current) =>
        {
            lock (store.Gate)
            {
                var user = store.User(current.UserId)!;
                RequirePassword(store, user, body.CurrentPassword);
                if (body.NewPassword is null || body.NewPassword.Length < Auth.MinPasswordLength)
                    throw new DomainException(L.T("A senha precisa de pelo menos {0} caracteres.", Auth.MinPasswordLength));
                var salt = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
                store.Passwords[user.Id] = new PasswordHash(salt, Auth.Hash(salt, body.NewPassword));
            }
        });

        v1.MapPost("me/delete", async (DeleteAccountRequest body, Store store, IBoardRepository boards, ICurrentUserContext current) =>
        {
            lock (store.Gate)
            {
                var user = store.User(current.UserId)!;
                if (!string.Equals(body.Email?.Trim(), user.Email, StringComparison.OrdinalIgnoreCase))
                    throw new DomainException(L.T("O e-mail não é o desta conta."));
                if (store.Passwords.ContainsKey(user.Id))
                    RequirePassword(store, user, body.Password);
            }
            foreach (var board in await boards.GetAllAsync(includeDeleted: true))
                if (board.Access == AccessLevel.Owner)
                    await boards.DeleteAsync(board.Id);
            lock (store.Gate)
                store.Forget(current.UserId);
        });

        v1.MapPost("me/feedback", (FeedbackRequest body, Store store, ICurrentUserContext current, IClock clock) =>
        {
            if (string.IsNullOrWhiteSpace(body.Message))
                throw new DomainException(L.T("Escreva a sua mensagem."));
            if (body.Message.Length > FeedbackRequest.MaxLength)
                throw new DomainException(L.T("A mensagem pode ter até {0} caracteres.", FeedbackRequest.MaxLength));
            lock (store.Gate)
                store.Feedback.Add(new StoredFeedback(current.UserId, body with { Message = body.Message.Trim() }, clock.UtcNow));
        });
    }

    private static void RequirePassword(Store store, User user, string? password)
    {
        if (password is null || !store.Passwords.TryGetValue(user.Id, out var hash) || !Auth.Matches(hash, password))
            throw new DomainException(L.T("A senha atual está incorreta."));
    }
}
