namespace Oblenia.Generators.Reload
{
    /// <summary>
    /// Holds one static field as source text, not as symbols, so instances carry no compilation
    /// state.
    /// </summary>
    public class ReloadFieldInfo
    {
        public string Name { get; }
        public string Initializer { get; }
        public string TypeNameSpace { get; }
        public ReloadFieldInfo(string name, string initializer, string typeNameSpace)
        {
            Name = name;
            Initializer = initializer;
            TypeNameSpace = typeNameSpace;
        }
    }
}
