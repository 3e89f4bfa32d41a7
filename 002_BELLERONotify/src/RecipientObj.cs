using System.Linq;

namespace BELLERO.Notify
{
    /// <summary>
    /// Class used for serializing json for paused their view
    /// </summary>
    public class RecipientObj
    {
        /// <summary>
        /// create an recipient used for pausing/playing a view
        /// </summary>
        /// <param name="recipient">the recipient object from a view</param>
        /// <param name="state">true if the recipient should hear the audio stream</param>
        public RecipientObj(UserObj recipient, bool state)
        {
            // No null check: a null recipient is stored as given and handed back by getRecipient.
            this.recipient = recipient;
            this.state = state;
        }

        /// <summary>
        /// Holds the caller's UserObj instance itself, so later changes to that object show through
        /// here.
        /// </summary>
        private UserObj recipient
        {
            get; set;
        }

        //true if the user will hear the audio
        private bool state
        {
            get; set;
        }

        /// <summary>
        /// get the id of the recipient 
        /// </summary>
        /// <returns>id of the recipient</returns>
        public UserObj getRecipient()
        {
            return this.recipient;
        }

        /// <summary>
        /// set the id of the recipient
        /// </summary>
        /// <param name="recipient">id of the recipient</param>
        public void setRecipient(UserObj recipient)
        {
            this.recipient = recipient;
        }

        /// <summary>
        /// Get whether or not the user will hear the audio stream
        /// </summary>
        /// <returns>true if the user will hear the audio</returns>
        public bool getState()
        {
            return this.state;
        }

        /// <summary>
        /// set whether or not the user will hear the audio stream
        /// </summary>
        /// <param name="state">true if the user will hear the audio stream</param>
        public void setState(bool state)
        {
            this.state = state;
        }
    }
}
