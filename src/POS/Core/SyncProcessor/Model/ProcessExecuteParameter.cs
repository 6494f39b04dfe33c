namespace POS.Core.SyncProcessor.Model
{
    public class ProcessExecuteParameter
    {
    }
}
