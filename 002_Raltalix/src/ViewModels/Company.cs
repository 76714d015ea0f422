/*
 * Wraps company admin models in row objects that give display text and button states for members,
 * pending invitations, single-sign-on organizations and mail domains. Each row keeps its model as
 * given and derives its strings on every read through T, so the text follows the current language.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Media;
using Raltalix.Core.Api;
using Raltalix.Core.Models;
using Raltalix.Core.Localization;
using static Raltalix.Core.Localization.L;

namespace Raltalix.ViewModels;
    /// <summary>Row in the company members list.</summary>
    public sealed class CompanyMemberItem
    {
        public CompanyMemberItem(CompanyMember member, AvatarViewModel avatar, bool isMe)
        {
            Member = member;
            Avatar = avatar;
            IsMe = isMe;
        }

        public CompanyMember Member { get; }
        public AvatarViewModel Avatar { get; }
        public bool IsMe { get; }
        /// <summary>
        /// Joins role, a deactivated mark, the board count and the email with middle dots. The
        /// count appears only above zero, with the singular word for one. The Admin role shows the
        /// enum name untranslated.
        /// </summary>
        public string Details => $"{(Member.Role == Core.Enums.UserRole.Admin ? nameof(Core.Enums.UserRole.Admin) : T("Membro"))}{(Member.IsDeactivated ? T(" · desativada") : "")}" +
                               $"{(Member.BoardCount > 0 ? $" · {Member.BoardCount} {(Member.BoardCount == 1 ? T("quadro") : T("quadros"))}" : "")} · {Member.Email}";
        public string RoleAction => Member.Role == Core.Enums.UserRole.Admin ? T("Tornar membro") : T("Tornar admin");
        public string ActiveAction => Member.IsDeactivated ? T("Reativar") : T("Desativar");
        /// <summary>
        /// A member cannot deactivate their own account from their own row.
        /// </summary>
        public bool CanToggleActive => !IsMe;
        public bool CanTransfer => Member.BoardCount > 0;
    }

    public sealed class PendingInvitationItem
    {
        public PendingInvitationItem(PendingInvitation invitation) => Invitation = invitation;
        public PendingInvitation Invitation { get; }
        /// <summary>
        /// Converts the creation time to local time before taking the date, so the shown day can
        /// differ from the UTC date.
        /// </summary>
        public string Details => T("Convidado em {0}", ShortDate(DateOnly.FromDateTime(Invitation.CreatedAt.ToLocalTime())));
    }

    /// <summary>Row in the SSO organization list.</summary>
    public sealed class SsoOrganizationItem
    {
        public SsoOrganizationItem(CompanySsoOrganization organization) => Organization = organization;
        public CompanySsoOrganization Organization { get; }
        /// <summary>
        /// Any provider other than "google" is shown as Microsoft 365.
        /// </summary>
        public string Text => Organization.Label + " · " + (Organization.Provider == "google" ? "Google Workspace" : "Microsoft 365");
    }

    public sealed class CompanyDomainItem(CompanyDomain domain)
    {
        public CompanyDomain Domain { get; } = domain;
        /// <summary>
        /// A domain stays pending until it is verified, matching the DNS waiting text below.
        /// </summary>
        public bool IsPending => !Domain.IsVerified;
        public string StatusText => Domain.IsVerified ? T("Comprovado") : T("Esperando o registro no DNS");
    }
