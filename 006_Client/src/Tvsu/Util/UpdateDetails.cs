using System;
using Tvsu.Beans;

namespace Tvsu.Util
{
    /// <summary>
    /// Represents the update details to use in the reviewfrm.cs control
    /// </summary>
    public class UpdateDetails
    {
        private Update update = null;
        private bool expanded;
        /// <summary>
        /// New entries start on the PICKLIST tab until Type is set.
        /// </summary>
        private ReviewType type = ReviewType.PICKLIST;

        /// <summary>
        /// Defines the review type
        /// Used in the reviewfrm.cs to define to which tab the update will be directed
        /// </summary>
        public enum ReviewType
        {
            /// <summary>
            /// The explicit values fix each member's integer, so renumbering changes the result of
            /// any integer conversion.
            /// </summary>
            REVIEW = 0,
            TODEFER = 1,
            HIDDEN = 2,
            PICKLIST = 3
        }

        /// <summary>
        /// UpdateDetails constructor, assigns the update
        /// </summary>
        /// <param name="upd">The Update</param>
        public UpdateDetails(Update upd)
        {
            // A null update is accepted, and the Update property then returns null. There is no
            // setter, so the update cannot be replaced after construction.
            update = upd;
        }

        /// <summary>
        /// Get the Update
        /// </summary>
        public Update Update
        {
            get { return update; }
        }
        
        /// <summary>
        /// Gets or sets the update type
        /// </summary>
        public ReviewType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Gets or sets te expanded property
        /// </summary>
        public bool Expanded
        {
            get { return expanded; }
            set { expanded = value; }
        }
    }
}
