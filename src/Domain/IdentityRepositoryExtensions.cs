/*
 * Lookup helpers: a user's name, or null for an unknown id; the first user with exactly that phone
 * number; and a unit's full path.
 */
using Volo.Abp.Identity;

namespace IxvoLio.Abp.Identity;

public static class IdentityRepositoryExtensions
{
    public static async Task<string> GetNameAsync(this IIdentityUserRepository repository, Guid id) =>
        (await repository.FindAsync(id))?.Name;

    public static async Task<IdentityUser> FindByPhoneNumberAsync(this IIdentityUserRepository repository, string phoneNumber) =>
        (await repository.GetListAsync(phoneNumber: phoneNumber)).FirstOrDefault();

    public static async Task<string> GetFullDisplayNameAsync(this IOrganizationUnitRepository repository, Guid id)
    {
        var unit = await repository.GetAsync(id);
        // Recurses up ParentId, so Sales under Company gives "Company/Sales"; an unknown id throws
        // through GetAsync.
        return unit.ParentId.HasValue ? $"{await repository.GetFullDisplayNameAsync(unit.ParentId.Value)}/{unit.DisplayName}" : unit.DisplayName;
    }
}
