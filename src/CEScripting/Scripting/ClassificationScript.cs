/*
 * Empty subclass of ClassificationScriptBase, named like the other templates.
 */
using CEScriptObjects;

public class ClassificationScript : ClassificationScriptBase
{
}
