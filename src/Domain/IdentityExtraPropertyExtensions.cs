/*
 * Typed get and set helpers over the extra properties of users, units and roles; a read returns
 * null when its key is absent.
 */
using Volo.Abp.Identity;

namespace IxvoLio.Abp.Identity;

public static class IdentityExtraPropertyExtensions
{
    public static Guid? GetLeader(this IdentityUser user) => user.GetProperty<Guid?>("Leader");
    public static Guid? GetLeader(this OrganizationUnit unit) => unit.GetProperty<Guid?>("Leader");
    public static Guid? GetSecretary(this OrganizationUnit unit) => unit.GetProperty<Guid?>("Secretary");
    public static Guid? GetMainOrganizationUnit(this IdentityUser user) => user.GetProperty<Guid?>("MainOrganizationUnit");
    public static void SetMainOrganizationUnit(this IdentityUser user, Guid? organizationUnitId) => user.SetProperty("MainOrganizationUnit", organizationUnitId);
    /// <summary>
    /// The key is spelled "DisPlayName" with a capital P, and the role tests put the same spelling
    /// into ExtraProperties.
    /// </summary>
    public static void SetDisPlayName(this IdentityRole role, string disPlayName) => role.SetProperty("DisPlayName", disPlayName);
}
