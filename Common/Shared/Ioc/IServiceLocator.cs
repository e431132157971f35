namespace Finkit.ManicTime.Shared.Ioc
{
    /// <summary>
    /// Gives access to the container's services where they cannot be injected.
    /// </summary>
    public interface IServiceLocator
    {
    }
}
