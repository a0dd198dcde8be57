/*
 * Holds, as a string constant, C# source that declares an internal marker attribute usable only on
 * classes.
 */
namespace Oblenia.Generators.Reload
{
    internal static class AttributeText
    {
        /// <summary>
        /// The declared attribute has no members, so applying it takes no arguments.
        /// </summary>
        public const string ReloadAttribute =
            "\r\n" +
            "using System;\r\n" +
            "\r\n" +
            "namespace Oblenia.Generators\r\n" +
            "{\r\n" +
            "    [AttributeUsage(AttributeTargets.Class)]\r\n" +
            "    internal class ReloadAttribute : Attribute {}\r\n" +
            "}\r\n";
    }
}
