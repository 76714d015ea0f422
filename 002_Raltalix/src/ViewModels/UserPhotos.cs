/*
 * The avatars of the people the app has shown, one per user id, so a person drawn on many cards
 * is one object. A later call with a new name renames the kept avatar. The server serves no one
 * else's photo (only one's own, me/photo), so the photo date callers pass changes nothing and the
 * avatars show initials.
 */
namespace Raltalix.ViewModels;

public sealed class UserPhotos
{
    private readonly Dictionary<Guid, AvatarViewModel> _avatars = [];

    public AvatarViewModel Avatar(Guid userId, string name, DateTime? photoUpdatedAt)
    {
        if (!_avatars.TryGetValue(userId, out var avatar))
            _avatars[userId] = avatar = new AvatarViewModel(name);
        else if (avatar.Name != name)
            avatar.Name = name;
        return avatar;
    }
}
