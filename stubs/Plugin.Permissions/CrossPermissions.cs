// Stand-in for Plugin.Permissions 3.x (not served by any registry here): only the members MivoTro uses.
// Behaves as a phone whose user taps "Allow": a permission is Unknown until requested, then Granted.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation : IPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> _statuses = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_statuses)
                return Task.FromResult(_statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            lock (_statuses)
            {
                foreach (var permission in permissions)
                    result[permission] = _statuses[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// This stub returns false and opens nothing, whereas the real plugin opens the app's
        /// settings page on the device and reports whether it managed to.
        /// </summary>
        public bool OpenAppSettings() => false;
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera,
        Phone,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        bool OpenAppSettings();
    }
}
