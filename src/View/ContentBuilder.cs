namespace PWCore.View
{
    /// <summary>
    /// Declares no members; cUniverse keeps a field of this type that nothing assigns or calls.
    /// </summary>
    class ContentBuilder
    {
    }
}
