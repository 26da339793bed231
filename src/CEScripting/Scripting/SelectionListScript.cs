/*
 * Empty subclass of SelectionListScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class SelectionListScript : SelectionListScriptBase
{
}
