// Stand-in for the ABP packages not served here (see README) and for the IP2Region module; data stays in memory.
using System.Linq.Dynamic.Core;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.ObjectExtending;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.Data
{
    public class ExtraPropertyDictionary : Dictionary<string, object> { }
}

namespace Volo.Abp.ObjectExtending
{
    public class ExtensibleObject
    {
        public Data.ExtraPropertyDictionary ExtraProperties { get; } = new();

        // A value stored as text (a Guid sent by a client) is converted to T.
        public T GetProperty<T>(string name, T defaultValue = default) => ExtraProperties.GetOrDefault(name) switch
        {
            null => defaultValue,
            T value => value,
            var value => (T)Reflection.TypeHelper.ConvertFromString<T>(value.ToString())
        };

        public void SetProperty(string name, object value) => ExtraProperties[name] = value;

        public void MapExtraPropertiesTo(ExtensibleObject destination)
        {
            foreach (var property in ExtraProperties) destination.ExtraProperties[property.Key] = property.Value;
        }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public abstract class AggregateRoot : ExtensibleObject
    {
        public Guid Id { get; init; } = Guid.NewGuid();
        public string ConcurrencyStamp { get; set; }
        public void SetConcurrencyStampIfNotNull(string concurrencyStamp) => ConcurrencyStamp = concurrencyStamp ?? ConcurrencyStamp;
    }

    public interface IBasicRepository<TEntity> where TEntity : AggregateRoot
    {
        Task<TEntity> FindAsync(Guid id, bool includeDetails = true);
        Task<TEntity> GetAsync(Guid id);
        Task<TEntity> InsertAsync(TEntity entity);
        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
    }

    public abstract class InMemoryRepository<TEntity> : IBasicRepository<TEntity>, ISingletonDependency where TEntity : AggregateRoot
    {
        protected Dictionary<Guid, TEntity> Items { get; } = new();
        public Task<TEntity> FindAsync(Guid id, bool includeDetails = true) => Task.FromResult(Items.GetOrDefault(id));
        /// <summary>
        /// A missing id throws a plain AbpException here, whereas ABP's repositories throw
        /// EntityNotFoundException.
        /// </summary>
        public async Task<TEntity> GetAsync(Guid id) => await FindAsync(id) ?? throw new AbpException($"No {typeof(TEntity).Name} has id {id}.");
        public Task<TEntity> InsertAsync(TEntity entity) => Task.FromResult(Items[entity.Id] = entity);
        public Task<TEntity> UpdateAsync(TEntity entity, bool autoSave) => InsertAsync(entity);

        protected Task<List<TEntity>> PageAsync(Func<TEntity, bool> predicate, string sorting, string defaultSorting, int maxResultCount, int skipCount) =>
            Task.FromResult(Items.Values.Where(predicate).AsQueryable()
                .OrderBy(sorting.IsNullOrWhiteSpace() ? defaultSorting : sorting).PageBy(skipCount, maxResultCount).ToList());
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey> { public TKey Id { get; set; } }
    public class ExtensibleEntityDto<TKey> : ExtensibleObject { public TKey Id { get; set; } }

    public class ListResultDto<T> { public IReadOnlyList<T> Items { get; set; } }

    public class PagedResultDto<T> : ListResultDto<T>
    {
        public PagedResultDto(long totalCount, IReadOnlyList<T> items) => (TotalCount, Items) = (totalCount, items);
        public long TotalCount { get; set; }
    }

    public class PagedAndSortedResultRequestDto
    {
        public string Sorting { get; set; }
        public int SkipCount { get; set; }
        public int MaxResultCount { get; set; } = 10;
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService : IRemoteService { }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }
        protected IObjectMapper ObjectMapper => Lazy<IObjectMapper>();
        protected Users.ICurrentUser CurrentUser => Lazy<Users.ICurrentUser>();
        protected MultiTenancy.ICurrentTenant CurrentTenant => Lazy<MultiTenancy.ICurrentTenant>();
        protected Guids.IGuidGenerator GuidGenerator => Lazy<Guids.IGuidGenerator>();
        protected Uow.IUnitOfWork CurrentUnitOfWork => Lazy<Uow.IUnitOfWork>();
        private T Lazy<T>() => LazyServiceProvider.LazyGetRequiredService<T>();
    }
}

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper { TDestination Map<TSource, TDestination>(TSource source); }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperOptions
    {
        public MapperConfigurationExpression Configuration { get; } = new();
        public bool Validate { get; set; }

        public void AddMaps<TModule>(bool validate = false)
        {
            Configuration.AddMaps(typeof(TModule));
            Validate |= validate;
        }

        public IMapper CreateMapper()
        {
            var configuration = new MapperConfiguration(Configuration);
            if (Validate) configuration.AssertConfigurationIsValid();
            return configuration.CreateMapper();
        }
    }

    public static class AbpAutoMapperExtensions
    {
        /// <summary>
        /// TContext is ignored here and the default IObjectMapper is registered; ABP's version
        /// registers a mapper for that module's context.
        /// </summary>
        public static void AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
            services.TryAddSingleton<IObjectMapper, AutoMapperObjectMapper>();

        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> mappingExpression, System.Linq.Expressions.Expression<Func<TDestination, TMember>> destinationMember) =>
            mappingExpression.ForMember(destinationMember, options => options.Ignore());
    }

    public class AutoMapperObjectMapper(IOptions<AbpAutoMapperOptions> options) : IObjectMapper
    {
        private readonly IMapper _mapper = options.Value.CreateMapper();
        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);
    }
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
        Guid GetId() => Id ?? throw new AbpException("No user is signed in.");
    }

    /// <summary>
    /// Id is settable here so the host can sign a user in; ABP's CurrentUser is read-only and takes
    /// the id from the current claims principal.
    /// </summary>
    public class CurrentUser : ICurrentUser, ISingletonDependency { public Guid? Id { get; set; } }
}

namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant { Guid? Id { get; } }
    /// <summary>
    /// Id is always null here, unlike ABP's CurrentTenant, which reports the tenant of the current
    /// scope.
    /// </summary>
    public class CurrentTenant : ICurrentTenant, ISingletonDependency { public Guid? Id => null; }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator { Guid Create(); }
    public class SimpleGuidGenerator : IGuidGenerator, ISingletonDependency { public Guid Create() => Guid.NewGuid(); }
}

namespace Volo.Abp.Uow
{
    public interface IUnitOfWork { Task SaveChangesAsync(); }
    /// <summary>
    /// SaveChangesAsync does nothing here; ABP's unit of work saves the changes of its database
    /// contexts.
    /// </summary>
    public class UnitOfWork : IUnitOfWork, ITransientDependency { public Task SaveChangesAsync() => Task.CompletedTask; }
}

namespace Volo.Abp.Authorization.Permissions
{
    /// <summary>
    /// This stub has no members; ABP's IPermissionChecker offers IsGrantedAsync.
    /// </summary>
    public interface IPermissionChecker { }
    public class PermissionChecker : IPermissionChecker, ITransientDependency { }
}

namespace IxvoLio.Abp.IP2Region
{
    public class IP2RegionModule : Volo.Abp.Modularity.AbpModule { }
}
