using Resto.Front.Api;

namespace Get.Front.BrataRex.Data.Interfaces.Services
{
    /// <summary>
    /// The plugin's logger: the front's log under its own service type.
    /// </summary>
    public interface ILoggerService : ILog
    {
    }
}
