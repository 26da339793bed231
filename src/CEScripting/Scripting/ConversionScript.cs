/*
 * Empty subclass of ConversionScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class ConversionScript : ConversionScriptBase
{
}
