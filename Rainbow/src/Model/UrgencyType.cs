namespace Rainbow.Model
{
    /// <summary>
    /// message urgency - str, low, middle, height
    /// </summary>
    public enum UrgencyType
    {
        /// <summary>
        /// standard message - no urgency
        /// </summary>
        Std,
        /// <summary>
        /// low urgency
        /// </summary>
        Low,
        /// <summary>
        /// middle urgency
        /// </summary>
        Middle,
        /// <summary>
        /// high urgency
        /// </summary>
        High
    }
}
