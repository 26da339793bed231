/*
 * Template the tests use when generating scripts in the Error folder.
 */
using CEScriptObjects;

public class ActivityErrorScript : ActivityErrorScriptBase
{
}
