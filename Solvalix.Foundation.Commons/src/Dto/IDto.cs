namespace Solvalix.Foundation.Commons.Dto
{
    /// <summary>
    /// A display object that wraps one entity.
    /// </summary>
    public interface IDto<T>
    {
        T Entity { get; set; }
    }
}
