/*
 * Holds the result of a recipient check: a publicRegistration flag and the unknownUsers list,
 * whose reference is stored as given, not copied.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace BELLERO.Client
{
    public class CheckRecipientsResponse
    {
        public bool publicRegistration;
        public LinkedList<string> unknownUsers;


        public CheckRecipientsResponse(bool publicRegistration, LinkedList<string> unknownUsers)
        {
            this.publicRegistration = publicRegistration;
            this.unknownUsers = unknownUsers;
        }
    }



}
