/*
 * Holds two records for a sharing and its views, built by Newtonsoft.Json through the constructors
 * marked JsonConstructor. LockSharing swaps a null views list for an empty one, and
 * LockSharingView stores the mail in lowercase.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BELLERO.Client
{
    public class LockSharing
    {
        public string sharing_id;
        public string sharing_viewserver;
        public List<LockSharingView> views;
        [JsonConstructor]
        public LockSharing(string sharing_id, string sharing_viewserver, List<LockSharingView> views)
        {
            this.sharing_id = sharing_id;
            this.sharing_viewserver = sharing_viewserver;
            // If the JSON has no views, the list is left empty rather than null, so callers can
            // iterate or add without a null check.
            if (views == null)
            {
                this.views = new List<LockSharingView>();
                return;
            }
            this.views = views;
        }
    }

    public class LockSharingView
    {
        public string id;
        public string viewserver;
        public string user_id;
        public string mail;
        [JsonConstructor]
        public LockSharingView(string id, string viewserver, string user_id, string mail)
        {
            this.id = id;
            this.viewserver = viewserver;
            this.user_id = user_id;
            // Lowercased using the current culture. A null mail throws here, so every view must
            // carry a mail value.
            this.mail = mail.ToLower();
        }
    }

}
