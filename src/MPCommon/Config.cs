namespace MPCommon
{
    public static class Config
    {
        /// <summary>
        /// Turns on the debug log of the multiplayer client.
        /// </summary>
        public static bool Debug { get; set; }
    }
}
