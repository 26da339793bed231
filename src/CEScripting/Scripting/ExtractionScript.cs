/*
 * Empty subclass of ExtractionScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class ExtractionScript : ExtractionScriptBase
{
}
