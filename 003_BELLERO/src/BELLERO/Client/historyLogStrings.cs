/*
 * Declares one int-backed enum whose explicit values run from 0 to 21 without gaps.
 */
namespace BELLERO.Client
{
    public enum historyLogStrings : int
    {
        /// <summary>
        /// As the zero member, view is the value of default(historyLogStrings) and of any
        /// unassigned field of this type.
        /// </summary>
        view = 0,
        snapshot = 1,
        form = 2,
        joined = 3,
        exposed = 4,
        received = 5,
        prepared = 6,
        sent = 7,
        filled_out = 8,
        refreshed = 9,
        updated = 10,
        auto_enabled_on = 11,
        auto_disabled_on = 12,
        unlinked = 13,
        error_sending = 14,
        error_receiving = 15,
        error_updating = 16,
        error_refreshing = 17,
        error_receiving_generic = 18,
        empty = 19,
        sharing = 20,
        coedit = 21
    }
}
