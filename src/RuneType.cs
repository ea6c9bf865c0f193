namespace Common.Enums
{
    /// <summary>
    /// Rune ids (Rune.Id of the assets in Resources/Runes) that the code names. These are data ids,
    /// not Rune.Type.
    /// </summary>
    public static class RuneType
    {
        /// <summary>
        /// The tutorial opponent's rune, cast on the player's creature.
        /// </summary>
        public const int Attack = 1;
        /// <summary>
        /// The tutorial player's rune, cast on the opponent's creature.
        /// </summary>
        public const int Jump = 2;
    }
}
