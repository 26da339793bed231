/*
 * Template the tests use when generating Activities scripts, keeping this base.
 */
using CEScriptObjects;

public class ActivityScript : ActivityScriptBase
{
}
