/*
 * Extends ABP's role repository with member queries that are answered by the user repository's
 * roleId filter, not by data kept on the role. The paged overload passes sorting, page and text
 * filter through unchanged. The count reruns the same filter with the user repository's defaults,
 * no skip and an int.MaxValue page, and counts every match, so it ignores paging.
 */
using Volo.Abp.Identity;

namespace IxvoLio.Abp.Identity;

public interface IIdentityRoleRepository : Volo.Abp.Identity.IIdentityRoleRepository
{
    Task<List<IdentityUser>> GetUsersAsync(Guid id);
    Task<List<IdentityUser>> GetUsersAsync(Guid id, string sorting, int maxResultCount, int skipCount, string filter);
    Task<long> GetUsersCountAsync(Guid id, string filter);
}

public class IdentityRoleRepository(IIdentityUserRepository userRepository) : Volo.Abp.Identity.IdentityRoleRepository, IIdentityRoleRepository
{
    public Task<List<IdentityUser>> GetUsersAsync(Guid id) => userRepository.GetListAsync(roleId: id);

    public Task<List<IdentityUser>> GetUsersAsync(Guid id, string sorting, int maxResultCount, int skipCount, string filter) =>
        userRepository.GetListAsync(sorting, maxResultCount, skipCount, filter, roleId: id);

    public async Task<long> GetUsersCountAsync(Guid id, string filter) => (await userRepository.GetListAsync(filter: filter, roleId: id)).Count;
}
