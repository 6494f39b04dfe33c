namespace POS.Core.SyncProcessor.Processer
{
    public abstract class BaseSyncProcesser
    {
    }

    public class SaleSyncProcesser : BaseSyncProcesser
    {
    }
}
