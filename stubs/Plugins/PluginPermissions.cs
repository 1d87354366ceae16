// Stand-in for Plugin.Permissions (+ Abstractions): runtime permissions. A request asks the device hook
// "permission" (title: the permission's name) and is granted unless the answer is "denied"; the
// answer is remembered, and a check answers from it (asking once if never asked).
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, Location, Microphone, Photos, Storage }

    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        readonly Dictionary<Permission, PermissionStatus> known = new Dictionary<Permission, PermissionStatus>();

        PermissionStatus Ask(Permission permission)
        {
            var status = DeviceHook.Ask("permission", permission.ToString(), null) == "denied" ? PermissionStatus.Denied : PermissionStatus.Granted;
            lock (known) known[permission] = status;
            return status;
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions ?? new Permission[0])
                result[permission] = Ask(permission);
            return Task.FromResult(result);
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (known)
                if (known.TryGetValue(permission, out var status)) return Task.FromResult(status);
            return Task.FromResult(Ask(permission));
        }
    }
}
