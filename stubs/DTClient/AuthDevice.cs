// Stand-in for the main client's model of an authorised device.
namespace DTClient.FileTransfer.Models
{
    public class AuthDevice
    {
        public string Id { get; set; }

        public string Name { get; set; }

        // The caller's access-level enum, declared in an assembly this one cannot reference.
        public object TransferAccessLevel { get; set; }

        public object BrowseAccessLevel { get; set; }
    }
}
