/*
 * Reads the push registration ID from the IPush service, and sets or adds push tags through
 * DeviceHook. SetTags joins all tags into one comma-separated string, so ("a", "b") is sent as
 * "a,b".
 */
using Xamarin.Forms;

namespace ellavio.DS.DSHelper
{
    /// <summary>
    /// 推送(注册ID与标签)
    /// </summary>
    public static class Push
    {
        public static string GetRegID()
        {
            return DependencyService.Get<IPush>().GetRegID();
        }

        public static void SetTags(params string[] tags)
        {
            DeviceHook.Tell("push", "SetTags", string.Join(",", tags));
        }

        public static void AddTags(string tag)
        {
            DeviceHook.Tell("push", "AddTags", tag);
        }
    }
}
