/*
 * Empty subclass of ValidationScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class ValidationScript : ValidationScriptBase
{
}
