/*
 * Wraps the permissions plugin. A request asks for all given permissions at once and discards both
 * the result and any exception, so callers must check each permission afterwards. A check returns
 * true only for Granted; denied, unknown or other states all give false.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;

namespace ellavio.Logic.Utility
{
    /// <summary>
    /// 权限助手
    /// </summary>
    public class PermissionUtility
    {

        /// <summary>
        /// 请求权限
        /// </summary>
        /// <returns>The permissions.</returns>
        /// <param name="permissions">Permissions.</param>
        public static async Task RequestPermissions(params Permission[] permissions)
        {
            try
            {
                await CrossPermissions.Current.RequestPermissionsAsync(permissions);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// 检查权限
        /// </summary>
        /// <returns>是否能访问</returns>
        /// <param name="permission">Permission.</param>
        public static async Task<bool> CheckPermission(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            return status == PermissionStatus.Granted ? true : false;
        }
    }
}
