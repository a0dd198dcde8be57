/// <summary>
/// Builds property names from field names by dropping leading non-letter characters and
/// upper-casing the first letter, so _health becomes Health.
/// </summary>
internal static class StringExtension
{
    public static string CapitalizeFirstLetter(this string str)
    {
        if(!char.IsLetter(str[0]))
        {
            int startOfString = 1;
            while(!char.IsLetter(str[startOfString]))
            {
                startOfString++;
            }
            str = str.Substring(startOfString);
        }
        char[] chars = str.ToCharArray();
        chars[0] = char.ToUpper(chars[0]);
        return string.Join("", chars);
    }
}
