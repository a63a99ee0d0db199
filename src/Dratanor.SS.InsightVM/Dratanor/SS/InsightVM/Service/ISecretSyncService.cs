/*
 * Starts secret syncing for a set of credential ids or site ids.
 */
namespace Dratanor.SS.InsightVM.Service
{
    public interface ISecretSyncService
    {
        Task SyncSecretsByCredentialId(int[] ids);

        Task SyncSecretsBySiteId(int[] ids);
    }
}
