// Stand-in: the host's side of the Unity engine stand-in (not Unity API). player/ and tests/ use it to
// reset the engine, run frames, feed input and device answers, and read back what was recorded.
namespace Stubs
{
	public static partial class Host
	{
	}
}
