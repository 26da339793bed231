/*
 * Template the tests pass to no call; derives ActivityConditionScriptBase.
 */
using CEScriptObjects;

public class ActivityConditionScript : ActivityConditionScriptBase
{
}
