using Rainbow.Model;
using System;

namespace Rainbow.Events
{
    /// <summary>
    /// Notifies about a Favorite's action
    /// </summary>

    public class FavoriteEventArgs : EventArgs
    {
        /// <summary>
        /// The related Favorite object
        /// </summary>
        public Favorite Favorite { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="favorite">The related Favorite object</param>
        public FavoriteEventArgs(Favorite favorite)
        {
            Favorite = favorite;
        }
    }
}
