/*
 * Extends the ABP identity user application service with lookups that return a reduced user DTO,
 * and with writes for a user's name, phone number, extra properties and organization units. Each
 * lookup finds one user by id, user name, email or phone number and hands it to the private
 * mapper, which adds the leader's name and the main organization unit's display name. A lookup
 * that finds no user returns null. The string-filter lookup picks its route by trying a Guid
 * first, then an email, then a phone number, and falls back to user name. Each update loads the
 * user, changes it, saves it through the repository or UserManager, and maps the result to
 * IdentityUserDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Volo.Abp.Identity;
using Volo.Abp;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Volo.Abp.Data;
using Volo.Abp.Authorization.Permissions;

namespace IxvoLio.Abp.Identity
{
    public class IdentityUserAppService : Volo.Abp.Identity.IdentityUserAppService, IIdentityUserAppService
    {
        /// <summary>
        /// Used only to mark a new phone number as confirmed. The same user repository instance
        /// passed to the base is also kept here.
        /// </summary>
        private readonly IdentityUserStore _userStore;
        private readonly IOrganizationUnitRepository _unitRepository;
        private readonly IIdentityUserRepository _userRepository;
        public IdentityUserAppService(IdentityUserManager userManager,
            IdentityUserStore userStore,
            IOrganizationUnitRepository unitRepository,
            IIdentityUserRepository userRepository,
            IIdentityRoleRepository roleRepository,
            IPermissionChecker permissionChecker,
            IOptions<IdentityOptions> identityOptions) : base(userManager, userRepository, roleRepository, identityOptions, permissionChecker)
        {
            _userStore = userStore;
            _unitRepository = unitRepository;
            _userRepository = userRepository;
        }

        [Authorize]
        public async Task<IdentitySampleUserDto> GetSimpleUserAsync(Guid id)
        {
            // Loads the user without its related collections, because the mapper reads only the
            // user's own fields and extra properties.
            var user = await _userRepository.FindAsync(id, includeDetails: false);
            return await MapperIdentitySampleUserAsync(user);
        }

        [Authorize]
        public async Task<string> GetUserExtraPropertyAsync(Guid id, string prop)
        {
            var user = await _userRepository.FindAsync(id, includeDetails: false);
            if(user != null)
            {
                // A missing property yields null, while a missing user yields an empty string.
                return user.GetProperty(prop, default(string));
            }

            return string.Empty;
        }

        [Authorize]
        public async Task<IdentitySampleUserDto> GetSimpleUserByUserNameAsync(string userName)
        {
            var user = await UserManager.FindByNameAsync(userName);
            return await MapperIdentitySampleUserAsync(user);
        }

        [Authorize]
        public async Task<IdentitySampleUserDto> GetSimpleUserByEmailAsync(string email)
        {
            var user = await UserManager.FindByEmailAsync(email);
            return await MapperIdentitySampleUserAsync(user);
        }

        [Authorize]
        public async Task<IdentitySampleUserDto> GetSimpleUserByPhoneNumberAsync(string phoneNumber)
        {
            var user = await _userRepository.FindByPhoneNumberAsync(phoneNumber);
            return await MapperIdentitySampleUserAsync(user);
        }

        [Authorize]
        public async Task<IdentitySampleUserDto> GetSimpleUserAsync(string filter)
        {
            // The order of checks decides the route, so a filter that parses as a Guid is never
            // looked up as an email, phone number or user name.
            var isGuid = Guid.TryParse(filter, out var userId);
            if (isGuid)
                return await GetSimpleUserAsync(userId);

            if (IdentityValidationHelper.IsValidEmailAddress(filter))
                return await GetSimpleUserByEmailAsync(filter);

            if (IdentityValidationHelper.IsValidChinaPhoneNumber(filter))
                return await GetSimpleUserByPhoneNumberAsync(filter);

            return await GetSimpleUserByUserNameAsync(filter);
        }

        [Authorize]
        public async Task<List<IdentitySampleUserDto>> SearchSimpleUserAsync(string filter)
        {
            // Each match is fetched again by user name so that its DTO gets the leader and
            // organization unit details, which costs one more lookup per matched user.
            var users = await _userRepository.GetListAsync(filter: filter);
            var dtos = new List<IdentitySampleUserDto>();
            foreach (var user in users)
            {
                dtos.Add(await GetSimpleUserByUserNameAsync(user.UserName));
            }

            return dtos;
        }

        [Authorize("AbpIdentity.Users.Update")]
        public async Task<IdentityUserDto> UpdateNameAsync(Guid id, string name)
        {
            // Rejects a null, empty or whitespace name before the user is loaded.
            Check.NotNullOrWhiteSpace(name, nameof(name));

            var user = await UserRepository.GetAsync(id);
            user.Name = name;

            // autoSave writes the change at once instead of at the end of the unit of work.
            await UserRepository.UpdateAsync(user, autoSave: true);
            return ObjectMapper.Map<Volo.Abp.Identity.IdentityUser, IdentityUserDto>(user);
        }

        [Authorize("AbpIdentity.Users.Update")]
        public async Task<IdentityUserDto> UpdatePhoneNumberAsync(Guid id, string phoneNumber)
        {
            // Loads the current identity options before UserManager validates the new number.
            await IdentityOptions.SetAsync();
            var user = await UserManager.GetByIdAsync(id);
            // The comparison ignores case, and an unchanged number skips every write and only maps
            // the user.
            if(!string.Equals(user.PhoneNumber, phoneNumber, StringComparison.InvariantCultureIgnoreCase))
            {
                user.SetConcurrencyStampIfNotNull(string.Empty);
                (await UserManager.SetPhoneNumberAsync(user, phoneNumber)).CheckErrors();
                // The new number is marked confirmed at once, with no verification step on this
                // path.
                await _userStore.SetPhoneNumberConfirmedAsync(user, true);
                // When the display name still equals the user name (for example both "bob"), the
                // display name is replaced by the new phone number; a custom name is kept.
                if (user.UserName.Equals(user.Name))
                {
                    user.Name = phoneNumber;
                }
                (await UserManager.UpdateAsync(user)).CheckErrors();
                // Flushes the phone, confirmation and name changes together.
                await CurrentUnitOfWork.SaveChangesAsync();
            }
            return ObjectMapper.Map<Volo.Abp.Identity.IdentityUser, IdentityUserDto>(user);
        }

        [Authorize("AbpIdentity.Users.Update")]
        public async Task<IdentityUserDto> UpdateUserExtraPropertyAsync(Guid id, UpdateUserExtraPropertyDto input)
        {
            var user = await UserRepository.GetAsync(id);

            // A null Data removes the key; any other value adds it or overwrites it.
            if (input.Data == null) user.ExtraProperties.Remove(input.Prop);
            else user.ExtraProperties[input.Prop] = input.Data;

            await UserRepository.UpdateAsync(user, autoSave: true);
            return ObjectMapper.Map<Volo.Abp.Identity.IdentityUser, IdentityUserDto>(user);
        }

        [Authorize("AbpIdentity.OrganizationUnits.ManageUsers")]
        public virtual async Task SetOrganizationUnitsAsync(Guid id, IdentityUserOrganizationUnitUpdateDto input)
        {
            var user = await UserManager.GetByIdAsync(id);
            // The first id in input order becomes the main unit; a null list passes null.
            user.SetMainOrganizationUnit(input.OrganizationUnitIds?.FirstOrDefault());
            // Not saved yet, so the main-unit change and the membership replacement below are
            // written together by the final SaveChangesAsync.
            await _userRepository.UpdateAsync(user, false);
            await UserManager.SetOrganizationUnitsAsync(user, input.OrganizationUnitIds);
            await CurrentUnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// 转换为IdentitySampleUserDto对象
        /// </summary>
        /// <param name="user">用户对象</param>
        /// <returns>IdentitySampleUserDto对象实例</returns>
        private async Task<IdentitySampleUserDto> MapperIdentitySampleUserAsync(Volo.Abp.Identity.IdentityUser user)
        {
            // This check makes every lookup return null for an unknown user instead of throwing.
            if (user == null) return null;

            var dto = ObjectMapper.Map<Volo.Abp.Identity.IdentityUser, IdentitySampleUserDto>(user);
            dto.Leader = user.GetLeader();
            if (dto.Leader != null)
            {
                // The leader's name comes from a separate query on the user repository.
                dto.LeaderName = await _userRepository.GetNameAsync(dto.Leader.Value);
            }
            //设置主组织部门
            var mainOuId = user.GetMainOrganizationUnit();
            if (mainOuId != null)
            {
                // The fields are filled only when a main unit is recorded; otherwise they keep
                // whatever the object mapper set.
                var ouName = await _unitRepository.GetFullDisplayNameAsync(mainOuId.Value);
                dto.MainOrganizationUnitId = mainOuId;
                dto.MainOrganizationUnitName = ouName;
            }
            return dto;
        }
    }
}
