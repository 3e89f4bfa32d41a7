/*
 * Declares an int-backed enum numbered 0 to 5, with synced as its default.
 */
namespace BELLERO.Client
{
	public enum icons : int
	{
		synced = 0,
		updated = 1,
		notUpdatedYet = 2,
		error = 3,
		versionHistorySelected = 4,
		versionHistory = 5
	}
}
