/*
 * Empty subclass of FieldFormatterScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class FieldFormatterScript : FieldFormatterScriptBase
{
}
