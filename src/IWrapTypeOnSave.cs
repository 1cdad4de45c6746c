namespace MELLAFEN
{
    /// <summary>
    /// Marks a saved class whose JSON node is wrapped as { "Type": full type name, "Content":
    /// members }, so that loading can build the concrete subclass. The constants name those keys.
    /// </summary>
    public interface IWrapTypeOnSave
    {
        public const string Type = "Type";

        public const string Content = "Content";
    }
}
