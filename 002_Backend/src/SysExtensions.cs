/*
 * Lets a format string call string.Format on itself with the given arguments.
 */
namespace Backend
{
    public static class SysExtensions
    {
        public static string FormatEx(this string str, params object[] items)
        {
            return string.Format(str, items);
        }
    }
}
