/*
 * Empty subclass of ZoneSelectionScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class ZoneSelectionScript : ZoneSelectionScriptBase
{
}
