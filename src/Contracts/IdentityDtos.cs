/*
 * Data shapes the identity services exchange with callers: user and security-log views that carry
 * resolved names next to raw ids, paged filter inputs built on PagedAndSortedResultRequestDto, a
 * generic extra-property update, and organization unit views.
 */
using Volo.Abp.Application.Dtos;

namespace IxvoLio.Abp.Identity;

public class IdentitySampleUserDto : EntityDto<Guid>
{
    public string UserName { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public Guid? Leader { get; set; }
    public string LeaderName { get; set; }
    public Guid? MainOrganizationUnitId { get; set; }
    public string MainOrganizationUnitName { get; set; }
}

public class IdentitySecurityLogDto : EntityDto<Guid>
{
    public Guid? UserId { get; set; }
    public string UserName { get; set; }
    public string Action { get; set; }
    public string ClientIpAddress { get; set; }
    public string ClientIpRegion { get; set; }
    public string BrowserInfo { get; set; }
    /// <summary>
    /// These three and ClientIpRegion have no matching field on IdentitySecurityLog; the tests
    /// expect them parsed from BrowserInfo and null when a log has none.
    /// </summary>
    public string ClientUA { get; set; }
    public string ClientDevice { get; set; }
    public string ClientOS { get; set; }
    public DateTime CreationTime { get; set; }
}

public class IdentitySecurityLogListDto : PagedAndSortedResultRequestDto
{
    public string Action { get; set; }
    public Guid? UserId { get; set; }
    public DateTime? StartOn { get; set; }
    /// <summary>
    /// In the tests, a window lying between the seeded Login and Logout times of Alice returns only
    /// the Logout.
    /// </summary>
    public DateTime? EndOn { get; set; }
}

public class GetIdentityRoleUsersInput : PagedAndSortedResultRequestDto
{
    public string Filter { get; set; }
}

public class UpdateUserExtraPropertyDto
{
    public string Prop { get; set; }
    /// <summary>
    /// In the tests, sending no Data leaves the property reading back as null.
    /// </summary>
    public object Data { get; set; }
}

public class IdentityUserOrganizationUnitUpdateDto
{
    /// <summary>
    /// The tests expect the first id in this array to become the user's main unit.
    /// </summary>
    public Guid[] OrganizationUnitIds { get; set; }
}

public class OrganizationUnitDto : EntityDto<Guid>
{
    public Guid? ParentId { get; set; }
    public string DisplayName { get; set; }
    /// <summary>
    /// Filled from the unit's extra properties; the test stores Secretary as text and expects the
    /// Guid here.
    /// </summary>
    public Guid? Leader { get; set; }
    public Guid? Secretary { get; set; }
}

public class OrganizationUnitSimpleDto : EntityDto<Guid>
{
    public string DisplayName { get; set; }
}
