/*
 * Empty subclass of LocatorScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class LocatorScript : LocatorScriptBase
{
}
