using Resto.Front.Api;

namespace Get.Front.TalreRex.Data.Interfaces.Services
{
    /// <summary>
    ///     Сервис логирования плагина: тот же журнал, что и у фронта, поэтому к нему применимы
    ///     расширения журнала.
    /// </summary>
    public interface ILoggerService : ILog
    {
    }
}
