/*
 * Lists command kinds for discovery requests, with Null meaning no command.
 */
namespace FenveVo
{
    enum Command
    {
        SScanDiscovery,
        STIDeviceDiscovery,
        Null        // No command
    }
}
