/*
 * Declares three int-backed enums, each with NONE as its zero member, so a default or unassigned
 * value of any of them reads as NONE.
 */
namespace BELLERO.Client
{
    public enum PartialType : int
    {
        NONE = 0,
        INTERVAL = 1,
        FULL_SHEET = 2,
        CHART = 3,
    }

    public enum ObjFilter : int
    {
        NONE = 0,
        SNAPSHOT = 1,
        CONNECTION = 2,
        SHARING = 3,
        FORM_FILLOUT = 4,
        FORM_REPORT = 5,
        COEDIT = 6
    }

    public enum NeedUpdate : int
    {
        NONE = 0,
        FULL = 1,
        DELTA = 2,
    }

}
