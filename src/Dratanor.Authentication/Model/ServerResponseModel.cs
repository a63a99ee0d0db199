/*
 * Health-check body; CheckJsonResponseAsync looks only at Healthy and ignores the per-component
 * flags.
 */
namespace Dratanor.Authentication.Model
{
    public class ServerResponseModel
    {
        public bool Healthy { get; set; }

        public bool DatabaseHealthy { get; set; }

        public bool ServiceBusHealthy { get; set; }

        public bool StorageAccountHealthy { get; set; }

        public bool ScheduledForDeletion { get; set; }
    }
}
